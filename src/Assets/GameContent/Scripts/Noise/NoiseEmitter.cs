/*
 * Lets the local player make a noise: the server finds colliders within a radius equal to the
 * noise amount and tells each NoiseListener where the sound came from, while the caller clears
 * currentNoise after 0.2 seconds.
 */
using System.Collections;
using UnityEngine;
using Mirror;


public class NoiseEmitter : NetworkBehaviour
{
    private const float NOISE_HOLD_DURATION = 0.2f;
    public float currentNoise;
    public void EmitSound(float noiseAmount)
    {
        if (!isLocalPlayer) return;
        CmdEmitSound(noiseAmount);
        StartCoroutine(HoldCurrentNoise(NOISE_HOLD_DURATION));
    }

    [Command]
    void CmdEmitSound(float noiseAmount)
    {
        currentNoise = noiseAmount;
        // For example, a noise of 10 reaches listeners whose colliders lie within 10 units.
        Collider[] colliders = Physics.OverlapSphere(transform.position, currentNoise);
        foreach (var potentialListener in colliders)
        {
            if (potentialListener.TryGetComponent<NoiseListener>(out var listener))
            {
                listener.DetectNoise(transform.position);
            }
        }
    }

    IEnumerator HoldCurrentNoise(float delay)
    {
        yield return new WaitForSeconds(delay);
        currentNoise = 0;
    }
}
