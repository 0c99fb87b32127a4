// Stand-in for Unity Ads (UnityEngine.Advertisements): ready once initialized; a shown ad is
// watched to its end (callback Finished).
using System;

namespace UnityEngine.Advertisements
{
	public enum ShowResult { Failed, Skipped, Finished }

	public class ShowOptions
	{
		public Action<ShowResult> resultCallback { get; set; }
	}

	public static class Advertisement
	{
		static bool s_initialized;

		public static bool isShowing { get { return false; } }

		public static void Initialize(string gameId, bool testMode)
		{
			s_initialized = true;
			Debug.Log("UnityAds initialized");
		}

		public static bool IsReady(string placementId)
		{
			return s_initialized;
		}

		public static void Show(string placementId, ShowOptions showOptions)
		{
			Debug.Log("UnityAds ad shown: " + (placementId ?? "default"));
			if (showOptions != null && showOptions.resultCallback != null) showOptions.resultCallback(ShowResult.Finished);
		}
	}
}
