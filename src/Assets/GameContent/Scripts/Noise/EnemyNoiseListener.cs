/*
 * Records where the enemy last heard a noise and logs that position.
 */
using UnityEngine;

public class EnemyNoiseListener : NoiseListener
{
    public override void DetectNoise(Vector3 noisePosition)
    {
        lastHeardPosition = noisePosition;
        Debug.Log($"Enemy heard a noise at {noisePosition}");
    }
}
