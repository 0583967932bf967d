using UnityEngine;

public class DragPenetrationTrigger : MonoBehaviour {

	/// <summary>
	/// A held spunge or bomb dragged into the trigger is let go, and the manager's current reference
	/// is cleared first.
	/// </summary>
	void OnTriggerEnter2D(Collider2D other) {

		if(other.tag == "Spunge") 
		{
			Spunge spunge = other.gameObject.GetComponent<Spunge>();

			if(spunge.held)
			{			
				GameManager.instance.currentSpunge = null;				
				spunge.OnReleased();
			}
		}

		if(other.tag == "Bomb") 
		{
			Bomb bomb = other.gameObject.GetComponent<Bomb>();

			if(bomb.held)
			{			
				GameManager.instance.currentBomb = null;				
				bomb.OnReleased();
			}
		}

	}
}
