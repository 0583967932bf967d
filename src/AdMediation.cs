/*
 * Runs rewarded video ads through two networks, Supersonic first and Unity Ads as a fallback.
 * Start starts the Supersonic agent, subscribes to its events and begins rewarded video init,
 * which first requests the advertising identifier asynchronously. If init fails, it is retried
 * once; later failures are reported once to analytics and start Unity Ads. ShowRewardedVideo
 * stores the caller's reward and close callbacks in static fields, and whichever network is ready
 * reports back through RewardVideoResult and RewardVideoClosed. Each of these clears its callback
 * before invoking it, so each stored callback fires at most once.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Advertisements;

/// Implements abstract ad networks.
public class AdMediation : MonoBehaviour
{
	// Unity Ads
	const int unityAdsAppId = 0;
	const bool unityAdsTestMode = false;
	
	// Supersonic (offerwall and rewarded videos)
	const string appKey = "YOUR_SUPERSONIC_APP_KEY";
	/// <summary>
	/// Set only after Agent.start, so OnApplicationPause makes no pause or resume calls before the
	/// agent exists.
	/// </summary>
	bool supersonicStarted = false;
	
	// Rewarded video state
	static System.Action<string, int> rewardVideoResultCallback = null;
	static System.Action rewardVideoClosedCallback = null;
	static string unityAdsCurrentPlacement = string.Empty;
	/// <summary>
	/// True from the identifier request until the init success or fail event; it blocks overlapping
	/// init requests from IsRewardedVideoAvailable.
	/// </summary>
	static bool supersonicVideoIniting = false;
	static bool supersonicVideoInitSucceeded = false;
	/// <summary>
	/// Allows one automatic retry from OnRewardedVideoInitFail; it is never set back to true.
	/// </summary>
	static bool supersonicRetryInit = true;
	/// <summary>
	/// Makes the init failure analytics event go out at most once per run.
	/// </summary>
	static bool supersonicInitFailReported = false;
	
	static UnityEngine.Application.AdvertisingIdentifierCallback gb;

	void Start()
	{
		SupersonicInit();
	}

	static void RewardVideoResult(string rewardName, int rewardAmount)
	{
		Debug.Log("AdMediation.RewardVideoResult name:'" + rewardName + "' amount:" + rewardAmount);
		System.Action<string, int> onReward = rewardVideoResultCallback; // Store local copy in case OnRewardedVideoAdClosed overtakes us
		rewardVideoResultCallback = null;
		if(onReward != null)
			onReward(rewardName, rewardAmount);
	}
	
	static void RewardVideoClosed()
	{
		// Cleared before invoking, as in RewardVideoResult, so a second close event does nothing.
		System.Action onClosed = rewardVideoClosedCallback;
		rewardVideoClosedCallback = null;
		if(onClosed != null)
			onClosed();
	}

	public static bool IsRewardedVideoAvailable(string placementName = "rewardedVideo")
	{
		// Once Supersonic has initialized it answers alone. Otherwise init is retried and Unity
		// Ads readiness is used, or false when neither network is ready.
		if(supersonicVideoInitSucceeded)
			return Supersonic.Agent.isRewardedVideoAvailable();

		SupersonicVideoInit(); // Retry init while calling IsRewardedVideoAvailable, so next call might succeed

		if(Advertisement.isInitialized)
			return Advertisement.IsReady(placementName);

		return false;
	}
		
	public static void ShowRewardedVideo(System.Action<string, int> onReward, System.Action onClosed, string placementName = "rewardedVideo")
	{
		// Overwrites any callbacks still pending from an earlier show.
		rewardVideoResultCallback = onReward;
		rewardVideoClosedCallback = onClosed;

		if(supersonicVideoInitSucceeded)
		{
			Supersonic.Agent.showRewardedVideo(placementName);
		}
		else if(Advertisement.isInitialized)
		{
			// The Unity Ads result callback receives only a ShowResult, so the placement is kept
			// for OnUnityAdsResult to choose the reward.
			unityAdsCurrentPlacement = placementName;
			var options = new ShowOptions { resultCallback = OnUnityAdsResult };
			Advertisement.Show(placementName, options);
		}
		else
		{
			// With no network ready, the caller still gets a result ("Error", 0) followed by a
			// close, in the same order as a real show.
			RewardVideoResult("Error", 0);
			RewardVideoClosed();
		}
	}

	// Unity Stuff ------------------------------------------

	// Unitys Advertising initialization
	void UnityAdsInit()
	{
		if(!Advertisement.isSupported)
			return;

		Advertisement.Initialize(unityAdsAppId.ToString(), unityAdsTestMode);
	}
	
	static void OnUnityAdsResult(ShowResult result)
	{
		// The reward is fixed by placement: a finished "waterVideoZone" gives Water 50, and any
		// other finished placement gives Credits 20. Skipped or failed results pass the result
		// name with amount 0.
		if(result == ShowResult.Finished)
		{
			if(unityAdsCurrentPlacement == "waterVideoZone")
				RewardVideoResult("Water", 50);
			else
				RewardVideoResult("Credits", 20);
		}
		else
		{
			RewardVideoResult(result.ToString(), 0);
		}
		
		// Cleared before the close callback runs, so a show started from inside that callback
		// keeps its own placement.
		unityAdsCurrentPlacement = string.Empty;
		RewardVideoClosed();
		
		Analytics.AdvertisingEvent("rewardedVideo", result.ToString());
	}

	// Supersonic Stuff --------------------------------------
	
	// SDK initialization
	void SupersonicInit()
	{
		// Hosts the SupersonicEvents component whose static events are subscribed below.
		var supersonicGameObject = new GameObject("SupersonicEvents");
		supersonicGameObject.AddComponent<SupersonicEvents>();
		
		Supersonic.Agent.start();
		Supersonic.Agent.reportAppStarted();
		// From now on we can call Agent singleton functions
		supersonicStarted = true;

		SupersonicConfig.Instance.setClientSideCallbacks(true);

		// The handlers are attached before SupersonicVideoInit, so the init result event has a
		// listener when it arrives.
		SupersonicEvents.onRewardedVideoInitSuccessEvent += OnRewardedVideoInitSuccess;
		SupersonicEvents.onRewardedVideoInitFailEvent += OnRewardedVideoInitFail;
		SupersonicEvents.onRewardedVideoAdRewardedEvent += OnRewardedVideoAdRewarded;
		SupersonicEvents.onRewardedVideoAdClosedEvent += OnRewardedVideoAdClosed;
		SupersonicVideoInit();
	}

	static void SupersonicVideoInit()
	{
		if(supersonicVideoIniting || supersonicVideoInitSucceeded)
			return; // Init in progress or succeeded

		supersonicVideoIniting = true;

		UnityEngine.Application.AdvertisingIdentifierCallback cb = new UnityEngine.Application.AdvertisingIdentifierCallback( (string advertisingId, bool interestBasedOptOut, string errorMsg) => {
						
			Debug.Log("AdMediation.AdvertisingIdentifierCallback(" + advertisingId + ", " + interestBasedOptOut + ", " + errorMsg + ")");

			// An empty advertising identifier is replaced by "anon" before init.
			Supersonic.Agent.initRewardedVideo(appKey, advertisingId.Length > 0 ? advertisingId : "anon");

			return;
		} );
		
		// Returns at once; supersonicVideoIniting stays true until OnRewardedVideoInitSuccess or
		// OnRewardedVideoInitFail clears it.
		UnityEngine.Application.RequestAdvertisingIdentifierAsync(cb);
	}

	void OnApplicationPause(bool isPaused) 
	{
		if(!supersonicStarted)
			return;
		if(isPaused)
			Supersonic.Agent.onPause();
		else
			Supersonic.Agent.onResume();
	}
	
	void OnRewardedVideoInitSuccess()
	{
		supersonicVideoIniting = false;
		supersonicVideoInitSucceeded = true;
	}
	
	void OnRewardedVideoInitFail(SupersonicError error)
	{
		supersonicVideoIniting = false;
		// The first failure retries init. Every failure after that starts Unity Ads again.
		if(supersonicRetryInit)
		{
			supersonicRetryInit = false;
			SupersonicVideoInit(); // Retry init once
			return;
		}
			
		if(!supersonicInitFailReported)
		{
			Analytics.AdvertisingEvent("rewardedVideoInitFail", error.getCode().ToString());
			supersonicInitFailReported = true;
		}

		UnityAdsInit(); // Try with Unity Ads
	}

	void OnRewardedVideoAdRewarded(SupersonicPlacement ssp)
	{
		RewardVideoResult(ssp.getRewardName(), ssp.getRewardAmount());
		Analytics.AdvertisingEvent("rewardVideo", "supersonicReward");
	}
	
	IEnumerator WaitForVideoAdReward() // No reward for premature closing of video is sent in that case, so we send one.
	{
		// Gives a late reward event half a second to arrive. If the callback is still set after
		// that, no reward was delivered, so a zero reward is sent.
		yield return new WaitForSeconds(0.5f);
		if(rewardVideoResultCallback != null)
		{
			RewardVideoResult("NoReward", 0);
			Analytics.AdvertisingEvent("rewardVideo", "supersonicNoReward");
		}
	}

	void OnRewardedVideoAdClosed()
	{
		RewardVideoClosed();
		// The coroutine is started only if no reward has been delivered yet.
		if(rewardVideoResultCallback != null)
			StartCoroutine(WaitForVideoAdReward());
	}
}
