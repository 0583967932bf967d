// Stand-in for the Unity Ads SDK (UnityEngine.Advertisements), the fallback rewarded-video network:
// it initialises, is ready, and a shown ad finishes.
using System;

namespace UnityEngine.Advertisements
{
	public enum ShowResult { Failed, Skipped, Finished }

	public class ShowOptions
	{
		public Action<ShowResult> resultCallback;
	}

	public static class Advertisement
	{
		public static bool isSupported { get { return true; } }
		public static bool isInitialized { get; private set; }

		public static void Initialize(string appId, bool testMode) { isInitialized = true; }

		public static bool IsReady(string placementId) { return isInitialized; }

		public static void Show(string placementId, ShowOptions options)
		{
			if (options != null && options.resultCallback != null)
				Engine.Post(() => options.resultCallback(isInitialized ? ShowResult.Finished : ShowResult.Failed));
		}

		internal static void Reset() { isInitialized = false; }
	}
}
