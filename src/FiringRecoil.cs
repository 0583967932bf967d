/*
 * Pushes this Rigidbody2D sideways toward the side of the player's last touch as firing recoil,
 * with a separate strength for the beam weapon. MoveTocenterAtGameStart gives it one rightward
 * push.
 */
using UnityEngine;

public class FiringRecoil : MonoBehaviour {

	public static FiringRecoil instance;
	Rigidbody2D rBody;
	public float startGameforce = 1000f;
	public float force = 100f;
	public float beamForce = 100f;

	// Use this for initialization
	void OnEnable () {
		instance = this;
		rBody = GetComponent<Rigidbody2D>();
	}
	
	public void MoveTocenterAtGameStart()
	{
		rBody.AddForce(-Vector2.left * startGameforce);
	}

	public void AddForce () {

		// -Vector2.left points along +x. A touch more than 2 units right of the turret base pushes
		// right, and one more than 2 units left pushes left. A touch within that 4-unit band adds
		// no force.
		if(GameManager.instance.lastTouchPos.x > (Player.instance.turretBase.position.x + 2f))
		{
			if(GameManager.instance.currentWeapon == GameManager.Weapon.BeamLazer)
				rBody.AddForce(-Vector2.left * beamForce);
			else
				rBody.AddForce(-Vector2.left * force);

		}
		if(GameManager.instance.lastTouchPos.x < (Player.instance.turretBase.position.x - 2f))
		{
			if(GameManager.instance.currentWeapon == GameManager.Weapon.BeamLazer)
				rBody.AddForce(Vector2.left * beamForce);
				else
				rBody.AddForce(Vector2.left * force);

		}


	}
}
