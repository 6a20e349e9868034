using FMODUnity;
using Mirror;
using UnityEngine;

public class PlayerAudioListener : NetworkBehaviour
{
    [SerializeField] private StudioListener audioListener;

    private void Awake()
    {
        audioListener = GetComponent<StudioListener>();
    }

    /// <summary>
    /// Only the local player's listener stays enabled, so each game instance hears audio from one
    /// position.
    /// </summary>
    private void Start()
    {
        // Enable the StudioListener only for the local player
        audioListener.enabled = isLocalPlayer;
    }
}
