using UnityEngine;

public class SpungeShip : MonoBehaviour {

	// spawner of this enemy
	public ObjectSpawner spawner;

	// animator for body
	public Animator bodyAnimator;

	// list of all the tubes 
	public Animator[] dropTubeAnimators;

	// tube to use for next spawn
	public int tubeIndex;

	// main transform
	public Transform xForm;

	// additevly played animation when dying
	public GameObject deadSmoke;

	// blinker controller
	public BlinkController blinker;

	// this ships SpungeShipController script
	public SpungeShipController myController;

	public float animLength = 6.0f;

	public int scorePoints = 100;

	// number of hits required to destory
	public int hitpoints = 10;

	/// <summary>
	/// Spawns per animation cycle; drop interval is animLength divided by this, 6 / 5 = 1.2 seconds
	/// by default.
	/// </summary>
	public float numSpawns = 5.0f;

	public float water = 15;

	// animator for transform
	private Animator myAnimator;

	// main audio source
	public AudioSource mySource;

	private float startAudioPitch = 1;

	// collider
	PolygonCollider2D myCollider;

	// rigidbody
	Rigidbody2D rBody;

	int startHitpoints;

	float dropRate;

	// time of next spawn
	float nextDrop;

	// has been destoryed
	public bool dead;

	void Awake () {

		xForm = bodyAnimator.gameObject.transform;

		myAnimator = GetComponent<Animator>();

		myCollider = GetComponentInChildren<PolygonCollider2D>();

		rBody = GetComponentInChildren<Rigidbody2D>();

		blinker = GetComponentInChildren<BlinkController>();

		// Only an initial value; Reset replaces it with the wave's maxSpawns.
		dropRate = animLength / numSpawns;

		nextDrop = Time.time + dropRate;

		startHitpoints = hitpoints;

		startAudioPitch = mySource.pitch;
	}

	void OnEnable() {

		Reset();

		myController.active = true;
	}

	// the wave this enemy spawneed in has ended
	void End() {

		// disable the body sprite
		xForm.gameObject.SetActive(false);

		myController.active = false;
	}

	public void Reset() {

		dead = false;

		if (blinker) blinker.dead = false;

		// enable collider
		myCollider.enabled = true;

		// Kinematic while alive so physics does not move it; Die turns this off to let the wreck
		// fall.
		rBody.isKinematic = true;

		// move to origin
		xForm.localPosition = Vector3.zero;

		xForm.localEulerAngles = Vector3.zero;

		// show
		xForm.gameObject.SetActive(true);

		// hide additive animation explosion individually
		deadSmoke.SetActive(false);

		// restore hitpoint count
		hitpoints = startHitpoints;

		// The ship faces the side of the player's parent: no rotation for x at or above zero, else
		// turned 180 degrees about y.
		if (Player.instance != null) {

			// adjust face direction to match player position
			bool polarity = Player.instance.transform.parent.position.x >= 0;

			if (polarity) {

				transform.eulerAngles = new Vector3 (0, 0, 0);
			}
			else {

				transform.eulerAngles = new Vector3 (0, 180, 0);
			}
		}

		// activiate animator
		myAnimator.enabled = true;

		// restart animations
		myAnimator.Play("SpungeShip", 0, 0);

		bodyAnimator.enabled = true;

		// make controller script active in Update()
		myController.active = true;

		// reset dropping rate based on current level
		dropRate = animLength / spawner.currentWaveSettings.maxSpawns;

		nextDrop = Time.time + dropRate;
	}

	void LateUpdate() {

		// disable off screen enemies
		if (xForm.position.y < -50) {

			xForm.gameObject.SetActive(false);
		}

		if (!GameManager.gameStarted || dead) return;

		if (!WaveManager.instance.waveActive) {

			// Between waves the next drop keeps being pushed back, so a new wave never starts with
			// an overdue drop.
			nextDrop = Time.time + dropRate;

			return;
		}

		// Engine pitch follows time scale so slow motion also slows the sound.
		mySource.pitch = startAudioPitch * Time.timeScale;


		// check if it is time to drop new worm
		if (Time.time > nextDrop && !dead && WaveManager.instance.waveActive && myController.active) {

			DropSpunge();
		}
	}

	/// <summary>
	/// Drops the spunge.
	/// </summary>
	void DropSpunge() {

		// play animation which creates the object via animation event
		dropTubeAnimators[tubeIndex].SetTrigger("Drop");

		// get next time to spawn a spunge
		nextDrop = Time.time + dropRate;
	}

	/// <summary>
	/// Die this instance.
	/// </summary>
	void Die() {

		GameData.AddKill(TrackedKillType.MotherShip);

		// give player points
		GameData.AddPoints(scorePoints);

		PointLabelManager.instance.DisplayPoints(scorePoints, xForm.position);

		// prevent more damage
		dead = true;

		if (blinker) blinker.dead = true;

		// disable animator
		myAnimator.enabled = false;

		bodyAnimator.enabled = false;

		// disable collider
		myCollider.enabled = false;

		// Physics is turned on so the wreck tumbles away with a random spin and a push opposite
		// the firing direction.
		rBody.isKinematic = false;

		rBody.WakeUp();

		rBody.angularVelocity = Random.Range(-150f, 150f);

		rBody.velocity = -GameManager.instance.projectileFiringPoint.right * Random.Range(5f, 10f);

		mySource.pitch = 0.25f;

		deadSmoke.SetActive(true);

		AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.SuckBossExplode, xForm.position);

		AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.Lightning, xForm.position);

		FXManager.instance.CreateFX(FXManager.FXType.Explosion, xForm.position, xForm.rotation);

		GameScreen.DisplayWaterChange("+" + ((int)water).ToString());
		// Returns this ship's water amount on death, shown in the label as a whole number.
		WaterVolume.instance.ReturnWater(water, water);

		AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.Explode, xForm.position);
	}

	public void Damage(Vector3 pos) {

		if (dead) return;

		// prevent bullet from randomly dissapearing
		pos.z = xForm.position.z;

		AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.Hit, pos);

		FXManager.instance.CreateFX(FXManager.FXType.SuckerShipHit, pos,  xForm.rotation);

		bodyAnimator.SetTrigger("Hit");

		hitpoints--;

		// Exact check is enough because dead blocks further hits once it reaches zero.
		if (hitpoints == 0) {

			Die();

			// Stops the controller driving this ship until its next Reset or enable.
			myController.active = false;
		}
	}
}
