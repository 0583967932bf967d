/*
 * Runs a timed wave cycle measured in unscaled time. Update advances the countdown while a wave is
 * active. When the countdown expires, StartNewWave's coroutine hides the timer, waits for the
 * field to clear, shows messages, increments waveStage, then restarts the countdown and music.
 * Game over stops the timer and blocks the restart.
 */
using UnityEngine; 
using UnityEngine.UI; 
using System; 
using System.Collections; 
 
public class WaveManager : MonoBehaviour 
{ 
 	public static WaveManager instance; 
 
 	public GameObject waveRewardRoot, waveLabelRoot, waveTimerObject; 
 
 	public Image timerImage; 
 	public Text waveText, rewardText, timeText, currentWaveText; 
 
 	public ObjectSpawner spungeSpawner_A, spungeSpawner_B, spungeShipSpawner_A, spungeShipSpawner_B, bombSpawner; 
 	public GameObject spungeShipEasy, spungeShipHard; 
 
 	public float waveDuration = 120.0f; 
 	public int startingWave = 1; 
 
 	[NonSerialized] 
 	public float currentTime; 
 	[NonSerialized] 
 	public float waveTimeNormalized = 1.0f; 
 	[NonSerialized] 
 	public bool waveActive; 
 	[NonSerialized] 
 	public int waveStage; 
 
 	float waveTimeStarted; 
 	float waveTimeEnd; 
 	 
 	void Awake() 
 	{ 
 		instance = this; 
 
 		// One below startingWave because the sequence increments before displaying, so the first
 		// wave shown is startingWave.
 		waveStage = startingWave - 1; 
 	} 
 	 
 	void Update() 
 	{ 
 		if(GameManager.gameOver && waveTimerObject.activeSelf) 
 		{ 
 			Stop(); 
 		} 
 		 
 		if(waveActive) UpdateTime(); 
 	} 
 	 
 	void UpdateTime() 
 	{ 
 		if(GameManager.paused) 
 		{ 
 			// Pushing the end forward each paused frame freezes the remaining time; e.g. 30 of 120
 			// seconds used puts the end 90 seconds from now.
 			waveTimeEnd = Time.unscaledTime + (waveDuration - currentTime);  
 
 			return; 
 		} 
 		 
 		currentTime = waveDuration - (waveTimeEnd - Time.unscaledTime); 
 		 
 		// Runs from 1 at wave start to 0 at expiry.
 		waveTimeNormalized = 1 - (currentTime / waveDuration); 
 	 
 		if(currentTime >= waveDuration) 
 		{ 
 			AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.AlarmHarbor); 
 			 
 			// Triggers once, since the coroutine calls Stop before its first yield, clearing
 			// waveActive.
 			StartNewWave(); 
 		} 
 		 
 		timerImage.fillAmount = waveTimeNormalized; 
 		// Truncated, so 0.9 seconds left shows 0.
 		timeText.text = ((int)(waveDuration - currentTime)).ToString(); 
 	} 
 	 
 	public void StartNewWave() 
 	{			 
 		StartCoroutine(WaveStartSequence()); 
 	} 
 
	public void Stop() 
	{ 
		waveTimerObject.SetActive(false); 
		waveLabelRoot.SetActive(false); 
		 
		waveActive = false; 
	} 
	 
	public bool IsActiveObjects() 
	{ 
		// True while any spawner has live objects or either ship is active.
		if(spungeSpawner_A.activeObjects <= 0 && 
		spungeSpawner_B.activeObjects <= 0 &&  
		bombSpawner.activeObjects <= 0 &&  
		SuckerShipSpawner.instance.activeShips <= 0 &&  
		spungeShipSpawner_A.activeObjects <= 0 && 
		spungeShipSpawner_B.activeObjects <= 0 && 
		!spungeShipEasy.activeInHierarchy && 
		!spungeShipHard.activeInHierarchy) 
		{ 
			return false;  
		} 
		 
		return true; 
	} 
	 
	IEnumerator WaveStartSequence() 
	{		 
		Stop(); 
		 
		while(IsActiveObjects()) 
		{ 
			yield return 0; 
		} 
		 
		// Offers the water ad after wave 2, skipping every fifth wave, when remaining water is 75
		// or less.
		if(waveStage > 2 && waveStage % 5 != 0 && WaterVolume.remainingWater <= 75) 
		{ 
	        GameScreen.ShowWaterAdButton(); 
		} 
		 
		yield return new WaitForSeconds(1.5f); 
		 
		if(waveStage > 0) 
		{ 
			GameData.AddWave(); 
			 
			AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.WaveComplete); 
			 
			waveText.text = "Wave\nComplete!"; 
			waveLabelRoot.SetActive(true); 
			 
			yield return new WaitForSeconds(1.5f); 
		} 
		else
		{ 
			waveText.text = "Save\nThe Water!"; 
			waveLabelRoot.SetActive(true); 
			 
			yield return new WaitForSeconds(1.5f); 
		} 
		 
		// Every fifth wave from 5 shows a six-second reward instead of 1.5 seconds.
		if(waveStage > 1 && waveStage % 5 == 0) 
		{ 
			rewardText.text = "you defeated\nspunge force " + waveStage.ToString() + "!"; 
			waveRewardRoot.SetActive(true); 
			 
			yield return new WaitForSeconds(6.0f); 
		} 
		else
		{ 
			yield return new WaitForSeconds(1.5f); 
		} 
		 
		waveStage += 1; 
		waveText.text = ("Wave-" + waveStage.ToString()); 
		currentWaveText.text = waveText.text; 
		 
		if(!GameManager.gameOver) 
		{ 
			waveLabelRoot.SetActive(true); 
		} 
		 
		yield return new WaitForSeconds(1.5f); 
		 
		// Rechecked because the game may have ended during the waits.
		if(!GameManager.gameOver) 
		{ 
			GameData.SetWaveReached(waveStage);  
			 
			waveTimeStarted = Time.unscaledTime;  
			waveTimeEnd = waveTimeStarted + waveDuration;  
             
            waveTimerObject.SetActive(true); 
		 
			GameManager.instance.music.Play(); 
		 	GameManager.instance.music.time = 0.0f; 
		 
			waveActive = true; 
		} 
	} 
} 
