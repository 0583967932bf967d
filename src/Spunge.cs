using UnityEngine;

/// <summary>
/// Pooled by an ObjectSpawner. In the water it soaks water into capacity, taken from the pool and
/// pending while it holds it; full, it escapes and takes the water with it. Killed, it gives the
/// water back.
/// </summary>
public class Spunge : MonoBehaviour {

	public enum SpungeState
	{
		Falling,
		Soaking,
		Escape
	}

	public TrackedKillType killType = TrackedKillType.SpongeGuy;

	public int hitpoints = 1;

	public int scorePoints = 10;

	public float maxCapacity = 3.0f;

	// Percent of the pool soaked per second.
	public float soakRate = 0.5f;

	public float escapeSpeed = 4.0f;

	[System.NonSerialized]
	public Transform xForm;

	[System.NonSerialized]
	public Rigidbody2D rBody;

	[System.NonSerialized]
	public bool held;

	[System.NonSerialized]
	public float capacity;

	[System.NonSerialized]
	public SpungeState state;

	ObjectSpawner mySpawner;

	Collider2D myCollider;

	int startHitpoints;

	float startGravity;

	bool inPlay;

	void Awake() {
		xForm = transform;
		rBody = GetComponent<Rigidbody2D>();
		myCollider = GetComponent<Collider2D>();
		startHitpoints = hitpoints;
		startGravity = rBody.gravityScale;
	}

	void OnEnable() {
		mySpawner = GetComponentInParent<ObjectSpawner>();
		hitpoints = startHitpoints;
		capacity = 0;
		held = false;
		state = SpungeState.Falling;
		rBody.isKinematic = false;
		rBody.gravityScale = startGravity;
		rBody.mass = 1.0f;
		rBody.drag = 0.0f;
		myCollider.enabled = true;
		inPlay = true;
	}

	void Update() {
		if (!inPlay || held) {
			return;
		}

		Vector3 pos = xForm.position;

		// Off screen, it leaves play with whatever it holds.
		if (pos.y < -20 || pos.y > 20 || Mathf.Abs(pos.x) > 25) {
			Leave();
			return;
		}

		float surface = Water.instance.GetYInfo(pos).x;

		if (state == SpungeState.Falling && pos.y <= surface && rBody.velocity.y <= 0) {
			// Lands and floats on the surface.
			state = SpungeState.Soaking;
			rBody.isKinematic = true;
			rBody.velocity = Vector2.zero;
			rBody.angularVelocity = 0;
		}

		if (state == SpungeState.Soaking) {
			xForm.position = new Vector3(pos.x, surface, pos.z);

			capacity += WaterVolume.instance.TakeWater(Mathf.Min(soakRate * Time.deltaTime, maxCapacity - capacity));

			if (capacity >= maxCapacity || WaterVolume.waterEmpty) {
				Escape();
			}
		}
	}

	void Escape() {
		state = SpungeState.Escape;
		rBody.isKinematic = false;
		rBody.gravityScale = 0;
		rBody.drag = 0.0f;
		rBody.velocity = new Vector2((xForm.position.x < 0 ? -0.5f : 0.5f) * escapeSpeed, escapeSpeed);
	}

	/// <summary>
	/// Leaves play: the water it holds is gone, and its spawner's count drops.
	/// </summary>
	void Leave() {
		WaterVolume.potentialWaterCount -= capacity;
		capacity = 0;
		OutOfPlay();
	}

	void OutOfPlay() {
		inPlay = false;
		if (GameManager.instance.currentSpunge == this) {
			GameManager.instance.currentSpunge = null;
		}
		if (mySpawner) {
			mySpawner.activeObjects--;
		}
		gameObject.SetActive(false);
	}

	public void OnGrabbed() {
		if (WaterVolume.waterEmpty) {
			return;
		}

		if (EyeController.instance) {
			EyeController.instance.target = xForm;
			EyeController.instance.Update();
		}

		held = true;
		rBody.isKinematic = true;
	}

	public void OnReleased() {
		held = false;
		rBody.isKinematic = false;
		if (state == SpungeState.Soaking) {
			state = SpungeState.Falling;
		}
	}

	public void Damage() {
		if (!inPlay) {
			return;
		}

		AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.Hit, xForm.position);

		hitpoints--;
		if (hitpoints > 0) {
			return;
		}

		GameData.AddKill(killType);
		GameData.AddPoints(scorePoints);
		PointLabelManager.instance.DisplayPoints(scorePoints, xForm.position);
		FXManager.instance.CreateFX(FXManager.FXType.SpungeDebris, xForm.position, Quaternion.identity);
		AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.SplashLarge, xForm.position);

		if (capacity > 0) {
			WaterVolume.instance.ReturnHeldWater(capacity);
			capacity = 0;
		}

		OutOfPlay();
	}
}
