using UnityEngine;

/// <summary>
/// The point the barrel looks at: eases toward the last touch, and back to noTarget once the touch
/// is 1.5 seconds old.
/// </summary>
public class AimTarget : MonoBehaviour {

	public static AimTarget instance;

	public Transform noTarget;

	public float easeRate = 10.0f;

	Transform xForm;

	void Awake() {
		instance = this;
		xForm = transform;
	}

	Vector3 Target() {
		if (Time.time < GameManager.instance.lastTouchTime + 1.5f) {
			return GameManager.instance.lastTouchPos;
		}
		return noTarget.position;
	}

	void Update() {
		Vector3 target = Target();
		xForm.position = xForm.position + (target - xForm.position) * Mathf.Clamp01(easeRate * Time.unscaledDeltaTime);
	}

	/// <summary>
	/// Jumps to the target at once.
	/// </summary>
	public void Snap() {
		xForm.position = Target();
	}
}
