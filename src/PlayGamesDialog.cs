/*
 * Shows a popup whose Body buttons open the Google Play Games achievements or leaderboard screens
 * or sign the player out, then dismiss it with a result code per button. If a Play Games screen
 * reports NotAuthorized, the player is signed out before dismissal.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.Advertisements;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.Multiplayer;

public class PlayGamesDialog : PopupDialog {
	/// <summary>
	/// Set by each Awake, so it refers to the latest dialog to wake.
	/// </summary>
	public static PlayGamesDialog instance;

	public PlayGamesDialog() {
	}

	protected void Awake() {
		base.Awake();

		Transform body = this.transform.FindChild("Body");
		body.FindChild("Achievements").GetComponent<Button>().onClick.AddListener(OnAchievementsClicked);
		body.FindChild("Leaderboards").GetComponent<Button>().onClick.AddListener(OnLeaderboardsClicked);
		body.FindChild("SavedGames").GetComponent<Button>().onClick.AddListener(OnSavedGamesClicked);
		body.FindChild("SignOut").GetComponent<Button>().onClick.AddListener(OnSignOutClicked);

		instance = this;
	}

	void OnDestroy() {
		// A newer dialog may have replaced the reference, so an older one being destroyed must not
		// clear it.
		if (instance == this) {
			instance = null;
		}
	}

	void OnAchievementsClicked() {
		PlayGamesPlatform.Instance.ShowAchievementsUI((UIStatus status) => {
			if (status == UIStatus.NotAuthorized) {
				Global.SignOut();
			}

			DismissWithResult(0);
		});
	}

	void OnLeaderboardsClicked() {
		PlayGamesPlatform.Instance.ShowLeaderboardUI(null, (UIStatus status) => {
			if (status == UIStatus.NotAuthorized) {
				Global.SignOut();
			}

			DismissWithResult(1);
		});
	}

	void OnSavedGamesClicked() {
	}

	void OnSignOutClicked() {
		Global.SignOut();
		DismissWithResult(3);
	}
}
