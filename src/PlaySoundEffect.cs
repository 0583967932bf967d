/*
 * Plays the sound type set on this component through the audio manager whenever PlaySound is
 * called.
 */
using UnityEngine;

public class PlaySoundEffect : MonoBehaviour
{
	public AudioManager.SoundType sound;

	public void PlaySound()
	{
		AudioManager.instance.PlaySoundEffect (sound);
	}
}
