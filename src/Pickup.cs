/*
 * Base for pooled floating pickups. Enabling gives an upward impulse and random spin, starts a use
 * delay that keeps canUse false, and calls the subclass Init. FixedUpdate hides the pickup if its
 * icon is not seen within three seconds or leaves view after being seen. Once usable, a buoyant
 * pickup is pushed up while below the water surface. Disabling lowers the owning drop settings'
 * active count, and the base ConsumePickup advances the spawner's first-spawn flags.
 */
using UnityEngine;
using System.Collections;

public class Pickup : MonoBehaviour
{
    public PickUpDropSettings dropSettings;
    public float spawnForce = 300;
    public LayerMask pickupMask;
    public Rigidbody2D rBody;
    public SpriteRenderer icon;
    public bool bouyant = true;
    public float bouyancyRate = 60;
    public float useDelay = 1.5f;
    /// <summary>
    /// Set by DelayUse; subclasses return early from ConsumePickup while it is false.
    /// </summary>
    public bool canUse;

    [System.NonSerialized]
    public Transform xForm;

    bool becameVisible;
    float visibleTimeCheck;
    /// <summary>
    /// Seconds a newly enabled pickup has to appear on screen before FixedUpdate hides it.
    /// </summary>
    float visibleTimeCheckDelay = 3;

    public virtual void Init()
    {

    }

    public virtual void ConsumePickup(RaycastHit2D hitInfo)
    {
        PickupSpawner.instance.UpdateFirstSpawnState();
    }

    protected virtual void Awake()
    {
        xForm = transform;
        rBody = GetComponent<Rigidbody2D>();
        icon = GetComponentInChildren<SpriteRenderer>();
    }

    void OnEnable()
    {
        // The pickup tip shows only while the first-spawn sequence is still running.
        if (!PickupSpawner.instance.firstSpawnsComplete)
        {
            GameScreen.ShowPickupTip(true);
        }

        visibleTimeCheck = Time.time + visibleTimeCheckDelay;
        becameVisible = false;

        // The impulse is scaled by Time.deltaTime, so spawnForce 300 at a 0.02 s frame gives 6.
        rBody.AddForce(Vector2.up * spawnForce * Time.deltaTime, ForceMode2D.Impulse);
        rBody.angularVelocity = Random.Range(-90, 90);

        StartCoroutine(DelayUse());
        Init();
    }

    void OnDisable()
    {
        // Keeps the count of this kind in play matched, so DropPickup can allow a new drop.
        dropSettings.active--;
        GameScreen.ShowPickupTip(false);
    }

    IEnumerator DelayUse()
    {
        canUse = false;
        yield return new WaitForSeconds(useDelay);
        canUse = true;
    }

    void Update()
    {
        // On game over the pickup hides itself; otherwise the tip follows it each frame.
        if (GameManager.gameOver)
        {
            gameObject.SetActive(false);
            return;
        }

        GameScreen.SetPickupTipPosition(xForm.position);
    }

    void FixedUpdate()
    {
        if (GameManager.gameOver)
        {
            return;
        }

        if (Time.time > visibleTimeCheck && !becameVisible)
        {
            gameObject.SetActive(false);
        }

        if (!becameVisible && icon.isVisible)
        {
            becameVisible = true;
        }
        else if (becameVisible && !icon.isVisible)
        {
            gameObject.SetActive(false);
        }

        if (canUse && bouyant)
        {
            // Only x of GetYInfo is used, as the surface height; below it, bouyancyRate is added
            // as a steady force each physics step.
            Vector2 yInfo = Water.instance.GetYInfo(xForm.position);

            if (xForm.position.y < yInfo.x)
            {
                rBody.AddForce(Vector2.up * bouyancyRate, ForceMode2D.Force);
            }
        }
    }
}

/// <summary>
/// Drop rules and pool for one pickup kind: drops are allowed while active is below maxActive, and
/// range and minRange set the drop chance PickupSpawner rolls.
/// </summary>
[System.Serializable]
public class PickUpDropSettings
{
    public GameObject pickupPrefab;
    public int maxActive = 1;
    public int active = 0;
    public float range = 0;
    public float minRange = 0;
    [System.NonSerialized]
    public bool dropped = false;

    public int poolSize = 1;

    public int poolIndex = 0;
    public GameObject[] pool;

    /// <summary>
    /// Needs PickupSpawner.instance set, as the pool is parented to it; each pooled pickup gets a
    /// reference back to these settings.
    /// </summary>
    public void CreatePool()
    {
        GameObject poolGO = new GameObject();
        poolGO.name = pickupPrefab.name + "_Pool";
        poolGO.transform.parent = PickupSpawner.instance.transform;

        pool = new GameObject[poolSize];

        for (int i = 0; i < poolSize; i++)
        {
            pool[i] = (GameObject)MonoBehaviour.Instantiate(pickupPrefab, Vector3.zero, Quaternion.identity);
            pool[i].transform.parent = poolGO.transform;
            pool[i].SetActive(false);
            pool[i].GetComponent<Pickup>().dropSettings = this;
        }
    }

    public void DropPickup(Vector3 position)
    {
        // Refuses the drop while maxActive pickups are in play; otherwise the next slot in ring
        // order is placed and enabled, and poolIndex wraps to 0.
        if (active == maxActive)
        {
            return;
        }

        pool[poolIndex].transform.position = position;
        pool[poolIndex].SetActive(true);
        active++;

        poolIndex++;
        if (poolIndex == poolSize)
        {
            poolIndex = 0;
        }
    }
}
