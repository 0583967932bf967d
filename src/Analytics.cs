/*
 * Sends game, ad, purchase and social events to Google Analytics through GoogleAnalyticsV4. Each
 * method fetches the instance per call and does nothing when it is null. Events are grouped by
 * fixed category strings and carry a value of 0.
 */
using System;

/// Wrapper for Google Analytics events.
public static class Analytics{

	public static void Flush ()
	{
		var ga = GoogleAnalyticsV4.getInstance();
		if (ga != null)
			ga.DispatchHits ();
	}
	
	/// <summary>
	/// Any exception raised while logging is caught and written to the Unity console, so reporting
	/// an error never throws to the caller.
	/// </summary>
	public static void LogException (Exception exception, bool isFatal)
	{
		try
		{
			var ga = GoogleAnalyticsV4.getInstance();
			if (ga != null)
				ga.LogException (exception.ToString(), isFatal);
		}
		catch (Exception e)
		{
			UnityEngine.Debug.LogException(e);
		}
	}

	public static void AdvertisingEvent(string zone, string result)
	{
		var ga = GoogleAnalyticsV4.getInstance();
		if (ga != null)
			ga.LogEvent("Ad", zone, result, 0);
	}
	
	public static void IAPEvent(string action, string product)
	{
		var ga = GoogleAnalyticsV4.getInstance();
		if (ga != null)
			ga.LogEvent("IAP", action, product, 0);
	}

	public static void Transaction(string productId, decimal amount, string currency, string receiptPurchaseData, string signature)
	{
	}
	
	public static void SkinSelected(int index)
	{
		var ga = GoogleAnalyticsV4.getInstance();
		if (ga != null)
			ga.LogEvent("Skin", "Selected", GameData.GetCharacterProductId(index), 0);
	}

	public static void SocialEvent(string network, string action)
	{
		var ga = GoogleAnalyticsV4.getInstance();
		if (ga != null)
			ga.LogSocial(network, action, string.Empty);
	}

	public static void GameOver(int wave)
	{
		var ga = GoogleAnalyticsV4.getInstance();
		// "D2" pads the wave number to at least two digits, so wave 3 gives "Wave_03" and wave 123
		// gives "Wave_123".
		if (ga != null)
			ga.LogEvent("Game", "GameOver", "Wave_" + wave.ToString("D2"), 0);
	}

	public static void PresentCollected(int value)
	{
		var ga = GoogleAnalyticsV4.getInstance();
		if (ga != null)
			ga.LogEvent("Present", "Collected", "Coins_" + value, 0);
	}
}
