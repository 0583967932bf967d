/*
 * Plays the selected sound through the shared AudioManager instance on each call.
 */
using UnityEngine;

public class AE_PlaySound : MonoBehaviour {

	public AudioManager.SoundType sound;


	public void PlaySound(){
		AudioManager.instance.PlaySoundEffect(sound);
	}
}
