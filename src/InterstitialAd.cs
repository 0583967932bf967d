using UnityEngine;
using System;
using System.Threading;
using GoogleMobileAds.Api;

/// <summary>
/// Static wrapper around one shared interstitial; state lives in static fields, so every caller
/// sees the same ad.
/// </summary>
public class InterstitialAd {

    private const string adUnitId = "YOUR_AD_UNIT_ID";
	
    private static GoogleMobileAds.Api.InterstitialAd interstitial;
	
    private static bool adShowing;
	
    /// <summary>
    /// Manual-reset handle set by the ad SDK's close event and polled without blocking by IsClosed;
    /// made once and cleared as each ad is shown.
    /// </summary>
    private static EventWaitHandle adClosed;
	
    private static bool canShowAd = true;
	
	public static void LoadAd() {
		
		if (interstitial == null) {
			if (adClosed == null) adClosed = new EventWaitHandle(false, EventResetMode.ManualReset);
			interstitial = new GoogleMobileAds.Api.InterstitialAd(adUnitId);
			interstitial.AdFailedToLoad += OnAdFailedToLoad;
			interstitial.AdClosed += OnAdClosed;
		}
		
		// A loaded ad that is not showing is kept as is, so repeated calls do not request a new
		// one.
		if (IsClosed() && IsLoaded()) return;
		
		canShowAd = true;
		
		// Create an empty ad request.
    	var request = new GoogleMobileAds.Api.AdRequest.Builder().Build();
    	
		// Load the interstitial with the request.
		interstitial.LoadAd(request);
	}

	public static bool IsLoaded() {
		
		// Cleared by a failed load or after an ad is closed, so a consumed or failed ad is never
		// reported as ready until LoadAd runs again.
		if (!canShowAd) return false;
		
		return interstitial != null && interstitial.IsLoaded();
	}
	
	public static void CleanUp() {
		
		if (interstitial != null) interstitial.Destroy();
		
		interstitial = null;		
	}
	
	static void OnAdFailedToLoad(object sender, EventArgs e) {
		
		canShowAd = false;
	}
		
	static void OnAdClosed(object sender, EventArgs e) {

		adClosed.Set();
	}
	
	public static bool IsClosed() {
		
		if (!adShowing) return true;
		
		// Zero timeout makes this a poll; once closed, the ad counts as used and needs a new
		// LoadAd.
		if (adClosed.WaitOne(0)) {
			adShowing = false;
			canShowAd = false;
			return true;
		}
		
		return false;
	}
	
	public static bool ShowAd() { 
			
		if (IsClosed() && IsLoaded()) {
			
			Debug.Log("ShowAd() begin");

			adShowing = true;
			
			adClosed.Reset();
			interstitial.Show();
			
			return true;
		}

		Debug.Log("ShowAd() skipped");

		return false;
	}
}
