/*
 * Base class for every test. Its constructor wipes the data folder, clears billing, resets statics
 * as a new process would and starts a GameRunner that writes to output, and Dispose fails the test
 * if the engine logged errors. The helpers advance frames through the runner at 60 per second,
 * find UI by hierarchy path and press buttons. Tests run one at a time because all game state
 * lives in statics.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Boots the game as a launch does, with a clean save folder, and drives its frames.</summary>
public abstract class TestGame : IDisposable
{
	// GameData caches the save folder for the process, so every test uses this one.
	public static readonly string DataPath = Path.Combine(Path.GetTempPath(), "spunge-tests-" + Environment.ProcessId);
	protected readonly StringWriter output = new StringWriter();
	protected readonly GameRunner runner;

	protected TestGame()
	{
		// Deleting the folder first means no save, log or receipt carries over between tests.
		if (Directory.Exists(DataPath)) Directory.Delete(DataPath, true);
		AndroidStubs.PlayStore.billing.Clear();
		NewProcess();
		runner = new GameRunner(output);
		runner.Start(DataPath);
	}

	/// <summary>The statics a new process starts with, where nothing else resets them.</summary>
	protected static void NewProcess()
	{
		GameData.ResetData();
		GameData.ResetScore();
		GameData.scoreMultiplier = 1;
		// Set reaches private static fields by name, so a renamed field makes GetField return null
		// and SetValue throw.
		Set(typeof(GameData), "charactersIAP", 0);
		Set(typeof(GameManager), "gamesUntilAd", 0);
		Set(typeof(GameManager), "gameLoaded", false);
		Set(typeof(Global), "deferredTransactions", null);
		Set(typeof(Global), "_signInDialogAllowed", false);
		Set(typeof(AdMediation), "supersonicVideoIniting", false);
		Set(typeof(AdMediation), "supersonicVideoInitSucceeded", false);
		Set(typeof(AdMediation), "supersonicRetryInit", true);
		Set(typeof(AdMediation), "supersonicInitFailReported", false);
		Set(typeof(InterstitialAd), "interstitial", null);
		Set(typeof(InterstitialAd), "adShowing", false);
		Set(typeof(InterstitialAd), "canShowAd", true);
		((System.Collections.IDictionary)typeof(Achievements).GetField("progress", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Clear();
		GooglePlayGames.PlayGamesPlatform.Instance.achievements.Clear();
	}

	static void Set(Type type, string field, object value) { type.GetField(field, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, value); }

	public virtual void Dispose() { Assert.Empty(Engine.errors); }

	protected void Frames(int n) { runner.Frames(n); }

	/// <summary>
	/// At 60 frames per second, 0.5 s runs 30 frames.
	/// </summary>
	protected void Seconds(float s) { Frames((int)(s * 60)); }

	protected static T Find<T>(string path) { return GameObject.Find(path).GetComponent<T>(); }

	protected void Press(string path) { Find<Button>(path).onClick.Invoke(); Frames(1); }

	protected void Play() { Press("Canvas/HUD/StartScreen/PlayButton"); }

	protected static string Text(string path) { return Find<Text>("Canvas/HUD/" + path).text; }

	protected static Vector2 ScreenOf(Vector3 world) { return Camera.main.WorldToScreenPoint(world); }

	protected void Until(Func<bool> done, float seconds = 20)
	{
		// Stops once done is true or after seconds*60 frames (1200 by default), then asserts, so a
		// timeout fails the test.
		for (int i = 0; i < seconds * 60 && !done(); i++) Frames(1);
		Assert.True(done());
	}

	/// <summary>Plays until the first wave runs.</summary>
	protected void PlayToWave()
	{
		Play();
		Until(() => WaveManager.instance.waveActive, 10);
		Frames(1);
	}

	protected static T[] Live<T>() where T : Component
	{
		// Only objects active in the hierarchy count.
		return Engine.AllObjects().Where(g => g.activeInHierarchy).Select(g => g.GetComponent<T>()).Where(c => c != null).ToArray();
	}

	protected void Click(Vector2 screen)
	{
		// Press and release on separate frames, so the input sees the button go down and then up.
		Input.SetMouse(screen, true); Frames(1);
		Input.SetMouse(screen, false); Frames(1);
	}

	protected static GoogleAnalyticsV4 Analytics() { return GoogleAnalyticsV4.getInstance(); }
}
