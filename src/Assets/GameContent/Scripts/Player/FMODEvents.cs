/*
 * Holds the player footstep event reference, reached through a singleton set in Awake.
 */
using FMODUnity;
using UnityEngine;

public class FMODEvents : MonoBehaviour
{
    [Header("Player SFX")]
    public EventReference playerFootsteps;

    public static FMODEvents Instance { get; private set; }

    private void Awake()
    {
        Instance = this;
    }
}
