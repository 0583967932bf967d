// Stand-in for the Google Mobile Ads plug-in (interstitials): the Api classes built on the first
// commit's GoogleMobileAdsClientFactory, the Common client and listener interfaces, and Android
// clients that answer as the ad network would here: a load succeeds; a shown ad closes.
using System;
using GoogleMobileAds.Common;
using UnityEngine;

namespace GoogleMobileAds.Common
{
	public interface IAdListener
	{
		void FireAdLoaded();
		void FireAdFailedToLoad(string message);
		void FireAdOpened();
		void FireAdClosed();
		void FireAdLeftApplication();
	}

	public interface IGoogleMobileAdsBannerClient { }

	public interface IGoogleMobileAdsInterstitialClient
	{
		void CreateInterstitialAd(string adUnitId);
		void LoadAd(GoogleMobileAds.Api.AdRequest request);
		bool IsLoaded();
		void ShowInterstitial();
		void DestroyInterstitial();
	}
}

namespace GoogleMobileAds.Android
{
	public class AndroidBannerClient : IGoogleMobileAdsBannerClient
	{
		IAdListener listener;
		public AndroidBannerClient(IAdListener listener) { this.listener = listener; }
	}

	public class AndroidInterstitialClient : IGoogleMobileAdsInterstitialClient
	{
		IAdListener listener;
		bool loaded;
		public static int loads, shows;

		public AndroidInterstitialClient(IAdListener listener) { this.listener = listener; }
		public void CreateInterstitialAd(string adUnitId) { }
		/// <summary>
		/// Loading succeeds at once, inside the call, and a shown ad closes at once; the real
		/// plug-in answers later, from the ad network and the player.
		/// </summary>
		public void LoadAd(GoogleMobileAds.Api.AdRequest request) { loads++; loaded = true; listener.FireAdLoaded(); }
		public bool IsLoaded() { return loaded; }
		public void ShowInterstitial()
		{
			if (!loaded) return;
			shows++;
			loaded = false;
			listener.FireAdOpened();
			listener.FireAdClosed();
		}
		public void DestroyInterstitial() { loaded = false; }
	}
}

namespace GoogleMobileAds.Api
{
	public class AdRequest
	{
		public class Builder
		{
			public AdRequest Build() { return new AdRequest(); }
		}
	}

	public class InterstitialAd : IAdListener
	{
		IGoogleMobileAdsInterstitialClient client;
		public event EventHandler<EventArgs> AdLoaded;
		public event EventHandler<AdFailedToLoadEventArgs> AdFailedToLoad;
		public event EventHandler<EventArgs> AdOpened;
		public event EventHandler<EventArgs> AdClosed;
		public event EventHandler<EventArgs> AdLeftApplication;

		public InterstitialAd(string adUnitId)
		{
			client = GoogleMobileAdsClientFactory.GetGoogleMobileAdsInterstitialClient(this);
			client.CreateInterstitialAd(adUnitId);
		}

		public void LoadAd(AdRequest request) { client.LoadAd(request); }
		public bool IsLoaded() { return client.IsLoaded(); }
		public void Show() { client.ShowInterstitial(); }
		public void Destroy() { client.DestroyInterstitial(); }

		public void FireAdLoaded() { if (AdLoaded != null) AdLoaded(this, EventArgs.Empty); }
		public void FireAdFailedToLoad(string message) { if (AdFailedToLoad != null) AdFailedToLoad(this, new AdFailedToLoadEventArgs { Message = message }); }
		public void FireAdOpened() { if (AdOpened != null) AdOpened(this, EventArgs.Empty); }
		public void FireAdClosed() { if (AdClosed != null) AdClosed(this, EventArgs.Empty); }
		public void FireAdLeftApplication() { if (AdLeftApplication != null) AdLeftApplication(this, EventArgs.Empty); }
	}
}
