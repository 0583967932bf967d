using UnityEngine;

/// <summary>
/// Trigger column of the water surface; PhysicsSplasher splashes its parent water.
/// </summary>
public class WaterDetector : MonoBehaviour {

	public Water parentWater;

	[System.NonSerialized]
	public Transform xForm;

	void Awake() {
		xForm = transform;
	}
}
