/*
 * Rotates this object to point at the last touch for 1.5 seconds after it, and otherwise at the
 * player's idle target point. When flipYFacing is set, it also mirrors its Y scale with the
 * player's facing.
 */
using UnityEngine;


public class EyeController : MonoBehaviour {

	public static EyeController instance;
	public bool flipYFacing;
	Transform xForm;
	public Transform target;
	public float lookrate = 1.0f;

	// Use this for initialization
	void OnEnable () {
		instance = this;
		xForm = transform;
	}
	
	// Update is called once per frame
	public void Update () {

		if(flipYFacing)
		{
			if(Player.facingLeft)
				xForm.localScale = new Vector3(1f,1f,1f);
			else
				xForm.localScale = new Vector3(1f,-1f,1f);

		}

		Vector3 targetPos;
		if ( Time.time < GameManager.instance.lastTouchTime + 1.5f ) {
			targetPos = GameManager.instance.lastTouchPos; 
		} else {
			targetPos = Player.instance.noTargetPos.position;
		}

		Vector3 dir = (targetPos - xForm.position).normalized;
		// Atan2 gives the heading in radians, so a target straight above yields 90 degrees about
		// Z. Flipped eyes ease toward it by deltaTime*lookrate each frame; others snap to it.
		float atan2 = Mathf.Atan2(dir.y,dir.x);
		float angle = atan2 * Mathf.Rad2Deg;

		Quaternion qTo;
		qTo = new Quaternion();
		qTo.eulerAngles = new Vector3(0,0,angle);

		if(flipYFacing)
			xForm.rotation = Quaternion.Slerp(xForm.rotation,qTo,Time.deltaTime * lookrate);
		else
			xForm.rotation = qTo;

	}
}
