/*
 * Serializable inspector data: a duration with minimum and maximum spawn counts.
 */
using UnityEngine;

[System.Serializable]
public class SpawnTimeSettings
{
	public float duration;
	public int minSpawns = 1;
	public int maxSpawns = 1;
}
