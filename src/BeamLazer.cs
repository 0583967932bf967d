/*
 * Runs a time-limited beam weapon that is aimed by touch or mouse and damages whatever its point
 * query hits. PickupBeamLazer arms it, and Update then counts unscaled, unpaused time until
 * beamUseDuration runs out and hands the player back the Cannon. While armed, UpdateInput reads
 * the pointer, moves the beam and smoke to the pointer position through UpdateBeamLazer, and
 * passes each hit to ProcessAttack. A single nextBeamDamage timestamp paces damage and recoil.
 * UpdateSound steps the audio through start, loop and end clips, driven by beamOn.
 */
using UnityEngine;
using UnityEngine.UI;

public class BeamLazer : MonoBehaviour {

  public static BeamLazer instance;

  public LayerMask targetMask;

  public GameObject attachment;

  /// <summary>
  /// Seconds of unscaled, unpaused time one pickup lasts.
  /// </summary>
  public float beamUseDuration = 30f;

  /// <summary>
  /// Minimum seconds between damage ticks. With 0.15, a steady hold deals about six or seven ticks
  /// per second.
  /// </summary>
  public float beamDamageRate = 0.15f;
  
  public LineRenderer beamRenderer;

  public GameObject beamStartFX;

  public GameObject beamEndFX;

  private Transform beamSmokeXForm;

  private ParticleSystem beamSmoke;

  public SuckerShip currentShip;

  public AudioClip startClip;

  public AudioClip loopClip;

  public AudioClip endClip;

  private AudioSource source;

  private bool playing;

  private bool looping;

  private float loopStartTime;

  public float currentBeamTime;

  public bool beamEnabled;

  public bool beamOn;

  private float nextBeamDamage;

  /// <summary>
  /// Most recent hit on a live SuckerShip, kept after the pointer moves on.
  /// </summary>
  public RaycastHit2D lastHitInfo;

  private void Awake()
  {
    instance = this;
    source = GetComponent<AudioSource>();
    
    // Found by name, so the scene needs an object called "BeamSmoke". It is unparented so the
    // smoke stays in world space instead of following the firing point.
    beamSmokeXForm = GameObject.Find("BeamSmoke").transform;
    beamSmokeXForm.parent = null;
    beamSmoke = beamSmokeXForm.GetComponent<ParticleSystem>();
  }

  private void Start()
  {
    // Needs a scene object named "FiringPoint". ChangeParent moves the beam again later when the
    // character changes.
    transform.parent = GameObject.Find("FiringPoint").transform;
    transform.localPosition = Vector3.zero;
  }

  public void ChangeParent(Transform parent)
  {
    transform.parent = parent;
    transform.localPosition = Vector3.zero;
  }

  void Update() {

    // The beamEnabled guard makes this shutdown run once. UpdateSound is still called so the end
    // clip can play.
    if (GameManager.gameOver) {
      if (beamEnabled) {
        beamEnabled = false;
        beamRenderer.gameObject.SetActive(false);
        attachment.SetActive(false);
        beamOn = false;
        UpdateSound();
      }
      return;
    }

    if (beamEnabled) {

      // Returning here stops the timer while paused and also skips UpdateSound.
      if (GameManager.paused) {
        return;
      }
      
      // Unscaled time keeps slow motion from stretching the 30 seconds.
      currentBeamTime += Time.unscaledDeltaTime;

      // Turn off beam lazer
      if (currentBeamTime >= beamUseDuration) {
        beamEnabled = false;
        beamRenderer.gameObject.SetActive(false);
        attachment.SetActive(false);
        beamOn = false;
        beamSmoke.Stop();
        // Resets only the weapon choice. A later PickupBeamLazer arms the beam again.
        GameManager.instance.currentWeapon = GameManager.Weapon.Cannon;
      }
      
      if (beamEnabled && !GameManager.blockFireThisFrame) {
        UpdateInput();
      }
    }
    
    UpdateSound();
  }

  public void PickupBeamLazer() {
    GameManager.instance.currentWeapon = GameManager.Weapon.BeamLazer;
    beamRenderer.sortingLayerName = "Last";
    beamRenderer.sortingOrder = -1;
    beamEnabled = true;
    // Resetting the timer means a second pickup restarts the full duration rather than adding to
    // it.
    currentBeamTime = 0;
    Armory.instance.ActivatePowerupTimer(Armory.PowerupType.LazerBeam, beamUseDuration);
    attachment.SetActive(true);
  }

  void UpdateSound() {

    // Pitch follows timeScale, so slow motion lowers the beam sound.
    if (playing) {
      source.pitch = Time.timeScale;
    }
    
    // The start clip plays once, and the loop begins after startClip.length of scaled time. If the
    // beam is released during the start clip, the loop still begins, and the end clip follows on
    // the next call.
    if (beamOn && !playing) {
      source.clip = startClip;
      source.time = 0;
      source.loop = false;
      source.Play();
      playing = true;
      loopStartTime = Time.time + startClip.length;
    }
    else if (playing && !looping && Time.time > loopStartTime) {
      source.clip = loopClip;
      source.time = 0;
      source.loop = true;
      source.Play();
      looping = true;
    }
    else if (!beamOn && playing && looping) {
      source.clip = endClip;
      source.time = 0;
      source.loop = false;
      source.Play();
      looping = false;
      playing = false;
    }
  }

  private void UpdateBeamLazer()
  {
    // Refreshes the player's aim first so the beam is drawn from where the firing point is this
    // frame.
    GameManager.instance.playerLookat.Update();

    if (!beamOn) {
      beamRenderer.gameObject.SetActive(true);
      beamOn = true;
    }

    // Point 0 is the pointer in world space and point 1 is the firing point that carries the
    // renderer.
    beamRenderer.SetPosition(0, GameManager.instance.lastTouchPos);
    beamRenderer.SetPosition(1, beamRenderer.transform.position);

    beamEndFX.transform.position = GameManager.instance.lastTouchPos;

    beamSmokeXForm.position = GameManager.instance.lastTouchPos;
  }

  private void UpdateInput()
  {
    if (Input.touchCount > 0) {
      // A touch that starts on a UI Button returns before the beam turns on, so tapping the
      // interface never fires.
      if (Input.GetTouch(0).phase == TouchPhase.Began) {
        GameManager.instance.lastTouchTime = Time.time;
        GameManager.instance.lastTouchPos = Camera.main.ScreenToWorldPoint(Input.GetTouch(0).position);
        GameManager.instance.lastTouchPos.z = 0;
        
        // A zero direction makes the raycast a point query: it returns the collider in targetMask
        // under the touch, if any.
        RaycastHit2D hitInfo = Physics2D.Raycast(Camera.main.ScreenToWorldPoint(Input.GetTouch(0).position), Vector2.zero, 50, targetMask); 

        if (hitInfo) {
          Button button = hitInfo.transform.GetComponent<Button>();
          if (button != null) {
            return;
          }
        }

        beamOn = true;
        beamRenderer.gameObject.SetActive(true);
        UpdateBeamLazer();
        ProcessAttack(hitInfo);

        beamSmoke.Play();
      }
      else if (beamOn && Input.GetTouch(0).phase != TouchPhase.Ended) {
        GameManager.instance.lastTouchTime = Time.time;
        GameManager.instance.lastTouchPos = Camera.main.ScreenToWorldPoint(Input.GetTouch(0).position);
        GameManager.instance.lastTouchPos.z = 0;

        UpdateBeamLazer();

        RaycastHit2D hitInfo = Physics2D.Raycast(Camera.main.ScreenToWorldPoint(Input.GetTouch(0).position), Vector2.zero, 50, targetMask); 
        ProcessAttack(hitInfo);
      }
      else if (Input.GetTouch(0).phase == TouchPhase.Ended && beamOn) {
        beamSmoke.Stop();
        beamRenderer.gameObject.SetActive(false);
        beamOn = false;
      }

      // Recoil shares the damage cooldown, so it fires at most once per beamDamageRate while a
      // finger is down.
      if (nextBeamDamage < Time.unscaledTime) {
        FiringRecoil.instance.AddForce();
        nextBeamDamage = Time.unscaledTime + beamDamageRate;
      }
    }

    // The mouse path runs even after the touch path in the same frame. Here a Button blocks only
    // when the beam is not already on, so dragging across a button keeps firing.
    if (Input.GetMouseButton(0)) {

      Vector2 mousePos = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
      GameManager.instance.lastTouchTime = Time.time;
      GameManager.instance.lastTouchPos = Camera.main.ScreenToWorldPoint(mousePos);
      GameManager.instance.lastTouchPos.z = 0;

      RaycastHit2D hitInfo = Physics2D.Raycast(Camera.main.ScreenToWorldPoint(mousePos), Vector2.zero, 50, targetMask); 

      if (hitInfo) {
        Button button = hitInfo.transform.GetComponent<Button>();
        if (button != null && !beamOn) {
          return;
        }
      }

      UpdateBeamLazer();

      if (nextBeamDamage < Time.unscaledTime) {
        FiringRecoil.instance.AddForce();
      }

      ProcessAttack(hitInfo);

      if (Input.GetMouseButtonDown(0)) {
        beamSmoke.Play();
      }
    }
    else if (Input.GetMouseButtonUp(0)) {
      if (beamOn) {
        beamRenderer.gameObject.SetActive(false);
        beamOn = false;
        beamSmoke.Stop();
      }
    }
  }

  private void ProcessAttack(RaycastHit2D hitInfo)
  {
    if (hitInfo) {
      
      // When the hit object has no SuckerShip this stores null, so GameManager learns that no ship
      // is targeted.
      currentShip = hitInfo.transform.GetComponent<SuckerShip>();
      GameManager.instance.currentShip = currentShip;
      if (currentShip) {
          
        // The eye tracks live ships. Hitting a dead one clears its target.
        if (!currentShip.dead) { 
        
          if (EyeController.instance) {
            EyeController.instance.target = currentShip.xForm;
            EyeController.instance.Update();
          }

          // Damaging a ship pushes nextBeamDamage forward, so the check below fails in the same
          // call, and a ship hit never also damages a Spunge or crate that tick.
          if (nextBeamDamage < Time.unscaledTime) {
            currentShip.Damage();
            nextBeamDamage = Time.unscaledTime + beamDamageRate;
          }

          lastHitInfo = hitInfo;
        }
        else if (EyeController.instance) {
          EyeController.instance.target = null;
          EyeController.instance.Update();
        }
      }

      if (nextBeamDamage < Time.unscaledTime) {

        // SpungeShip and CratePickup are looked up from the hit's root, so a hit on any child
        // collider counts. Spunge must be on the hit object itself.
        SpungeShip spungeShip = hitInfo.transform.root.GetComponent<SpungeShip>();
        if (spungeShip) {
          spungeShip.Damage(GameManager.instance.lastTouchPos);
        }

        Spunge spunge = hitInfo.transform.GetComponent<Spunge>();
        if (spunge) {
          spunge.Damage();
        }

        CratePickup crate = hitInfo.transform.root.GetComponentInChildren<CratePickup>();
        if (crate) {
          crate.BreakOpen();
        }

        nextBeamDamage = Time.unscaledTime + beamDamageRate;
      }
    }
  }
}
