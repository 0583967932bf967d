/*
 * Exercises the platform services through the game's static facades, then reads back what
 * PlayGamesPlatform.Instance, AndroidInterstitialClient, Supersonic.Agent and GoogleAnalyticsV4
 * recorded. The services covered are Global sign-in, the Play Games dialog, achievements,
 * Leaderboards, interstitials, AdMediation's rewarded videos and Analytics. A list subscribed to
 * Global.SignedInEvent in the constructor records each sign-in change in order. Dispose
 * unsubscribes it and signs the player back in. Most tests first run one frame so the silent
 * sign-in at start has finished before they call a service.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GoogleMobileAds.Android;
using GooglePlayGames;
using UnityEngine;
using Xunit;

/// <summary>Sign-in, the Play Games dialog, achievements, leaderboards, ads and analytics.</summary>
public class ServiceTests : TestGame
{
	/// <summary>
	/// One entry per SignedInEvent call, in order, compared against expected sequences such as
	/// false then true.
	/// </summary>
	readonly List<bool> signIns = new List<bool>();
	static PlayGamesPlatform Games { get { return PlayGamesPlatform.Instance; } }

	public ServiceTests()
	{
		Global.SignedInEvent += signIns.Add;
	}

	public override void Dispose()
	{
		// Leaves the account signed in for the tests after.
		if (!Global.UserSignedIn) { Global.SignIn(); Frames(1); }
		// The event is static and outlives this instance, so a handler left behind would keep
		// filling a dead list.
		Global.SignedInEvent -= signIns.Add;
		base.Dispose();
	}

	[Fact]
	public void ThePlayerIsSignedInSilentlyAtStartAndCanSignOutAndIn()
	{
		Frames(1);
		Assert.True(Global.UserSignedIn);
		Assert.True(Global.UserSignInComplete);

		Global.SignOut();
		Assert.False(Global.UserSignedIn);
		Global.SignIn();
		Frames(1);
		Assert.True(Global.UserSignedIn);
		// SignOut raises false and SignIn raises true, once each.
		Assert.Equal(new[] { false, true }, signIns);

		// After a sign-out the next launch is not signed in silently; sign-in waits for the dialog.
		Global.SignOut();
		signIns.Clear();
		// The relaunch keeps only what NewProcess does not reset, so silent sign-in must be
		// skipped because of the earlier sign-out.
		NewProcess();
		runner.Start(DataPath);
		Frames(1);
		Assert.False(Global.UserSignedIn);
		Assert.True(Global.SignInPending);
		Assert.Equal(new[] { false }, signIns);
		// Allowing the dialog lets the pending sign-in complete on the next frame.
		Global.SignInDialogAllowed = true;
		Frames(1);
		Assert.True(Global.UserSignedIn);
		Assert.False(Global.SignInPending);
	}

	/// <summary>
	/// GameObject.Find skips inactive objects, so the dialog is reached through its Canvas parent
	/// and activated by hand.
	/// </summary>
	PlayGamesDialog OpenDialog()
	{
		var dialog = GameObject.Find("Canvas").transform.Find("PlayGamesDialog").gameObject;
		dialog.SetActive(true);
		return dialog.GetComponent<PlayGamesDialog>();
	}

	[Fact]
	public void TheDialogOpensTheServiceScreensAndClosesWithItsResult()
	{
		Frames(1);
		var dialog = OpenDialog();
		Press("Canvas/PlayGamesDialog/Body/Achievements");
		// Each button closes the dialog and leaves its code in result: 0 for achievements, 1 for
		// leaderboards, 3 for sign out.
		Assert.Equal(0, dialog.result);
		Assert.False(dialog.gameObject.activeSelf);
		Assert.Equal("achievements", Games.lastShownUI);

		// Reporting with true makes dialog-board the default leaderboard, which the Leaderboards
		// button then opens.
		Leaderboards.ReportScore("dialog-board", 10, true);
		OpenDialog();
		Press("Canvas/PlayGamesDialog/Body/Leaderboards");
		Assert.Equal(1, dialog.result);
		Assert.Equal("leaderboard:dialog-board", Games.lastShownUI);

		OpenDialog();
		Press("Canvas/PlayGamesDialog/Body/SignOut");
		Assert.Equal(3, dialog.result);
		Assert.False(Global.UserSignedIn);

		// Signed out, the screen answers NotAuthorized: the game signs out and the dialog closes.
		signIns.Clear();
		OpenDialog();
		Press("Canvas/PlayGamesDialog/Body/Achievements");
		Assert.Equal(0, dialog.result);
		Assert.Equal(new[] { false }, signIns);
	}

	[Fact]
	public void AchievementProgressIsReportedInPercentAndAgainAfterSignIn()
	{
		Frames(1);
		for (int i = 0; i < 10; i++) GameData.AddWave();
		GameData.ApplyAchievements();
		// Progress goes out as a percentage of each goal, so ten waves give 50 for bronze but 2
		// for gold.
		Assert.Equal(50, Games.achievements[AchievementId.wavebronze]);
		Assert.Equal(2, Games.achievements[AchievementId.wavegold]);

		Global.SignOut();
		for (int i = 0; i < 3; i++) GameData.AddPrizeCollected();
		// Progress made while signed out is held back, then resent after sign-in.
		Assert.False(Games.achievements.ContainsKey(AchievementId.unlockbronze));

		Global.SignIn();
		Frames(1);
		Assert.Equal(100, Games.achievements[AchievementId.unlockbronze]);
		Assert.Equal(60, Games.achievements[AchievementId.unlocksilver]);
		Assert.Equal(30, Games.achievements[AchievementId.unlockgold]);
	}

	[Fact]
	public void LeaderboardsTakeScoresAndTimesAndGiveTheBestFirst()
	{
		Frames(1);
		// A fresh board name keeps scores added by earlier tests out of the ranking.
		string board = "board-" + Guid.NewGuid();
		var reported = new List<bool>();
		Leaderboards.ReportScore(board, 300, false, reported.Add);
		Leaderboards.ReportScore(board, 500, true, reported.Add);
		Leaderboards.ReportTime(board + "-time", 12.3456f, false, reported.Add);
		Assert.Equal(new[] { true, true, true }, reported);
		Assert.Equal(board, Games.defaultLeaderboard);
		// Times are sent as truncated milliseconds: 12.3456 s gives 12345, not 12346.
		Assert.Equal(12345, Games.scores.Single(s => s.leaderboardID == board + "-time").value);

		Games.scores.Add(new PlayGamesScore { leaderboardID = board, userID = "rival", value = 700, date = DateTime.UtcNow });
		Games.scores.Add(new PlayGamesScore { leaderboardID = board, userID = "stranger", value = 400, date = DateTime.UtcNow });
		// This 900 is ten days old, so it falls outside Week but leads AllTime.
		Games.scores.Add(new PlayGamesScore { leaderboardID = board, userID = "old", value = 900, date = DateTime.UtcNow.AddDays(-10) });
		if (!Games.players.Any(p => p.id == "rival")) Games.players.Add(new PlayGamesUserProfile { id = "rival", userName = "Rival" });

		LeaderboardScore[] top = null;
		Leaderboards.GetScores(board, false, GKLeaderboardTimeScope.Week, 0, 3, s => top = s);
		Assert.Equal(new long[] { 700, 500, 400 }, top.Select(s => s.value));
		// A profiled player shows its userName and the local player shows as Player One; without a
		// profile, the userID is shown.
		Assert.Equal(new[] { "Rival", "Player One", "stranger" }, top.Select(s => s.player.displayName));
		Assert.Equal(new long[] { 1, 2, 3 }, top.Select(s => s.rank));
		Leaderboards.GetScores(board, false, GKLeaderboardTimeScope.AllTime, 0, 1, s => top = s);
		Assert.Equal("old", top.Single().player.id);

		Leaderboards.Show(board);
		Frames(1);
		Assert.Equal("leaderboard:" + board, Games.lastShownUI);

		Global.SignOut();
		Leaderboards.GetScores(board, false, GKLeaderboardTimeScope.Today, 0, 3, s => top = s);
		// Signed out, the callback still runs but gets null, which overwrites the earlier array.
		Assert.Null(top);
	}

	void RestartFromPause()
	{
		Input.PressKey(KeyCode.Escape);
		Frames(1);
		Press("Canvas/HUD/PausedScreen/RestartButton");
		Seconds(0.5f);
	}

	[Fact]
	public void AnInterstitialIsLoadedAtTheFirstStartShownAtRestartAndLoadedAgainThreeStartsLater()
	{
		// The client counters are static across tests, so each check is relative to the values at
		// the start.
		int loads = AndroidInterstitialClient.loads, shows = AndroidInterstitialClient.shows;
		Play();
		Assert.Equal(loads + 1, AndroidInterstitialClient.loads);
		RestartFromPause();
		Assert.Equal(shows + 1, AndroidInterstitialClient.shows);

		for (int start = 1; start <= 3; start++)
		{
			Play();
			// Only the third start after the first loads a second ad, which that start's restart
			// then shows.
			Assert.Equal(loads + (start == 3 ? 2 : 1), AndroidInterstitialClient.loads);
			RestartFromPause();
			Assert.Equal(shows + (start == 3 ? 2 : 1), AndroidInterstitialClient.shows);
		}
	}

	[Fact]
	public void APlayerWhoBoughtACharacterNeverGetsAnInterstitial()
	{
		// Owning a bought character turns interstitials off entirely.
		GameData.ApplyNonConsumable("viking");
		int loads = AndroidInterstitialClient.loads, shows = AndroidInterstitialClient.shows;
		Play();
		RestartFromPause();
		Play();
		Assert.Equal(loads, AndroidInterstitialClient.loads);
		Assert.Equal(shows, AndroidInterstitialClient.shows);
	}

	[Fact]
	public void TheWaterVideoPausesAndItsRewardBringsTheWaterBack()
	{
		var w = WaveManager.instance;
		// With the spawners under external control, only the test changes the water.
		w.spungeSpawner_A.externalControlled = w.spungeSpawner_B.externalControlled = w.bombSpawner.externalControlled = true;
		PlayToWave();
		var waterAd = GameObject.Find("Canvas/HUD/GameScreen").transform.Find("WaterAd").gameObject;

		// Not after the second wave or earlier, nor with more than 75% left.
		WaterVolume.instance.LoseWater(60, 0);
		// At wave stage 2 the prompt stays hidden for 100 frames even with water lost.
		w.waveStage = 2;
		w.StartNewWave();
		Frames(100);
		Assert.False(waterAd.activeSelf);

		w.waveStage = 3;
		w.StartNewWave();
		Frames(2);
		Assert.True(waterAd.activeSelf);
		Press("Canvas/HUD/GameScreen/WaterAd/Button");
		Assert.True(GameManager.paused);
		Assert.False(waterAd.activeSelf);
		Frames(2);
		Assert.Equal(1, Supersonic.Agent.shows);

		Press("Canvas/HUD/PausedScreen/ResumeButton");
		Seconds(1);
		// The reward brings water back to 90, compared to two decimal places.
		Assert.Equal(90, WaterVolume.remainingWater, 2);
		Assert.Contains("event,Ad,rewardVideo,supersonicReward,0", Analytics().hits);
	}

	[Fact]
	public void UnityAdsTakeOverWhenSupersonicFailsTwiceAndNoNetworkGivesAnError()
	{
		Supersonic.Agent.online = false;
		var results = new List<string>();
		int closes = 0;
		// With Supersonic offline, the first request answers Error with amount 0 and still calls
		// the close callback once.
		AdMediation.ShowRewardedVideo((name, amount) => results.Add(name + ":" + amount), () => closes++, "waterVideoZone");
		Assert.Equal(new[] { "Error:0" }, results);
		Assert.Equal(1, closes);
		Assert.False(AdMediation.IsRewardedVideoAvailable("waterVideoZone"));

		// Six frames let mediation fall back to Unity Ads, after which the zone reports a video
		// available.
		Frames(6);
		Assert.True(AdMediation.IsRewardedVideoAvailable("waterVideoZone"));
		AdMediation.ShowRewardedVideo((name, amount) => results.Add(name + ":" + amount), () => closes++, "waterVideoZone");
		Frames(2);
		Assert.Equal("Water:50", results.Last());
		Assert.Equal(2, closes);
		Assert.Equal(0, Supersonic.Agent.shows);
		// The Supersonic init failure is logged exactly once, despite the retry.
		Assert.Single(Analytics().hits, h => h.StartsWith("event,Ad,rewardedVideoInitFail,508"));
		Assert.Contains("event,Ad,rewardedVideo,Finished,0", Analytics().hits);
	}

	[Fact]
	public void AnalyticsEventsAreQueuedAndSentWhenTheAppPausesOrQuits()
	{
		global::Analytics.SkinSelected(3);
		global::Analytics.SocialEvent("facebook", "share");
		global::Analytics.PresentCollected(25);
		global::Analytics.LogException(new InvalidOperationException("boom"), false);
		// Hits queue in memory until flushed; skin index 3 is logged by name.
		Assert.Equal(new[] {
			"event,Skin,Selected,frankenstein,0", "social,facebook,share,", "event,Present,Collected,Coins_25,0",
			"exception,System.InvalidOperationException: boom,False" }, Analytics().hits);

		// Pausing writes the four queued hits to analytics.log and empties the queue, and quitting
		// writes what came after.
		Application.SetPaused(true);
		Assert.Empty(Analytics().hits);
		string log = Path.Combine(DataPath, "analytics.log");
		Assert.Equal(4, File.ReadAllLines(log).Length);

		global::Analytics.IAPEvent("Purchased", "beaver");
		Application.Quit();
		Assert.Equal("event,IAP,Purchased,beaver,0", File.ReadAllLines(log).Last());
	}
}
