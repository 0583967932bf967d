/*
 * Creates banner and interstitial ad clients, always returning the Android implementations and
 * handing each the listener it receives.
 */
using GoogleMobileAds.Android;
using GoogleMobileAds.Common;

namespace GoogleMobileAds {
    internal class GoogleMobileAdsClientFactory {
        /// <summary>
        /// A new client is built on every call.
        /// </summary>
        internal static IGoogleMobileAdsBannerClient GetGoogleMobileAdsBannerClient(IAdListener listener) {
            return new AndroidBannerClient(listener);
        }

        internal static IGoogleMobileAdsInterstitialClient
                GetGoogleMobileAdsInterstitialClient(IAdListener listener) {
            return new AndroidInterstitialClient(listener);
        }
    }
}
