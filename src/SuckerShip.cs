using UnityEngine;

/// <summary>
/// Flies in over the pool and lowers its pipe; the pipe animation's events call PipeExtended and
/// PipeRetracted through PipeEvents. While the pipe is out it sucks water, pending while it holds
/// it; once it retracts the ship leaves with the water. Killed, it gives the water back.
/// </summary>
public class SuckerShip : MonoBehaviour {

	public int hitpoints = 5;

	public int scorePoints = 50;

	public float speed = 4.0f;

	public float hoverHeight = 6.0f;

	// Percent of the pool sucked per second while the pipe is out.
	public float suckRate = 2.0f;

	public float maxWater = 10.0f;

	public Animator pipeAnimator;

	[System.NonSerialized]
	public Transform xForm;

	[System.NonSerialized]
	public bool dead;

	[System.NonSerialized]
	public SuckerShipSpawner spawner;

	[System.NonSerialized]
	public float water;

	int startHitpoints;

	Rigidbody2D rBody;

	float targetX;

	bool pipeOut;

	bool leaving;

	bool arrived;

	void Awake() {
		xForm = transform;
		rBody = GetComponent<Rigidbody2D>();
		startHitpoints = hitpoints;
	}

	void OnEnable() {
		dead = false;
		hitpoints = startHitpoints;
		water = 0;
		pipeOut = false;
		leaving = false;
		arrived = false;
		rBody.isKinematic = true;
		GetComponent<Collider2D>().enabled = true;
		rBody.velocity = Vector2.zero;
		xForm.rotation = Quaternion.identity;
		targetX = Random.Range(-8.0f, 8.0f);
	}

	void Update() {
		Vector3 pos = xForm.position;

		if (dead || leaving) {
			if (leaving) {
				xForm.position = new Vector3(pos.x, pos.y + speed * Time.deltaTime, pos.z);
			}
			if (pos.y > 20 || pos.y < -20) {
				OutOfPlay();
			}
			return;
		}

		if (!arrived) {
			xForm.position = new Vector3(Mathf.MoveTowards(pos.x, targetX, speed * Time.deltaTime), Mathf.MoveTowards(pos.y, hoverHeight, speed * Time.deltaTime), pos.z);
			if (xForm.position.x == targetX && xForm.position.y == hoverHeight) {
				arrived = true;
				pipeAnimator.SetTrigger("Extend");
			}
			return;
		}

		if (pipeOut) {
			water += WaterVolume.instance.TakeWater(Mathf.Min(suckRate * Time.deltaTime, maxWater - water));

			if (water >= maxWater || WaterVolume.waterEmpty) {
				pipeOut = false;
				pipeAnimator.SetTrigger("Retract");
			}
		}
	}

	public void PipeExtended() {
		if (!dead) {
			pipeOut = true;
		}
	}

	/// <summary>
	/// The pipe is in: the ship leaves, and the water it holds goes with it.
	/// </summary>
	public void PipeRetracted() {
		if (!dead) {
			leaving = true;
		}
	}

	void OutOfPlay() {
		if (leaving) {
			WaterVolume.potentialWaterCount -= water;
			water = 0;
		}
		spawner.activeShips--;
		gameObject.SetActive(false);
	}

	public void Damage() {
		if (dead) {
			return;
		}

		AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.Hit, xForm.position);
		FXManager.instance.CreateFX(FXManager.FXType.SuckerShipHit, xForm.position, xForm.rotation);

		hitpoints--;
		if (hitpoints > 0) {
			return;
		}

		dead = true;
		pipeOut = false;
		leaving = false;

		GameData.AddKill(TrackedKillType.SuckerGuy);
		GameData.AddPoints(scorePoints);
		PointLabelManager.instance.DisplayPoints(scorePoints, xForm.position);
		FXManager.instance.CreateFX(FXManager.FXType.Explosion, xForm.position, xForm.rotation);
		AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.Explode, xForm.position);

		if (water > 0) {
			WaterVolume.instance.ReturnHeldWater(water);
			water = 0;
		}

		// A shot-down ship leaves a crate behind.
		PickupSpawner.instance.DropCrate(xForm.position);

		// The wreck falls out of the sky, through the pool's floor.
		GetComponent<Collider2D>().enabled = false;
		rBody.isKinematic = false;
		rBody.angularVelocity = Random.Range(-150f, 150f);
	}
}
