// Stand-in for FMOD for Unity: there is no sound device here, so a one-shot is printed.
using System;
using UnityEngine;

namespace FMODUnity;

public class StudioListener : MonoBehaviour;

public struct EventReference
{
    public string Path;
}

public static class RuntimeManager
{
    /// <summary>
    /// Only prints here; FMOD plays the event at the position.
    /// </summary>
    public static void PlayOneShot(EventReference eventReference, Vector3 position) =>
        Console.WriteLine($"FMOD: {eventReference.Path} at {position}");
}
