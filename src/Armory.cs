using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows each power-up's timer on the HUD while it runs, in unscaled time. timerRoots and
/// timerImages are indexed by PowerupType.
/// </summary>
public class Armory : MonoBehaviour {

	public static Armory instance;

	public enum PowerupType
	{
		FireRate,
		LazerBeam,
		WaterDrop,
	}

	public GameObject[] timerRoots;

	public Image[] timerImages;

	float[] duration = new float[3];

	float[] remaining = new float[3];

	void Awake() {
		instance = this;
	}

	public void ActivatePowerupTimer(PowerupType type, float seconds) {
		int i = (int)type;
		duration[i] = seconds;
		remaining[i] = seconds;
		timerImages[i].fillAmount = 1.0f;
		timerRoots[i].SetActive(true);
	}

	void Update() {
		for (int i = 0; i < remaining.Length; i++) {
			if (remaining[i] <= 0) {
				continue;
			}

			remaining[i] -= Time.unscaledDeltaTime;
			if (remaining[i] <= 0) {
				timerRoots[i].SetActive(false);
			}
			else {
				timerImages[i].fillAmount = remaining[i] / duration[i];
			}
		}
	}
}
