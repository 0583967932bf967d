using UnityEngine;

/// <summary>
/// Flies from the firing point along its rotation, toward its ship target while that lives. What
/// it hits takes what the beam gives (sucker ship, spunge ship, spunge, crate); then it goes back
/// to the pool, as it does off screen.
/// </summary>
public class Projectile : MonoBehaviour {

	public AudioManager.SoundType soundEffect = AudioManager.SoundType.Hit;

	public float speed = 30.0f;

	public LayerMask targetMask;

	[System.NonSerialized]
	public Transform xForm;

	[System.NonSerialized]
	public SuckerShip shipTarget;

	SpriteRenderer sprite;

	void Awake() {
		xForm = transform;
		sprite = GetComponentInChildren<SpriteRenderer>();
	}

	void Update() {
		Vector3 dir = xForm.right;
		if (shipTarget && !shipTarget.dead) {
			dir = (shipTarget.xForm.position - xForm.position).normalized;
		}
		xForm.position += dir * speed * Time.deltaTime;

		RaycastHit2D hitInfo = Physics2D.Raycast(xForm.position, Vector2.zero, 50, targetMask);
		if (hitInfo) {
			Hit(hitInfo);
			gameObject.SetActive(false);
		}
		else if (!sprite.isVisible) {
			gameObject.SetActive(false);
		}
	}

	void Hit(RaycastHit2D hitInfo) {
		SuckerShip ship = hitInfo.transform.GetComponent<SuckerShip>();
		if (ship) {
			ship.Damage();
		}

		SpungeShip spungeShip = hitInfo.transform.root.GetComponent<SpungeShip>();
		if (spungeShip) {
			spungeShip.Damage(xForm.position);
		}

		Spunge spunge = hitInfo.transform.GetComponent<Spunge>();
		if (spunge) {
			spunge.Damage();
		}

		CratePickup crate = hitInfo.transform.root.GetComponentInChildren<CratePickup>();
		if (crate) {
			crate.BreakOpen();
		}
	}
}
