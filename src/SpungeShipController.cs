using UnityEngine;

public class SpungeShipController : MonoBehaviour {

	// sucker ship prefab
	public GameObject spungeShip;

	// list of frequncies to spawn sucker ship by wave
	public float[] waveFrequency;

	private float nextEnableTime;

	private SpungeShip ship;

	private bool started;

	public bool active;

	void Awake() {

		ship = spungeShip.GetComponent<SpungeShip>();

		ship.myController = this;
	}

	void UpdateTime() {

		// check if end wave
		if (WaveManager.instance.waveStage >= waveFrequency.Length) {

			// Past the last listed stage the final frequency is reused; interval is waveDuration
			// divided by frequency.
			nextEnableTime = Time.time + WaveManager.instance.waveDuration / waveFrequency[waveFrequency.Length - 1];
		}
		// get next wave
		else {
			
			// Stage is taken as 1-based here; stage 0 would index -1 and throw.
			nextEnableTime = Time.time + WaveManager.instance.waveDuration / waveFrequency[WaveManager.instance.waveStage - 1];
		}
	}

	void Update() {

		// check if not in game
		if (!GameManager.gameStarted || !WaveManager.instance.waveActive) {

			started = false;

			return;
		}

		// get enabled time for first time
		if (!started) {

			// The first active frame only schedules; the ship is not enabled at once when a wave
			// starts.
			started = true;

			UpdateTime();

			return;
		}

		if (Time.time > nextEnableTime) {
			

			// enable if disabled
			if (!spungeShip.activeSelf) {

				// An inactive ship is enabled, and its OnEnable runs Reset; an active one is reset
				// in place.
				spungeShip.SetActive(true);
			}

			// call reset
			else {

				ship.Reset();
			}

			// figure out next time to check
			UpdateTime();
		}
	}
}
