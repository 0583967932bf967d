/*
 * Owns the pickup pools and a crate pool and picks which pickup kind a crate or reward drops.
 * Until all three pickup-used flags are set, drops follow firstSpawnList in order. After that each
 * kind is rolled against its range and minRange, and the first rolled kind with room, starting
 * from a random kind, drops; defaultDropIndex is the fallback. Awake publishes the instance and
 * builds all pools, and Start reads the saved flags to resume the first-spawn sequence.
 */
using UnityEngine;

public class PickupSpawner : MonoBehaviour
{
    public static PickupSpawner instance;

    public bool firstSpawnsComplete;

    /// <summary>
    /// Indices into pickups, dropped in order during the first spawns; reward drops pick a random
    /// entry.
    /// </summary>
    public int[] firstSpawnList;

    public int cratePoolSize = 5;

    public PickUpDropSettings[] pickups;

    public int defaultDropIndex = 0;

    public GameObject crate;
    public GameObject[] crates;

    int firstSpawnIndex = 0;

    int crateIndex = 0;

    public int activeCrates = 0;

    void CheckFirstSpawnState()
    {
        // The first unset flag sets where the sequence resumes: with flag 1 set and flag 2 unset
        // it resumes at index 1.
        firstSpawnsComplete = false;

        if (!GameData.GetFlag(GameData.GameFlag.Pickup_1_Used))
        {
            firstSpawnIndex = 0;
            return;
        }

        if (!GameData.GetFlag(GameData.GameFlag.Pickup_2_Used))
        {
            firstSpawnIndex = 1;
            return;
        }

        if (!GameData.GetFlag(GameData.GameFlag.Pickup_3_Used))
        {
            firstSpawnIndex = 2;
            return;
        }

        firstSpawnsComplete = true;
    }

    public void UpdateFirstSpawnState()
    {
        // Each call sets the next unset flag in order, and the third also ends the first-spawn
        // phase; once all three are set the call changes nothing.
        if (!GameData.GetFlag(GameData.GameFlag.Pickup_1_Used))
        {
            GameData.SetFlag(GameData.GameFlag.Pickup_1_Used, true);
            return;
        }

        if (!GameData.GetFlag(GameData.GameFlag.Pickup_2_Used))
        {
            GameData.SetFlag(GameData.GameFlag.Pickup_2_Used, true);
            return;
        }

        if (!GameData.GetFlag(GameData.GameFlag.Pickup_3_Used))
        {
            GameData.SetFlag(GameData.GameFlag.Pickup_3_Used, true);
            firstSpawnsComplete = true;
            return;
        }
    }

    void Awake()
    {
        // Set before the pools are built because PickUpDropSettings.CreatePool parents its pool to
        // this object.
        instance = this;

        for (int i = 0; i < pickups.Length; i++)
        {
            pickups[i].CreatePool();
        }



        GameObject poolGO = new GameObject();
        poolGO.name = crate.name + "_Pool";
        poolGO.transform.parent = transform;

        crates = new GameObject[cratePoolSize];

        for (int i = 0; i < cratePoolSize; i++)
        {
            crates[i] = (GameObject)MonoBehaviour.Instantiate(crate, Vector3.zero, Quaternion.identity);
            crates[i].transform.parent = poolGO.transform;
            crates[i].gameObject.SetActive(false);
        }

    }

    void Start()
    {
        CheckFirstSpawnState();
    }

    public void DropCrate(Vector3 position)
    {
        // Drops nothing once cratePoolSize crates are active.
        if (activeCrates < cratePoolSize)
        {
            // Skips crates still in play, so a crate that broke out of ring order is the one reused.
            for (int i = 0; i < crates.Length && crates[crateIndex].activeSelf; i++)
                crateIndex = (crateIndex + 1) % crates.Length;

            crates[crateIndex].transform.position = position;
            crates[crateIndex].gameObject.SetActive(true);
            activeCrates++;

            crateIndex++;
            if (crateIndex == crates.Length)
            {
                crateIndex = 0;
            }
        }
    }

    public void SpawnPickup(Vector3 position, bool reward = false)
    {
        if (!firstSpawnsComplete)
        {
            // The next listed kind drops even for rewards; with a three-entry list, the fourth
            // call uses the random rules.
            pickups[firstSpawnList[firstSpawnIndex]].DropPickup(position);
            firstSpawnIndex++;
            if (firstSpawnIndex == firstSpawnList.Length)
            {
                firstSpawnsComplete = true;
            }
            return;
        }

        if (!reward)
        {
            // Each kind passes with chance about (range - minRange) / range: range 8 and minRange
            // 6 pass about a quarter of the time; range 0 passes only if minRange is 0 or less.
            for (int i = 0; i < pickups.Length; i++)
            {
                if (Random.Range(0f, pickups[i].range) >= pickups[i].minRange)
                {
                    pickups[i].dropped = true;
                }
                else
                {
                    pickups[i].dropped = false;
                }
            }

            // Scans every kind once in ring order from a random start, taking the first that
            // passed its roll and still has room; if none does, the default kind is tried, and
            // DropPickup refuses it when full.
            int index = Random.Range(0, pickups.Length);

            for (int i = 0; i < pickups.Length; i++)
            {

                if (pickups[index].dropped)
                {

                    if (pickups[index].maxActive != pickups[index].active)
                    {
                        pickups[index].DropPickup(position);
                        return;
                    }
                }

                index++;
                if (index == pickups.Length)
                {
                    index = 0;
                }
            }

            pickups[defaultDropIndex].DropPickup(position);
        }
        else
        {
            //reward drop should only drop from first spawn list so there is no way player ends up in an idle state
            pickups[firstSpawnList[Random.Range(0, firstSpawnList.Length)]].DropPickup(position);
        }
	}
}
