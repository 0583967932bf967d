using UnityEngine;

/// <summary>
/// Sends sucker ships from a pool while a wave is active, and counts those in play.
/// </summary>
public class SuckerShipSpawner : MonoBehaviour {

	public static SuckerShipSpawner instance;

	public GameObject shipPrefab;

	public int poolSize = 3;

	public int maxActiveShips = 1;

	// Seconds between ships.
	public float spawnDelay = 25.0f;

	public Transform[] spawnPoints;

	[System.NonSerialized]
	public int activeShips;

	SuckerShip[] ships;

	float nextSpawn;

	bool started;

	void Awake() {
		instance = this;

		GameObject poolGO = new GameObject();
		poolGO.name = "SuckerShip_Pool";
		poolGO.transform.parent = transform;

		ships = new SuckerShip[poolSize];
		for (int i = 0; i < poolSize; i++) {
			GameObject ship = (GameObject)Instantiate(shipPrefab, Vector3.zero, Quaternion.identity);
			ship.transform.parent = poolGO.transform;
			ship.SetActive(false);
			ships[i] = ship.GetComponent<SuckerShip>();
			ships[i].spawner = this;
		}
	}

	void Update() {
		if (!GameManager.gameStarted || !WaveManager.instance.waveActive || WaterVolume.waterEmpty) {
			started = false;
			return;
		}

		// The first ship of a wave comes one delay after the wave starts.
		if (!started) {
			started = true;
			nextSpawn = Time.time + spawnDelay;
		}

		if (Time.time > nextSpawn && activeShips < maxActiveShips) {
			foreach (SuckerShip ship in ships) {
				if (!ship.gameObject.activeSelf) {
					ship.xForm.position = spawnPoints[Random.Range(0, spawnPoints.Length)].position;
					ship.gameObject.SetActive(true);
					activeShips++;
					break;
				}
			}
			nextSpawn = Time.time + spawnDelay;
		}
	}
}
