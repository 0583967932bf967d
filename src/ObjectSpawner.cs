/*
 * Spawns pooled objects from random spawn points during waves, launching each with a speed that
 * slides from the wave's maxVelocity down to minVelocity as the wave goes on. Unless
 * externalControlled is set, Update starts and stops spawning as the wave manager's active flag
 * changes. Whenever spawning is on, no cycle is running and the water is not empty, Update starts
 * a SpawnObject cycle. The spawning flag keeps Update to one cycle at a time, and SpawnImmediate
 * launches a single object on request. Awake builds the pool before either coroutine can read it.
 */
using UnityEngine;
using System.Collections;

public class ObjectSpawner : MonoBehaviour
{
	public bool externalControlled;
	public bool addAngularVelocity;
	/// <summary>
	/// Indexed by wave stage minus one; stages past the end reuse the last entry, as set in
	/// UpdateCurrentWave.
	/// </summary>
	public WaveSpawnSettings[] spawnSettings;
	public GameObject[] spawnObjects;
	public float angularVelocity = 100;
	public int maxActiveObjects = 10;
	/// <summary>
	/// Size of the pool; the pool cursor wraps back to 0 on reaching it.
	/// </summary>
	public int maxObjects = 50;
	/// <summary>
	/// Overwritten in Spawn: a 60 second wave with 20 max spawns gives 3 seconds per cycle.
	/// </summary>
	public float delayTime = 3;

	GameObject[] objectPool;
	[System.NonSerialized]
	public WaveSpawnSettings currentWaveSettings;
	[System.NonSerialized]
	public bool spawn = false, spawning = false;
	public int activeObjects = 0;
	[System.NonSerialized]
	int objectIndex = 0;
	[System.NonSerialized]
	public int spawnPointIndex = 0;
	public SpawnPoint[] spawnPoints;

	void Awake()
	{
		CreatePool ();

 	}

	void CreatePool()
	{
		// Each slot takes a random entry of spawnObjects, so the mix of object kinds is fixed
		// here; every object starts inactive under a child named Pool.
		objectPool = new GameObject[maxObjects];

		GameObject poolGO = new GameObject ();
		poolGO.name = "Pool";
		poolGO.transform.parent = transform;

		for (int i = 0; i < maxObjects; i++) {
			objectPool[i] = (GameObject)Instantiate(spawnObjects[Random.Range(0, spawnObjects.Length)], Vector3.zero, Quaternion.identity);
			objectPool[i].SetActive(false);
			objectPool[i].transform.parent = poolGO.transform;
		}
	}

    public void Stop()
    {
		spawn = false;
    }

	public void Spawn()
    {
        // The spawn flag blocks repeat starts until Stop clears it, and externally controlled
        // spawners never start here.
        if (!spawn && !externalControlled)
        {
            spawn = true;

            UpdateCurrentWave();

            delayTime = WaveManager.instance.waveDuration / currentWaveSettings.maxSpawns;
        }
    }

	/// <summary>
	/// One cycle launches 1 object when there are no wave settings; otherwise a random count from 1
	/// to numPossibleSpawns, as the int Random.Range excludes its upper bound. With
	/// numPossibleSpawns 3 that gives 1, 2 or 3.
	/// </summary>
	int GetSpawnAmount()
	{
		if (spawnSettings.Length == 0) {
			return 1;
		}

		if (WaveManager.instance.waveStage == spawnSettings.Length) {
			return Random.Range (1, currentWaveSettings.numPossibleSpawns + 1);
		}

		return Random.Range (1, currentWaveSettings.numPossibleSpawns + 1);
	}

	public IEnumerator SpawnObject()
	{
		spawning = true;

		// Holds the cycle while the active count is at or over the cap; activeObjects must be
		// lowered elsewhere when objects leave play.
		while (activeObjects >= maxActiveObjects) {
			yield return 0;
		}

		yield return new WaitForSeconds (delayTime);

		// If the wave is inactive when the delay ends, the cycle waits for a wave and then one
		// more delay, so launches don't begin on the wave's first frame.
		bool waitingForWavetoStart = false;

		while (!WaveManager.instance.waveActive) {
			waitingForWavetoStart = true;
			yield return 0;
		}

		if (waitingForWavetoStart) {
			yield return new WaitForSeconds (delayTime);
		}

		// When the game has not started the cycle ends with no launch, and Update can start
		// another on a later frame.
		if (GameManager.gameStarted) {
			int numSpawns = GetSpawnAmount ();

			for (int i = 0; i < numSpawns; i++) {
				
				// This local hides the spawnPointIndex field, which stays unchanged.
				int spawnPointIndex = Random.Range (0, spawnPoints.Length);


				bool inUse = true;
				// Steps the cursor past active pool objects, yielding one frame per check; while
				// every slot is active the loop keeps waiting.
				while (inUse) {
					if (objectPool [objectIndex].activeSelf) {
						objectIndex++;

						if (objectIndex == maxObjects) {
							objectIndex = 0;
						}
					} else {
						inUse = false;
					}
					yield return 0;
				}

				objectPool [objectIndex].transform.position = spawnPoints [spawnPointIndex].transform.position;
				objectPool [objectIndex].SetActive (true);
				activeObjects++;

				if (spawnPoints[spawnPointIndex].direction == SpawnPoint.SpawnDirection.Left)
				{
					// With maxVelocity 6, minVelocity 2 and the wave half over, the speed is 4,
					// along the spawn point's right axis, negated for Left.
					objectPool [objectIndex].GetComponent<Rigidbody2D> ().velocity =  -spawnPoints[spawnPointIndex].transform.right * Mathf.Lerp(currentWaveSettings.maxVelocity, currentWaveSettings.minVelocity, WaveManager.instance.waveTimeNormalized) ;

					if (addAngularVelocity) {
						// Random.Range with equal bounds returns that bound, so the spin is
						// exactly -angularVelocity here and +angularVelocity in the other branch.
						objectPool [objectIndex].GetComponent<Rigidbody2D> ().angularVelocity = Random.Range (-angularVelocity, -angularVelocity);
					}
				}
				else
				{
					objectPool [objectIndex].GetComponent<Rigidbody2D> ().velocity = spawnPoints[spawnPointIndex].transform.right * Mathf.Lerp(currentWaveSettings.maxVelocity, currentWaveSettings.minVelocity, WaveManager.instance.waveTimeNormalized) ;

					if (addAngularVelocity) {
						objectPool [objectIndex].GetComponent<Rigidbody2D> ().angularVelocity = Random.Range (angularVelocity, angularVelocity);
					}
				}

				AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.SplashLarge, spawnPoints[spawnPointIndex].transform.position);

				// Moves the cursor past the object just launched so the next search starts at the
				// following slot.
				objectIndex++;
				if (objectIndex == maxObjects)
				{
					objectIndex = 0;
				}

				// spacingDelay spaces the launches within one cycle.
				yield return new WaitForSeconds (currentWaveSettings.spacingDelay);
			}
		}

		spawning = false;
	}

	void UpdateCurrentWave()
	{
		// Stages count from 1: stage 1 uses spawnSettings[0]. With 3 settings, stage 3 and stage 7
		// both use index 2.
		if (WaveManager.instance.waveStage >= spawnSettings.Length) {
			currentWaveSettings = spawnSettings [spawnSettings.Length - 1];
		} else {
			currentWaveSettings = spawnSettings [WaveManager.instance.waveStage - 1];
		}
	}

	void Update()
	{
		// Without external control, spawning follows waveActive: it stops when the wave ends and
		// restarts, with fresh settings and delay, when one begins. With external control only the
		// settings are refreshed.
		if (!externalControlled) {
			if (spawn && !WaveManager.instance.waveActive) {
				Stop ();
			}
			else if (!spawn && WaveManager.instance.waveActive) {
				Spawn ();
			}
		} else {
			if (WaveManager.instance.waveActive) {
				UpdateCurrentWave ();
			}
		}

		if (spawn && !spawning && !WaterVolume.waterEmpty) {
			StartCoroutine (SpawnObject ());
		}
	}

	/// <summary>
	/// Does nothing outside an active wave; index chooses the spawn point, and -1 means random.
	/// </summary>
	public void SpawnImmediate(int index)
    {
		if (WaveManager.instance.waveActive)
		{
			UpdateCurrentWave();

			StartCoroutine(SpawnObjectNow(index));
		}
	}

	public IEnumerator SpawnObjectNow(int index)
	{
		// Launches one object with no cap or delay checks, using the same pool search and launch
		// rules as SpawnObject. While it runs, spawning also holds back Update from starting a
		// cycle.
		spawning = true;

		if (GameManager.gameStarted)
		{
			int numSpawns = 1;

			for (int i = 0; i < numSpawns; i++)
			{

				int spawnPointIndex = index;
				if (index == -1) {
					spawnPointIndex = Random.Range(0, spawnPoints.Length);
				}


				bool inUse = true;
				while (inUse)
				{
					if (objectPool[objectIndex].activeSelf)
					{
						objectIndex++;

						if (objectIndex == maxObjects)
						{
							objectIndex = 0;
						}
					}
					else
					{
						inUse = false;
					}
					yield return 0;
				}

				objectPool[objectIndex].transform.position = spawnPoints[spawnPointIndex].transform.position;
				objectPool[objectIndex].SetActive(true);
				activeObjects++;

				if (spawnPoints[spawnPointIndex].direction == SpawnPoint.SpawnDirection.Left)
				{
					objectPool[objectIndex].GetComponent<Rigidbody2D>().velocity = -spawnPoints[spawnPointIndex].transform.right * Mathf.Lerp(currentWaveSettings.maxVelocity, currentWaveSettings.minVelocity, WaveManager.instance.waveTimeNormalized);

					if (addAngularVelocity)
					{
						objectPool[objectIndex].GetComponent<Rigidbody2D>().angularVelocity = Random.Range(-angularVelocity, -angularVelocity);
					}
				}
				else
				{
					objectPool[objectIndex].GetComponent<Rigidbody2D>().velocity = spawnPoints[spawnPointIndex].transform.right * Mathf.Lerp(currentWaveSettings.maxVelocity, currentWaveSettings.minVelocity, WaveManager.instance.waveTimeNormalized);
					if (addAngularVelocity)
					{
						objectPool[objectIndex].GetComponent<Rigidbody2D>().angularVelocity = Random.Range(angularVelocity, angularVelocity);
					}
				}

				AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.SplashLarge, spawnPoints[spawnPointIndex].transform.position);

				objectIndex++;
				if (objectIndex == maxObjects)
				{
					objectIndex = 0;
				}
			}
		}

		spawning = false;
	}
}
