/*
 * Sends a named message to the target object, which defaults to this GameObject when left unset.
 */
using UnityEngine;

public class AE_SendMessage : MonoBehaviour {

	public GameObject target;

	void Awake () {
		if (target == null) {
			target = gameObject;
		}
	}

	public void Message(string message){
		target.SendMessage(message);
	}

}
