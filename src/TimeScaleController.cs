using UnityEngine;

/// <summary>
/// Slow motion for a while, counted in unscaled time outside the pause, then normal time.
/// </summary>
public class TimeScaleController : MonoBehaviour {

	public static TimeScaleController instance;

	public float slowScale = 0.5f;

	public float duration = 5.0f;

	[System.NonSerialized]
	public bool timescaling;

	float elapsed;

	void Awake() {
		instance = this;
	}

	public void TimeScale() {
		timescaling = true;
		elapsed = 0;
		Time.timeScale = slowScale;
	}

	void Update() {
		if (!timescaling || GameManager.paused) {
			return;
		}

		elapsed += Time.unscaledDeltaTime;
		if (elapsed >= duration) {
			timescaling = false;
			Time.timeScale = 1.0f;
		}
	}
}
