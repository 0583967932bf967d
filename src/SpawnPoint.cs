using UnityEngine;

/// <summary>
/// A place objects spawn at, and the side they leave it to.
/// </summary>
public class SpawnPoint : MonoBehaviour
{
	public enum SpawnDirection
	{
		Left,
		Right
	}

	public SpawnDirection direction;
}
