/*
 * Runs one round of play. Awake loads saved data, resets the static flags and wires the drag
 * callbacks. Update does nothing until StartGame sets gameStarted. After that it handles pausing,
 * the fire-rate timer, dragging, game-over detection, pickup taps and then firing, in that order.
 * A pickup tap or a grab sets blockFireThisFrame, which stops firing until every touch and the
 * mouse button are released. Restart fades the screen out, may show an ad, then reloads the
 * current level.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class GameManager : MonoBehaviour {
	
	/// <summary>
	/// These flags are static, so they outlive a level reload; Awake sets them back to false each
	/// time the scene loads.
	/// </summary>
	public static bool gameStarted = false;
	public static bool gameOver = false;
	public static bool paused = false;
	/// <summary>
	/// The name says one frame, but Update clears this only when no touch is down and mouse button
	/// 0 is up, so it lasts until release.
	/// </summary>
	public static bool blockFireThisFrame = false;

	public enum Weapon
	{
		None = 0,
		Cannon = 1,
		BeamLazer
	}

	public Weapon currentWeapon = Weapon.Cannon;
	public GameObject loadingObject;
	public GameObject player;
	public GameObject waterBombFX;
	public ProjectilePool projectilePool;
	public Canvas canvas;

	public GameObject waterShip;
	public GameObject waterShipPickup;

	public float scoreMultiplier = 1.0f;
	public DragController dragController;
	public Spunge currentSpunge;
	public Bomb currentBomb;
	public float bombForce = 1000.0f;

	public SuckerShip currentShip;
	public Projectile currentProjectile;
	public ParticleSystem firingFX;
	/// <summary>
	/// fireRate is in shots per second: FireCannon waits 1/fireRate seconds, so 10 gives 0.1 s
	/// between shots. fireRateUsageTime is how long the pickup lasts, in seconds.
	/// </summary>
	public float fireRateUsageTime = 5.0f;
	public float fireRate = 10.0f;


	public AudioClip startSound;
	public AudioClip endSound;
	AudioSource mySource;
	public static GameManager instance = null;
	public AudioSource music;

	public Animator playerAnimator;
	public Animator playerTurretAnimator;

	public LayerMask spungeMask;
	public LayerMask suckerMask;
	public LayerMask pickupMask;

	public Transform bombPos;
	public Transform sunDisc;

	public LookAt2D playerLookat;
	public Transform projectileFiringPoint;

	public GameObject letterBoxes;
	
	void Awake()
	{
		// gameLoaded is static, so GameData.Load runs only on the first Awake of the process, even
		// though each reload runs Awake again.
		Global.Create();
		if (!gameLoaded)
		{
			GameData.Load();
		}
		gameLoaded = true;
		player = GameObject.Find("Player");
		
		instance = this;
		mySource = GetComponent<AudioSource>();
		music = GameObject.Find("Music").GetComponent<AudioSource>();
	    SetupDragController();
		Application.targetFrameRate = 60;
		// The pickup fires three times as fast: with fireRate 10 this is 30 shots per second,
		// about 0.033 s apart.
		fireRatePickup = 3 * fireRate;
		gameOver = false;
		gameStarted = false;
		paused = false;
		blockFireThisFrame = false;
	}

	void Start()
	{
		projectilePool = GameObject.Find("ProjectilePool").GetComponent<ProjectilePool>();
	}

	public void EnableWaterShip()
	{
		waterShip.SetActive(true);
	}

	public float timeStarted = 0;

	/// <summary>
	/// This toggles pause. Stop rewinds the music, so its position is stored first and restored on
	/// resume. With timeScale 0, scaled time freezes.
	/// </summary>
	public void PauseGame()
	{
		if (!paused)
		{
			AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UiMenuNavOpen);
			musicTime = music.time;
			music.Stop();
			Time.timeScale = 0;
			paused = true;
		}
		else
		{
			AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UiMenuNavClose);
			music.Play();
			music.time = musicTime;
			Time.timeScale = 1;
			paused = false;
		}
	}

	float currentFireRateTime = 0.0f;
	public float fireRatePickup;
	float nextShot = 0.0f;
	bool fireRatePickupActive = false;
	public Vector3 lastTouchPos;
	public float lastTouchTime;

	
	void Update()
	{
		// Before the round starts, the last aim position follows the player's no-target point.
		if (!gameStarted)
		{
            lastTouchPos = Player.instance.noTargetPos.position;
            return;
		}

		if (Input.GetKeyDown(KeyCode.Escape) ||
			Input.GetKeyDown(KeyCode.Menu))
		{
			PauseGame();
		}

		// Everything below is skipped while paused, including the fire-rate timer and firing.
		if (paused)
		{
			return;
		}

		if(fireRatePickupActive)
		{
			UpdateFireRateTimer();
		}

		dragController.Update();

		// The round ends when the water is empty, none is still pending and none is returning.
		// Clearing gameStarted makes the next Update return early, so this block runs once.
		if (WaterVolume.waterEmpty && 
            gameStarted && 
			WaterVolume.potentialWaterCount <= 0 &&
            !WaterVolume.instance.returningWater)
		{
            // end of game
			if (!GameData.GetFlag(GameData.GameFlag.FirstGamePlayed))
			{
				GameData.SetFlag(GameData.GameFlag.FirstGamePlayed, true);
			}

			gameOver = true;
			gameStarted = false;
			mySource.clip = endSound;
			playerAnimator.speed = 0;
			if (!mySource.isPlaying)
			{
				mySource.Play();
			}
			music.Stop();
			Analytics.GameOver(WaveManager.instance.waveStage);
		}

		// Pickups are read before weapons, so a tap that takes a pickup sets blockFireThisFrame in
		// time to stop firing in the same frame.
		UpdatePickupInput();

		if (!blockFireThisFrame)
		{
			UpdateWeaponInput();
		}

		if(!Input.GetMouseButton(0) && (Input.touchCount == 0))
		{
			blockFireThisFrame = false;
		}
	}

	/// <summary>
	/// When the pool returns null no projectile is placed, but FireCannon has already started the
	/// cooldown.
	/// </summary>
	void CreateProjectile()
	{
		currentProjectile = projectilePool.GetProjectile();
		if (currentProjectile != null)
		{
			AudioManager.instance.PlaySoundEffect(currentProjectile.soundEffect);
			currentProjectile.xForm.position = projectileFiringPoint.position;
			currentProjectile.xForm.rotation = projectileFiringPoint.rotation;
			currentProjectile.shipTarget = currentShip;
		}
		else
		{
			Debug.Log("no projectile");
		}
	}

	/// <summary>
	/// A hit on a living SuckerShip aims the eye at it and fires. A hit on a dead one clears the
	/// eye's target.
	/// </summary>
	void ProcessAttack(RaycastHit2D hitInfo)
	{
		if (hitInfo)
		{
			currentShip = hitInfo.transform.gameObject.GetComponent<SuckerShip>();
			if (currentShip)
			{
				if (!currentShip.dead)
				{
					EyeController.instance.target = currentShip.xForm;
                    EyeController.instance.Update();
					FireCannon();
				}
				else
				{
                    EyeController.instance.target = null;
                    EyeController.instance.Update();
				}
			}
		}
	}
    
	/// <summary>
	/// The player turns to the firing side on every call. Effects and the projectile wait for the
	/// cooldown, which uses unscaled time so timeScale does not change it. Only the Cannon weapon
	/// spawns a projectile here.
	/// </summary>
	void FireCannon()
	{
		Player.instance.FaceFiringSide();

		if (Time.unscaledTime > nextShot)
		{
			FiringRecoil.instance.AddForce();
			MuzzleFlash.instance.Flash();

			playerLookat.Update();
			playerTurretAnimator.SetTrigger("Fire");
			firingFX.Play();


			
			
			if (currentWeapon == Weapon.Cannon)
			{
				CreateProjectile();
			}

			if (fireRatePickupActive)
			{
				nextShot = Time.unscaledTime + (1.0f / fireRatePickup);
			}
			else
			{
				nextShot = Time.unscaledTime + (1.0f / fireRate);
			}
		}
	}

	/// <summary>
	/// Touch and mouse are read separately, and both may call FireCannon in one frame; the cooldown
	/// keeps that to one shot. If a Button on suckerMask is under the touch, the method returns
	/// before the mouse is read.
	/// </summary>
	void FireCannonInput()
	{
		if (Input.touchCount > 0)
		{
			lastTouchPos = Camera.main.ScreenToWorldPoint(Input.GetTouch(0).position);
			lastTouchTime = Time.time;

            Vector2 p = Camera.main.ScreenToWorldPoint(Input.GetTouch(0).position);
			// A raycast with a zero direction only tests the start point, so this acts as a point
			// query on suckerMask.
			RaycastHit2D hitInfo = Physics2D.Raycast(p, Vector2.zero, 50, suckerMask);
			if (hitInfo)
			{
				Button b = hitInfo.transform.GetComponent<Button>();
				if (b != null)
				{
					return;
				}
			}
			// The aim snaps only on the first frame of a press; held input keeps firing without
			// snapping.
			if (Input.GetTouch(0).phase == TouchPhase.Began)
			{
				AimTarget.instance.Snap();
			}
			FireCannon();
		}
		if (Input.GetMouseButton(0))
		{
			Vector3 p = new Vector3(Input.mousePosition.x, Input.mousePosition.y, 0);
			RaycastHit2D hitInfo = Physics2D.Raycast(Camera.main.ScreenToWorldPoint(p), Vector2.zero, 50, suckerMask);
			if (hitInfo)
			{
				Button b = hitInfo.transform.GetComponent<Button>();
				if (b != null)
				{
					return;
				}
			}
            lastTouchPos = Camera.main.ScreenToWorldPoint(p);
			lastTouchTime = Time.time;

			if (Input.GetMouseButtonDown(0))
			{
				AimTarget.instance.Snap();
			}
			FireCannon();
		}
	}

	void UpdateWeaponInput()
	{
		switch (currentWeapon)
		{
			case Weapon.Cannon:
				FireCannonInput();
				break;
			
			case Weapon.BeamLazer:
				break;
		}
	}

	/// <summary>
	/// Only the first frame of a touch or click is checked. A Pickup under it is consumed and
	/// firing is blocked, but not if a Button is hit first.
	/// </summary>
	void UpdatePickupInput()
	{
		if (Input.touchCount > 0)
		{
			if (Input.GetTouch(0).phase == TouchPhase.Began)
			{
				RaycastHit2D hitInfo = Physics2D.Raycast(Camera.main.ScreenToWorldPoint(Input.GetTouch(0).position), Vector2.zero, 50, pickupMask);
				if (hitInfo)
				{
					Button b = hitInfo.transform.GetComponent<Button>();
					if (b != null)
					{
						return;
					}
					Pickup p = hitInfo.transform.GetComponent<Pickup>();
					if (p)
					{
						p.ConsumePickup(hitInfo);
						blockFireThisFrame = true;
					}
				}
			}
		}
		if (Input.GetMouseButtonDown(0))
		{
            var p = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
			RaycastHit2D hitInfo = Physics2D.Raycast(Camera.main.ScreenToWorldPoint(p), Vector2.zero, 50, pickupMask);
			if (hitInfo)
			{
				Button b = hitInfo.transform.GetComponent<Button>();
				if (b != null)
				{
					return;
				}
				Pickup pickup = hitInfo.transform.GetComponent<Pickup>();
				if (pickup)
				{
					pickup.ConsumePickup(hitInfo);
					blockFireThisFrame = true;
				}
			}
		}
	}

	/// <summary>
	/// Firing is blocked so the press that started the game does not fire. For players who have not
	/// bought a character, gamesUntilAd counts down from 0, so the first game loads an ad. After
	/// RestartGame shows one, the count is 3, and the third game after that loads the next ad.
	/// </summary>
	public void StartGame()
	{
		GameData.ResetScore();
		mySource.clip = startSound;
		mySource.Play();
		timeStarted = Time.unscaledTime;
		gameStarted = true;
		WaveManager.instance.StartNewWave();
		FiringRecoil.instance.MoveTocenterAtGameStart();
		blockFireThisFrame = true;

		if (!GameData.HasInAppPurchasedAnyCharacter())
		{
			if (--gamesUntilAd <= 0)
			{
				InterstitialAd.LoadAd();
			}
		}
	}

	void OnApplicationQuit()
	{
		InterstitialAd.CleanUp();
		GameData.Save();
    }

	void OnApplicationPause()
	{
		// On iOS there is a bug where when shopping in game and then backgrounding,
		// there is an OS bug where the background music stops, this works around that bug
		if (gameStarted && !paused)
		{
			PauseGame();
		}
	}

	/// <summary>
	/// Progress is saved here only when restarting from the pause state.
	/// </summary>
	public void Restart()
	{
		if (paused)
		{
			GameData.Save();
		}

		StartCoroutine(RestartGame());
	}

	private IEnumerator RestartGame()
	{
        ScreenFader.instance.FadeOut();

		// resume time
		if (paused) Time.timeScale = 1;
		
		yield return new WaitForSeconds(0.35f);

		if (!GameData.HasInAppPurchasedAnyCharacter())
		{
			if (InterstitialAd.ShowAd())
			{
				gamesUntilAd = 3;
			}
		}

		// LoadingObject calls DontDestroyOnLoad, so it stays shown through the reload.
		loadingObject.SetActive(true);
		Application.LoadLevel(Application.loadedLevelName);
	}

	/// <summary>
	/// The callbacks work as a chain: onPressed grabs a Spunge or Bomb under the pointer,
	/// onDragOffset moves it, onDragComplete throws it, and onTap drops it without a throw.
	/// </summary>
	void SetupDragController()
	{
	    canvas = GameObject.Find("Canvas").GetComponent<Canvas>();

		this.dragController = new DragController();

	    this.dragController.flickStopThreshold = Mathf.Infinity;
	    this.dragController.flickVelMax        = 30.0f;

	    this.dragController.rect.y      = this.canvas.scaleFactor;
		this.dragController.rect.height = Screen.height - this.dragController.rect.y;

		this.dragController.screenToWorld = delegate (Vector3 screen)
		{
			return Camera.main.ScreenToWorldPoint(screen);
		};

		this.dragController.onDragOffset = delegate (Vector3 world)
		{
			if (currentSpunge)
			{
				// We MovePosition() and assign the transform relative to each other,
				// this prevents jitter rendering but still places them together
				Vector3 pos = currentSpunge.xForm.position + world;
				currentSpunge.rBody.MovePosition(pos);
				currentSpunge.xForm.position += world;
			}
			if (currentBomb)
			{
				Vector3 pos = currentBomb.xForm.position + world;
				currentBomb.rBody.MovePosition(pos);
				currentBomb.xForm.position += world;
			}

		};

		this.dragController.onDragDetected = delegate (Vector3 world)
		{
		};

		this.dragController.onDragComplete = delegate (Vector3 world)
			{
				if (currentSpunge != null)
				{
					FlickSpunge();
				}
				if (currentBomb != null)
				{
					FlickBomb();
				}
			}
		;

		this.dragController.onPressed = delegate (Vector3 world)
		{
			// The same collider is checked for both Spunge and Bomb, and either grab blocks firing
			// until release.
			Collider2D c = Physics2D.OverlapPoint(new Vector2(world.x, world.y), spungeMask.value);
			if (c == null) return;
            
			
			Spunge spunge = c.gameObject.GetComponent<Spunge>();
			if (spunge != null)
			{
				currentSpunge = spunge;
				currentSpunge.OnGrabbed();
				blockFireThisFrame = true;
			}
			Bomb bomb = c.gameObject.GetComponent<Bomb>();
			if (bomb != null)
			{
				currentBomb = bomb;
				currentBomb.OnGrabbed();
				blockFireThisFrame = true;
			}
		};
		
		this.dragController.onTap = delegate (Vector3 world)
		{
			if (currentSpunge != null)
			{
				currentSpunge.OnReleased();
				currentSpunge = null;
			}
			if (currentBomb != null)
			{
				currentBomb.OnReleased();
				currentBomb = null;
			}
		};
	}

	/// <summary>
	/// Throws the held spunge with the drag controller's flick velocity. The throw sound plays only
	/// when that velocity is not zero.
	/// </summary>
	void FlickSpunge()
	{
		if (currentSpunge == null) return;

		Vector3 dragDelta = this.dragController.GetFlickVelocity();
		Vector2 dragDelta2d = new Vector2(dragDelta.x, dragDelta.y);		
		
		if (dragDelta2d.magnitude != 0)
		{		
			AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.SpungeThrow, currentSpunge.xForm.position);
		}

		currentSpunge.OnReleased();
		currentSpunge.rBody.velocity = dragDelta2d;
		currentSpunge = null;
	}

    void FlickBomb()
	{
		if (currentBomb == null) return;

		Vector3 dragDelta = this.dragController.GetFlickVelocity();
		Vector2 dragDelta2d = new Vector2(dragDelta.x, dragDelta.y);		
		
		if (dragDelta2d.magnitude != 0)
		{		
			AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.SpungeThrow, currentBomb.xForm.position);
		}

		currentBomb.OnReleased();
		currentBomb.rBody.velocity = dragDelta2d;
		currentBomb = null;
	}

	/// <summary>
	/// The timer is reset, so taking another pickup while one is active restarts the full duration.
	/// </summary>
	public void ActivateFireRatePickup()
	{
		fireRatePickupActive = true;
		currentFireRateTime = 0.0f;

		Armory.instance.ActivatePowerupTimer(Armory.PowerupType.FireRate, fireRateUsageTime);
	}

	void UpdateFireRateTimer()
	{
		// Unscaled time is used, but Update does not call this while paused, so pausing stops the
		// timer. With 5 s, the boost ends once 5 s of unpaused play have passed.
		currentFireRateTime += Time.unscaledDeltaTime;
		if (currentFireRateTime >= fireRateUsageTime)
		{
			fireRatePickupActive = false;
		}
	}


	float musicTime = 0;
	
    static bool gameLoaded = false;
	
	/// <summary>
	/// Static, so the ad countdown survives level reloads.
	/// </summary>
	static int gamesUntilAd = 0;
}
