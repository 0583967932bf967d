/*
 * A pooled bomb that arms each time its spawner re-enables it. On arming it runs an alert, and
 * until the tip has been marked shown it halves the game speed and shows the bomb tip. Update
 * follows it: after explodeDelay it explodes, pushing Spunges away and draining water by height.
 * If it falls or leaves the screen first, Deactivate returns it to the spawner and may award
 * points. OnGrabbed and OnReleased switch it between kinematic and physical while the player holds
 * it.
 */
using UnityEngine;

public class Bomb : MonoBehaviour {

  public AudioSource mySource;

  public float explodeDelay = 3.0f;

  public float disableDelay = 2.0f;

  public int waterLoss = 25;

  public float bombForce = 1000.0f;

  public Transform xForm;

  public SpriteRenderer bombSprite;

  public SpriteRenderer lightSprite;

  public TrailRenderer trail;

  public Animator animator;

  public bool held;

  public Rigidbody2D rBody;

  public Collider2D myCollider;

  public bool dead;

  public bool deActivated = true;

  public Animator bombAlertEffect;

  public AudioSource alertSound;

  private bool initialised;

  private bool becameVisible;

  private bool exploding;

  private float timeToExplode;

  private float visibleTimeCheckDelay = 3f;

  private float visibleTimeCheck;

  public ObjectSpawner mySpawner;

  private bool reset;

  void Awake() {
    xForm = transform;
    rBody = GetComponent<Rigidbody2D>();
    myCollider = GetComponent<Collider2D>();
    animator = GetComponent<Animator>();
    trail = GetComponentInChildren<TrailRenderer>();
    // Both lookups need a scene object named "BombFade", which every bomb shares.
    bombAlertEffect = GameObject.Find("BombFade").GetComponent<Animator>();
    alertSound = GameObject.Find("BombFade").GetComponent<AudioSource>();
  }

  void OnEnable() {
    mySpawner = GetComponentInParent<ObjectSpawner>();
    // The first enable happens when the pool creates the object and does not arm it. Every later
    // enable does.
    if (!initialised) {
      initialised = true;
    }
    else {
      Reset();
    }
  }

  void Reset() {
    reset = false;

    if (!GameData.GetBombTipShown()) {
      // Speed is halved only when TimeScaleController is not already scaling time.
      if (!TimeScaleController.instance.timescaling) {
        Time.timeScale = 0.5f;
      }
      GameScreen.ShowBombTip(true);
    }

    GameScreen.SetBombTipPosition(xForm.position);
    visibleTimeCheck = Time.time + visibleTimeCheckDelay;
    becameVisible = false;

    dead = false;
    deActivated = false;
    myCollider.enabled = true;
    bombSprite.enabled = true;
    lightSprite.enabled = true;
    trail.enabled = true;

    bombAlertEffect.enabled = true;
    bombAlertEffect.SetTrigger("Alert");
    alertSound.Play();

    exploding = true;
    // With explodeDelay 3, the bomb explodes just over 3 seconds of scaled time after arming.
    timeToExplode = Time.time + explodeDelay;
  }

  public static void AddExplosionForce(Rigidbody2D body, float explosionForce, Vector3 explosionPosition, float explosionRadius, float upWardsModifier = 0.0f) {
        
    Vector3 up = Vector3.up;
    // The upward bias is added after normalising. For a body directly right of the blast with
    // modifier 0.5 and force 1000, the push is (1, 0.5) × 1000. Rigidbody2D.AddForce drops the z
    // part.
    up.y = upWardsModifier;

    if (body != null) {
      var dir = (body.transform.position - explosionPosition);
      body.AddForce((dir.normalized + up) * explosionForce);
    }
    else {
      Debug.Log("No RBody");
    }
  }

  public void CreateExplosionForces() {
    Collider2D[] cols = Physics2D.OverlapCircleAll(new Vector2(0, 0), 10.0f);

    if (cols.Length > 0) {
      foreach (var col in cols) {
        
        if (col.tag == "Spunge") {
          Spunge spunge = col.gameObject.GetComponent<Spunge>();
          if (spunge != null) {

            if (spunge.state != Spunge.SpungeState.Escape) {
              // A Spunge that is not escaping gets heavier with its capacity and more drag, which
              // damps the push it receives. A capacity of 2 gives a mass of 3.
              spunge.rBody.mass = 1.0f + spunge.capacity;
              spunge.rBody.drag = 2.0f;
              spunge.rBody.angularDrag = 3.0f;
            }

            AddExplosionForce(spunge.rBody, bombForce, xForm.position, 30, 0.5f);
          }
        }
      }
    }
  }

  void Explode() {

    if (!dead) {
      dead = true;
      // Exploding resets the score multiplier to 1.
      GameData.scoreMultiplier = 1.0f;
      myCollider.enabled = false;
      trail.enabled = false;
      bombAlertEffect.enabled = false;
      bombAlertEffect.gameObject.GetComponent<SpriteRenderer>().enabled = false;
      GameScreen.ShowBombTip(false);

      if (!TimeScaleController.instance.timescaling) {
        Time.timeScale = 1.0f;
      }

      FXManager.instance.CreateFX(FXManager.FXType.SuckerShipHit, xForm.position, Quaternion.identity);
      AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.PlayerDie, xForm.position);
      FXManager.instance.CreateFX(FXManager.FXType.Explosion, xForm.position, xForm.rotation);
      bombSprite.enabled = false;
      lightSprite.enabled = false;
      CreateExplosionForces();

      float waterloss = waterLoss;
      // Water lost falls linearly with height: 25 below y 0, none at y 13 or above. For example,
      // at y 6.5 it is (1 − 0.5) × 25 = 12.5, shown as "-12", with 37 particles.
      if (xForm.position.y < 0) {
        waterloss = waterLoss;
      }
      else if (xForm.position.y >= 13) {
        waterloss = 0;
      }
      else {
        waterloss = ((1.0f - (xForm.position.y / 13f))) * waterLoss;
      }
    
      var fxXform = GameManager.instance.waterBombFX.transform;
      fxXform.position = new Vector3(xForm.position.x, fxXform.position.y, fxXform.position.z);
      var emitter = GameManager.instance.waterBombFX.GetComponent<ParticleSystem>();
      emitter.maxParticles = (int)(waterloss * 3);
      GameManager.instance.waterBombFX.SetActive(true);
      emitter.Play();

      if (waterloss > 0) {
        GameScreen.DisplayWaterChange("-" + ((int)waterloss).ToString());
        WaterVolume.instance.LoseWater(waterloss, waterLoss);
      }

      exploding = false;
    }
  }

  public void Deactivate(bool awardPoints = false) {
    // The deActivated guard keeps activeObjects from being decremented twice for one bomb.
    if (!deActivated) {
      mySpawner.activeObjects--;

      if (awardPoints) {
        GameData.AddPoints(25);

        if (!GameData.GetBombTipShown()) {
          // The first bomb defused marks the tip as shown, so later bombs arm without slowing
          // time.
          GameData.SetBombTipShown();
          if (!TimeScaleController.instance.timescaling) {
            Time.timeScale = 1.0f;
          }
        }
      }
      // One that falls out of play before the tip is dismissed restores normal speed too.
      else if (!GameData.GetBombTipShown() && !TimeScaleController.instance.timescaling) {
        Time.timeScale = 1.0f;
      }

      deActivated = true;
      myCollider.enabled = false;
      bombSprite.enabled = false;
      lightSprite.enabled = false;
      bombAlertEffect.enabled = false;
      bombAlertEffect.gameObject.GetComponent<SpriteRenderer>().enabled = false;
      GameScreen.ShowBombTip(false);
      // Disabling the object hands it back to the pool. The next OnEnable arms it again.
      gameObject.SetActive(false);
    }
  }

  public void OnReleased() {
    held = false;
    rBody.isKinematic = false;
    myCollider.enabled = true;
  }

  public void OnGrabbed() {
    // While the water is empty, grabs are ignored and the bomb keeps falling.
    if (WaterVolume.waterEmpty) {
      return;
    }

    if (EyeController.instance) {
      EyeController.instance.target = xForm;
      EyeController.instance.Update();
    }

    held = true;
    // A held bomb is kinematic with its collider off, so physics and other hits leave it alone
    // until OnReleased.
    rBody.isKinematic = true;
    myCollider.enabled = false;
  }

  void Update() {

    if (reset) {
      Reset();
    }

    GameScreen.SetBombTipPosition(xForm.position);

    if (dead) {
      myCollider.enabled = false;
    }

    // Falling below y −20 removes the bomb without points.
    if (xForm.position.y < -20) {
      Deactivate();
    }

    if (exploding && (Time.time > timeToExplode)) {
      Explode();
    }

    // A bomb that never comes on screen within visibleTimeCheckDelay is removed, and counted as
    // defused unless it has already exploded.
    if ((Time.time > visibleTimeCheck) && (!becameVisible)) {
      Deactivate(!dead);
    }

    if (!becameVisible && bombSprite.isVisible) {
      becameVisible = true;
    }
    else if (becameVisible && !bombSprite.isVisible && !dead) {
      Deactivate(true);
    }
  }
}
