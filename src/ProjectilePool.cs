using UnityEngine;

/// <summary>
/// Pool of projectiles made from a template.
/// </summary>
public class ProjectilePool : MonoBehaviour {

	public GameObject projectilePrefab;

	public int poolSize = 20;

	Projectile[] projectiles;

	void Awake() {
		projectiles = new Projectile[poolSize];
		for (int i = 0; i < poolSize; i++) {
			GameObject p = (GameObject)Instantiate(projectilePrefab, Vector3.zero, Quaternion.identity);
			p.transform.parent = transform;
			p.SetActive(false);
			projectiles[i] = p.GetComponent<Projectile>();
		}
	}

	/// <summary>
	/// A free projectile, now active; null when all are in flight.
	/// </summary>
	public Projectile GetProjectile() {
		foreach (Projectile p in projectiles) {
			if (!p.gameObject.activeSelf) {
				p.gameObject.SetActive(true);
				return p;
			}
		}
		return null;
	}
}
