/*
 * Serializable inspector data for a wave's spawn count, spacing delay and velocity range.
 */
using UnityEngine;

[System.Serializable]
public class WaveSpawnSettings
{
	public int numPossibleSpawns = 1;
	public float maxSpawns = 1.0f;
	public float spacingDelay = 0.5f;
	public float minVelocity = 30;
	public float maxVelocity = 40;
}
