/*
 * Reacts to the player's animation callbacks. Finishing the get-up returns movement to Walk, and
 * each footstep while walking is played locally, emitted as a noise of strength 10 and relayed
 * through the server so other clients hear it.
 */
using Mirror;
using UnityEngine;

public class PlayerAnimationEvents : NetworkBehaviour
{
    private PlayerMovement _playerMovement;
    private NoiseEmitter _noiseEmitter;
    
    private void Awake()
    {
        _playerMovement = GetComponentInParent<PlayerMovement>();
        _noiseEmitter = GetComponent<NoiseEmitter>();
    }

    private void GetUpAnimationFinished()
    {
        _playerMovement.TransitionToState(PlayerMovement.PlayerState.Walk);
    }

    // FOOTSTEP SOUNDS AND NOISE LOGIC
    private void PlayFootstepSound()
    {
        // Only the local player in Walk state produces footsteps; everyone else hears them through
        // the relay.
        if (_playerMovement.CurrentState != PlayerMovement.PlayerState.Walk || !isLocalPlayer) return;
        AudioManager.Instance.PlayOneShot(FMODEvents.Instance.playerFootsteps, transform.position);
        EmitFootstepFromNoiseEmitter();
        CmdPlayFootstepSound(transform.position);
    }

    private void EmitFootstepFromNoiseEmitter()
    {
        _noiseEmitter.EmitSound(10);
    }

    [Command(requiresAuthority = false)]
    void CmdPlayFootstepSound(Vector3 footstepPosition)
    {
        RpcPlayFootstepSound(footstepPosition);
    }

    [ClientRpc]
    void RpcPlayFootstepSound(Vector3 footstepPosition)
    {
        // The local player already played this step itself, so it is skipped here.
        if (!isLocalPlayer)
        {
            AudioManager.Instance.PlayOneShot(FMODEvents.Instance.playerFootsteps, footstepPosition);
        }
    }
}
