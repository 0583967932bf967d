using UnityEngine;

/// <summary>
/// Plays the clip the scene sets for each sound type; clips is indexed by SoundType.
/// </summary>
public class AudioManager : MonoBehaviour {

	public static AudioManager instance;

	public enum SoundType
	{
		AlarmHarbor,
		CrateBreak,
		Explode,
		Hit,
		Lightning,
		PlayerDie,
		Powerup,
		SplashLarge,
		SpungeThrow,
		SuckBossExplode,
		TokenPickup,
		UiMenuNavClose,
		UiMenuNavOpen,
		WaterPickup,
		WaveComplete,
	}

	public AudioClip[] clips;

	AudioSource source;

	void Awake() {
		instance = this;
		source = GetComponent<AudioSource>();
	}

	public void PlaySoundEffect(SoundType type) {
		source.PlayOneShot(clips[(int)type]);
	}

	// The game is 2D, so the position changes nothing.
	public void PlaySoundEffect(SoundType type, Vector3 position) {
		PlaySoundEffect(type);
	}
}
