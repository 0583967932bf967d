/*
 * Bobs an object on a sine wave, writing either a uniform scale or its Y position (world or
 * local). It does so in LateUpdate and once in Start, so the first frame is already placed.
 */
using UnityEngine;

public class OscillatingMover : MonoBehaviour
{
	public float speed = 1;
	public float phase = 0;
	public float height = 1;
	public bool useUnscaledTime = true;
	public Vector3 posOffset;
	public bool applyToScale = false;
	public bool useLocalSpace = false;
	public bool randomPhase = false;

	Transform xForm;

	void Start ()
	{
		xForm = transform;
	
		float angl = 0;

		if (useUnscaledTime) {
			// Angle is (time * speed + phase) * PI, so one cycle takes 2 / speed seconds. With
			// speed 1 and phase 0, at t = 0.5 the angle is PI/2 and the value peaks at height / 2.
			angl = (Time.unscaledTime * speed + phase) * Mathf.PI;
		}
		else {
			angl = (Time.time * speed + phase) * Mathf.PI;
		}

		if (applyToScale) {
			float yVal = Mathf.Sin (angl) * height / 2f;
			// The value swings between -height/2 and +height/2, and posOffset sets the resting
			// scale it swings around.
			xForm.localScale = new Vector3 (yVal, yVal, yVal) + posOffset;
        }
		else {
			float yVal = Mathf.Sin (angl) * height / 2f;

			if (useLocalSpace) {
				// Only Y is replaced by the wave; X and Z keep their current values before
				// posOffset is added.
				xForm.localPosition = new Vector3 (xForm.localPosition.x, yVal, xForm.localPosition.z) + posOffset;
			}
			else {
				xForm.position = new Vector3 (xForm.position.x, yVal, xForm.position.z) + posOffset;
			}
		}

		// The random phase is picked after the first placement, so it shows from the first
		// LateUpdate on.
		if (randomPhase) {
			phase = Random.Range (0f, 1f);
		}
	}

	void LateUpdate ()
	{
		float angl = 0;

		if (useUnscaledTime) {
			angl = (Time.unscaledTime * speed + phase) * Mathf.PI;
		}
		else {
			angl = (Time.time * speed + phase) * Mathf.PI;
		}

		if (applyToScale) {
			float yVal = Mathf.Sin (angl) * height / 2f;
			xForm.localScale = new Vector3 (yVal, yVal, yVal) + posOffset;
		}
		else {
			float yVal = Mathf.Sin (angl) * height / 2f;

			if (useLocalSpace) {
				xForm.localPosition = new Vector3 (xForm.localPosition.x, yVal, xForm.localPosition.z) + posOffset;
			}
			else {
				xForm.position = new Vector3 (xForm.position.x, yVal, xForm.position.z) + posOffset;
			}
		}
	}
}
