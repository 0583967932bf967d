// Stand-in for the Supersonic SDK (rewarded video): Agent, SupersonicConfig, SupersonicEvents (a
// MonoBehaviour with static events), SupersonicError and SupersonicPlacement. Init succeeds; a shown
// video pays the reward set for its placement (as the network's dashboard sets it), then closes.
using System;
using System.Collections.Generic;
using UnityEngine;

public class SupersonicError
{
	int code; string description;
	public SupersonicError(int code, string description) { this.code = code; this.description = description; }
	public int getCode() { return code; }
}

public class SupersonicPlacement
{
	string name, rewardName; int rewardAmount;
	public SupersonicPlacement(string name, string rewardName, int rewardAmount) { this.name = name; this.rewardName = rewardName; this.rewardAmount = rewardAmount; }
	public string getRewardName() { return rewardName; }
	public int getRewardAmount() { return rewardAmount; }
}

public class SupersonicConfig
{
	public static readonly SupersonicConfig Instance = new SupersonicConfig();
	public bool clientSideCallbacks;
	public void setClientSideCallbacks(bool value) { clientSideCallbacks = value; }
}

public class SupersonicEvents : MonoBehaviour
{
	public static event Action onRewardedVideoInitSuccessEvent;
	public static event Action<SupersonicError> onRewardedVideoInitFailEvent;
	public static event Action<SupersonicPlacement> onRewardedVideoAdRewardedEvent;
	public static event Action onRewardedVideoAdClosedEvent;

	internal static void InitSuccess() { if (onRewardedVideoInitSuccessEvent != null) onRewardedVideoInitSuccessEvent(); }
	internal static void InitFail(SupersonicError e) { if (onRewardedVideoInitFailEvent != null) onRewardedVideoInitFailEvent(e); }
	internal static void Rewarded(SupersonicPlacement p) { if (onRewardedVideoAdRewardedEvent != null) onRewardedVideoAdRewardedEvent(p); }
	internal static void Closed() { if (onRewardedVideoAdClosedEvent != null) onRewardedVideoAdClosedEvent(); }

	/// <summary>Drops the handlers, as a new process starts without them.</summary>
	public static void Clear() { onRewardedVideoInitSuccessEvent = null; onRewardedVideoInitFailEvent = null; onRewardedVideoAdRewardedEvent = null; onRewardedVideoAdClosedEvent = null; }
}

public class Supersonic
{
	public static readonly Supersonic Agent = new Supersonic();

	/// <summary>The rewards the network's dashboard sets per placement.</summary>
	public Dictionary<string, SupersonicPlacement> placements = new Dictionary<string, SupersonicPlacement>();
	/// <summary>Whether the network can be reached; without it init fails.</summary>
	public bool online = true;
	bool initialized;
	public int shows;

	public void start() { }
	public void reportAppStarted() { }
	public void onPause() { }
	public void onResume() { }

	public void initRewardedVideo(string appKey, string userId)
	{
		bool ok = online;
		initialized = ok;
		Engine.Post(() => { if (ok) SupersonicEvents.InitSuccess(); else SupersonicEvents.InitFail(new SupersonicError(508, "Init failed: no network")); });
	}

	public bool isRewardedVideoAvailable() { return initialized && online; }

	public void showRewardedVideo(string placementName)
	{
		SupersonicPlacement p;
		if (!placements.TryGetValue(placementName, out p)) p = new SupersonicPlacement(placementName, "Credits", 0);
		shows++;
		Engine.Post(() => { SupersonicEvents.Rewarded(p); SupersonicEvents.Closed(); });
	}

	public void Reset() { placements.Clear(); online = true; initialized = false; shows = 0; }
}
