/*
 * Turns this transform about Z so that its +X axis points at the target. Update is public because
 * GameManager calls it directly before firing.
 */
using UnityEngine;

public class LookAt2D : MonoBehaviour {
	
	public Transform target;
	Transform xForm;
	
	void Awake ()
	{
		xForm = transform;
	}
	
	public void Update ()
	{
		Vector3 dir = (target.position - xForm.position).normalized;
		float angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
		Quaternion rot = new Quaternion();
		rot.eulerAngles = new Vector3(0, 
			rot.eulerAngles.y, 
			angle);
		xForm.rotation = rot;
	}
}
