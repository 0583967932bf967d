/*
 * Drives the in-game heads-up display: each frame Update copies water, score and token values from
 * static game state into the labels, and hands off to the game-over or pause screen when those
 * flags are set. Awake looks up child objects by path, stores the single live instance, and wires
 * the pause and water-ad buttons. Other code reaches the display through the static methods, which
 * all go through that stored instance. The bomb and pickup tips follow world positions, converted
 * into canvas coordinates. A rewarded video ad can give back water.
 */
using UnityEngine.UI;
using UnityEngine;

public class GameScreen : MonoBehaviour {
	// Static instance
	static GameScreen instance;

	// Labels for displaying game information
	public Text       scoreLabel;
	public Text       multiplierLabel;

	Text              tokensLabel;

	public Text       waterLabel;
	public Text       pointsLabel;

	public Animator   spungeScoreAnimator;

	public Image      waterLevelImage;

	GameObject        waterAdRoot;
	Button            waterAdButton;

	public Text       levelLabel;
	public Text       xpLabel;
	public Image      xpProgressbar;

	// Pickup Aidekick
	GameObject        pickupTip;
	RectTransform     pickupTipRootXform;

	// Bomb tip
	GameObject        bombTip;
	RectTransform     bombTipRootXform;

	RectTransform     canvasRect;

	/// <summary>
	/// Score shown last; Update only rewrites the score label and rank info when the score changes.
	/// </summary>
	int               lastScore;

	/// <summary>
	/// The children PickupTip, BombTip, Token/Text, PauseButton and WaterAd must exist under this
	/// transform, and the parent must carry a RectTransform.
	/// </summary>
	void Awake() {
		instance = this;

		Transform tr = transform.Find("PickupTip");
		pickupTip = tr.gameObject;
		pickupTipRootXform = tr.Find("Root").GetComponent<RectTransform>();
		pickupTip.SetActive(false);

		tr = transform.Find("BombTip");
		bombTip = tr.gameObject;
		bombTipRootXform = tr.Find("Root").GetComponent<RectTransform>();
		bombTip.SetActive(false);

		// The parent canvas size is what GetObjectScreenPosition scales viewport coordinates by.
		canvasRect = transform.parent.GetComponent<RectTransform>();

		tokensLabel = transform.Find("Token/Text").GetComponent<Text>();

		Button pauseButton = transform.Find("PauseButton").GetComponent<Button>();
		pauseButton.onClick.AddListener(()=> {
			GameManager.instance.PauseGame();
		});

		// Water Ad Button
		tr = transform.Find("WaterAd");
		waterAdRoot = tr.gameObject;
		waterAdButton = tr.GetChild(0).GetComponent<Button>();
		waterAdButton.onClick.AddListener(OnWaterAdButtonClicked);

		UpdateLevelInfo();
	}

	/// <summary>
	/// Only clear the static reference if it still points here, so a newer screen's reference is
	/// kept.
	/// </summary>
	void OnDestroy() {
		// Be nice and clean up!
		if(instance == this) {
			instance = null;
		}
	}

	/// <summary>
	/// Example: with levelXP [100, 250], level 1 and 175 XP: lower is 100, current 75, level 150,
	/// so it shows "75 / 150" and a half-full bar.
	/// </summary>
	public void UpdateLevelInfo(bool levelUp = false) {
		levelLabel.text = "rank - " + (GameData.playerLevel + 1);

		// If we're at the max level then just show "MAX!"
		if(GameData.playerLevel >= LevelTable.levelXP.Length) {
			xpLabel.text = "MAX XP!";
			xpProgressbar.fillAmount = 1.0f;
		}
		else {
			int lower = GameData.playerLevel > 0 ? LevelTable.levelXP[GameData.playerLevel - 1] : 0;
			int current = GameData.playerXP - lower;
			int level = LevelTable.levelXP[GameData.playerLevel] - lower;
			xpLabel.text = current + " / " + level;
			xpProgressbar.fillAmount = (float)current / level;
		}
	}
	
	public static void DisplayWaterChange(string amount) {
		// The points popup is triggered only while its animator's object is active in the
		// hierarchy.
		if(instance.spungeScoreAnimator.gameObject.activeInHierarchy) {
			instance.pointsLabel.text = amount;
			instance.spungeScoreAnimator.SetTrigger("Show");
		}
	}

	public static void ShowWaterAdButton() {
		// The button is only revealed when an ad can actually be served.
		if(!AdMediation.IsRewardedVideoAvailable("waterVideoZone")) {
			Debug.Log("Unable to server Ad for waterVideoZone!");
			return;
		}

		instance.waterAdButton.interactable = true;
		instance.waterAdRoot.SetActive(true);
	}

	/// <summary>
	/// Hiding the button first stops a second tap; availability is checked again because it may
	/// have changed since the button was shown.
	/// </summary>
	void OnWaterAdButtonClicked() {
		instance.waterAdRoot.SetActive(false);
		waterAdButton.interactable = false;
		if(AdMediation.IsRewardedVideoAvailable("waterVideoZone")) {
			if(!GameManager.paused) {
				GameManager.instance.PauseGame();
			}

			AdMediation.ShowRewardedVideo(OnAdShowResult, null, "waterVideoZone");
		}
	}

	void OnAdShowResult(string rewardName, int rewardAmount) {
		// Only a positive reward grants water; the same amount is passed as both ReturnWater
		// arguments.
		if(rewardAmount > 0) {
			DisplayWaterChange("+" + rewardAmount);
			WaterVolume.instance.ReturnWater(rewardAmount, rewardAmount);

			AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.WaterPickup, Vector3.zero);
			FXManager.instance.CreateFX(FXManager.FXType.WaterPickup, Vector3.zero, Quaternion.identity);
			Armory.instance.ActivatePowerupTimer(Armory.PowerupType.WaterDrop, 1.5f);
		}
	}

	public static void ShowBombTip(bool show) {
		// Show or hide bomb tip
		instance.bombTip.SetActive(show);
	}

	internal void SetBombTipPositionInternal(Vector3 worldPos) {
		// Tips that are hidden are not repositioned.
		if(!bombTip.activeSelf) {
			return;
		}

		// Idea here is to have the tip track after the bomb position
		bombTipRootXform.anchoredPosition = GetObjectScreenPosition(worldPos);
	}

	public static void SetBombTipPosition(Vector3 worldPos) {
		instance.SetBombTipPositionInternal(worldPos);
	}

	public static void ShowPickupTip(bool show) {
		if(instance) {
			// Show or hide pickup aidekick
			instance.pickupTip.SetActive(show);
		}
	}

	internal void SetPickupTipPositionInternal(Vector3 worldPos) {
		if(!pickupTip.activeSelf) {
			return;
		}

		// Idea here is to have the tip track after the pickup position
		pickupTipRootXform.anchoredPosition = GetObjectScreenPosition(worldPos);
	}

	public static void SetPickupTipPosition(Vector3 worldPos) {
		instance.SetPickupTipPositionInternal(worldPos);
	}

	/// <summary>
	/// The result is measured from the canvas centre: on an 800×600 canvas, viewport (0.75, 0.25)
	/// gives 600−400 = 200 and 150−300 = −150.
	/// </summary>
	Vector2 GetObjectScreenPosition(Vector3 worldPos) {
		Vector2 viewportPos = Camera.main.WorldToViewportPoint(worldPos);
		return new Vector2(viewportPos.x * canvasRect.sizeDelta.x - (canvasRect.sizeDelta.x * 0.5f), viewportPos.y * canvasRect.sizeDelta.y - (canvasRect.sizeDelta.y * 0.5f));
	}

	void Update() {
		waterLabel.text = WaterVolume.remainingWater.ToString("f0") + "%";
		waterLevelImage.fillAmount = WaterVolume.remainingWater / 100.0f;

		// ------------------------ Update scoreboard -------------------------
		int currentScore = GameData.GetScore();
		if(lastScore != currentScore) {
			scoreLabel.text = currentScore.ToString();
			lastScore = currentScore;
			UpdateLevelInfo();
		}

		tokensLabel.text = GameData.playerTokens.ToString();

		// Game over is checked first, so it wins over pause when both flags are set.
		if(GameManager.gameOver) {
			// Game is over...
			HUDManager.instance.GoToScreen(HUDManager.Screen.GameOver);
		} else if(GameManager.paused) {
			// Show Pause screen
			HUDManager.instance.GoToScreen(HUDManager.Screen.Paused);
		}
	}
}
