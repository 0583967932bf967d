/*
 * Keeps a fixed ring of pre-spawned particle systems for each effect kind and replays them on
 * request. Awake sets instance and instantiates each prefab the configured number of times at the
 * origin, all under one new FX_Pool object. CreateFX picks the ring for the requested type, moves
 * and rotates its next entry, activates and plays it, then advances that ring's index, wrapping to
 * zero. Nothing is created after Awake, so a burst longer than a ring restarts that ring's oldest
 * effect even if it is still playing.
 */
using UnityEngine;

public class FXManager : MonoBehaviour {

	public static FXManager instance;

    /// <summary>
    /// Each effect kind has a pool size set in the inspector, a private cursor to the next entry to
    /// reuse, the prefab, and the array filled in Awake. The size must be at least one before that
    /// kind is requested, because CreateFX indexes the array directly.
    /// </summary>
    public int numHitEffects;
    int hitEffectIndex;
    public GameObject hitClubEffect;
    ParticleSystem[] hitClubEffects;

    public int numtimePickupEffects;
    int timePickupEffectIndex;
    public GameObject timePickupEffect;
    ParticleSystem[] timePickupEffects;
    
    public int numWaterPickupEffects;
    int waterPickupEffectIndex;
    public GameObject waterPickupEffect;
    ParticleSystem[] waterPickupEffects;

    public int numTokenPickupEffects;
    int tokenPickupEffectIndex;
    public GameObject tokenPickupEffect;
    ParticleSystem[] tokenPickupEffects;

    public int numExplosionEffects;
    int explosionEffectIndex;
    public GameObject explosionEffect;
    ParticleSystem[] explosionEffects;

    public int numCrateDebrisEffects;
    int crateDebrisEffectIndex;
    public GameObject crateDebrisEffect;
    ParticleSystem[] crateDebrisEffects;

    public int numSpungeDebrisEffects;
    int spungeDebrisEffectIndex;
    public GameObject spungeDebrisEffect;
    ParticleSystem[] spungeDebrisEffects;

	// Use this for initialization
	void Awake () {
		instance = this;
		// One new parent groups every pooled instance in the hierarchy.
		GameObject poolParent = new GameObject();
		poolParent.name = "FX_Pool";

        hitClubEffects = new ParticleSystem[numHitEffects];
        for (int i = 0; i < numHitEffects; i++)
        {
            // Instantiate returns Object, hence the cast. GetComponent reads the ParticleSystem
            // from the prefab's root object.
            hitClubEffects[i] = ((GameObject)GameObject.Instantiate(hitClubEffect, Vector3.zero, Quaternion.identity)).GetComponent<ParticleSystem>();
			hitClubEffects[i].gameObject.transform.parent = poolParent.transform; 
        }

        // Each further pool is built the same way from its own size and prefab. A size of zero
        // leaves an empty array.
        timePickupEffects = new ParticleSystem[numtimePickupEffects];
        for (int i = 0; i < numtimePickupEffects; i++)
        {
            timePickupEffects[i] = ((GameObject)GameObject.Instantiate(timePickupEffect, Vector3.zero, Quaternion.identity)).GetComponent<ParticleSystem>();
			timePickupEffects[i].gameObject.transform.parent = poolParent.transform; 
        }

        waterPickupEffects = new ParticleSystem[numWaterPickupEffects];
        for (int i = 0; i < numWaterPickupEffects; i++)
        {
            waterPickupEffects[i] = ((GameObject)GameObject.Instantiate(waterPickupEffect, Vector3.zero, Quaternion.identity)).GetComponent<ParticleSystem>();
			waterPickupEffects[i].gameObject.transform.parent = poolParent.transform; 
		}

        tokenPickupEffects = new ParticleSystem[numTokenPickupEffects];
        for (int i = 0; i < numTokenPickupEffects; i++)
        {
            tokenPickupEffects[i] = ((GameObject)GameObject.Instantiate(tokenPickupEffect, Vector3.zero, Quaternion.identity)).GetComponent<ParticleSystem>();
			tokenPickupEffects[i].gameObject.transform.parent = poolParent.transform; 
        }

        explosionEffects = new ParticleSystem[numExplosionEffects];
        for (int i = 0; i < numExplosionEffects; i++)
        {
            explosionEffects[i] = ((GameObject)GameObject.Instantiate(explosionEffect, Vector3.zero, Quaternion.identity)).GetComponent<ParticleSystem>();
			explosionEffects[i].gameObject.transform.parent = poolParent.transform; 
        }

        crateDebrisEffects = new ParticleSystem[numCrateDebrisEffects];
        for (int i = 0; i < numCrateDebrisEffects; i++)
        {
            crateDebrisEffects[i] = ((GameObject)GameObject.Instantiate(crateDebrisEffect, Vector3.zero, Quaternion.identity)).GetComponent<ParticleSystem>();
			crateDebrisEffects[i].gameObject.transform.parent = poolParent.transform; 
        }

        spungeDebrisEffects = new ParticleSystem[numSpungeDebrisEffects];
        for (int i = 0; i < numSpungeDebrisEffects; i++)
        {
            spungeDebrisEffects[i] = ((GameObject)GameObject.Instantiate(spungeDebrisEffect, Vector3.zero, Quaternion.identity)).GetComponent<ParticleSystem>();
			spungeDebrisEffects[i].gameObject.transform.parent = poolParent.transform; 
        }

	}

	/// <summary>
	/// Not every value has a pool: None and WaterShipPickup match no case in CreateFX, so
	/// requesting them does nothing.
	/// </summary>
	public enum FXType
	{
		None,
		SuckerShipHit,
		TimePickup,
		WaterPickup,
		TokenPickup,
		WaterShipPickup,
		Explosion,
		CrateDebris,
		SpungeDebris
	}

    /// <summary>
    /// Places and replays one pooled effect, applying _rot as given.
    /// </summary>
    public void CreateFX( FXType _type, Vector3 _pos, Quaternion _rot )
    {
		switch(_type)
		{
			case FXType.SuckerShipHit:
		        {
		            hitClubEffects[hitEffectIndex].transform.position = _pos;
		            hitClubEffects[hitEffectIndex].transform.rotation = _rot;
		            // Activation comes before Play so the reused object is live when it starts.
		            hitClubEffects[hitEffectIndex].gameObject.SetActive(true);
					hitClubEffects[hitEffectIndex].Play();
		            hitEffectIndex++;
		            // Round-robin example: with numHitEffects at 3, successive hits use entries 0,
		            // 1, 2, 0, so the fourth hit takes over the first effect.
		            if (hitEffectIndex == numHitEffects)
		                hitEffectIndex = 0;
		        }
		        break;

			case FXType.TimePickup:
	        {
	            timePickupEffects[timePickupEffectIndex].transform.position = _pos;
	            timePickupEffects[timePickupEffectIndex].transform.rotation = _rot;
	            timePickupEffects[timePickupEffectIndex].gameObject.SetActive(true);
				timePickupEffects[timePickupEffectIndex].Play();
	            timePickupEffectIndex++;
	            // Each type has its own cursor and array, so pickups and hits never take each
	            // other's entries.
	            if (timePickupEffectIndex == numtimePickupEffects)
	                timePickupEffectIndex = 0;
				}
	        break;

			case FXType.WaterPickup:
	        {
	            waterPickupEffects[waterPickupEffectIndex].transform.position = _pos;
	            waterPickupEffects[waterPickupEffectIndex].transform.rotation = _rot;
	            waterPickupEffects[waterPickupEffectIndex].gameObject.SetActive(true);
				waterPickupEffects[waterPickupEffectIndex].Play();
	            waterPickupEffectIndex++;
	            if (waterPickupEffectIndex == numWaterPickupEffects)
	                waterPickupEffectIndex = 0;
	        }
	        break;

			case FXType.TokenPickup:
	        {
	            tokenPickupEffects[tokenPickupEffectIndex].transform.position = _pos;
	            tokenPickupEffects[tokenPickupEffectIndex].transform.rotation = _rot;
	            tokenPickupEffects[tokenPickupEffectIndex].gameObject.SetActive(true);
				tokenPickupEffects[tokenPickupEffectIndex].Play();
	            tokenPickupEffectIndex++;
	            if (tokenPickupEffectIndex == numTokenPickupEffects)
	                tokenPickupEffectIndex = 0;
			}
			break;

			case FXType.Explosion:
			{
				// Explosion, crate and spunge debris follow the same place, activate, play and
				// advance steps as the cases above.
				explosionEffects[explosionEffectIndex].transform.position = _pos;
				explosionEffects[explosionEffectIndex].transform.rotation = _rot;
				explosionEffects[explosionEffectIndex].gameObject.SetActive(true);
				explosionEffects[explosionEffectIndex].Play();
				explosionEffectIndex++;
				if (explosionEffectIndex == numExplosionEffects)
				explosionEffectIndex = 0;
			}
			break;

			case FXType.CrateDebris:
			{
				crateDebrisEffects[crateDebrisEffectIndex].transform.position = _pos;
				crateDebrisEffects[crateDebrisEffectIndex].transform.rotation = _rot;
				crateDebrisEffects[crateDebrisEffectIndex].gameObject.SetActive(true);
				crateDebrisEffects[crateDebrisEffectIndex].Play();
				crateDebrisEffectIndex++;
				if (crateDebrisEffectIndex == numCrateDebrisEffects)
				crateDebrisEffectIndex = 0;
			}
			break;

			case FXType.SpungeDebris:
			{
				spungeDebrisEffects[spungeDebrisEffectIndex].transform.position = _pos;
				spungeDebrisEffects[spungeDebrisEffectIndex].transform.rotation = _rot;
				spungeDebrisEffects[spungeDebrisEffectIndex].gameObject.SetActive(true);
				spungeDebrisEffects[spungeDebrisEffectIndex].Play();
				spungeDebrisEffectIndex++;
				if (spungeDebrisEffectIndex == numSpungeDebrisEffects)
				spungeDebrisEffectIndex = 0;
			}
			break;
		}
    }


}
