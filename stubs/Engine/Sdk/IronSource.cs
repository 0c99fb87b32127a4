// Stand-in for the ironSource SDK: ready once initialized; a shown ad is watched to its end and
// raises the rewarded/closed events. Banners only log.
using System;

#pragma warning disable CS0067 // events the handler listens to that these ads never raise

public class IronSourcePlacement { }

public class IronSourceError { }

public static class IronSourceAdUnits
{
	public const string REWARDED_VIDEO = "rewardedvideo";
	public const string INTERSTITIAL = "interstitial";
	public const string OFFERWALL = "offerwall";
	public const string BANNER = "banner";
}

public class IronSourceBannerSize
{
	public static readonly IronSourceBannerSize BANNER = new IronSourceBannerSize();
}

public enum IronSourceBannerPosition { TOP = 1, BOTTOM = 2 }

public class IronSourceConfig
{
	public static readonly IronSourceConfig Instance = new IronSourceConfig();
	public void setClientSideCallbacks(bool status) { }
}

public static class IronSourceEvents
{
	public static event Action onRewardedVideoAdOpenedEvent;
	public static event Action onRewardedVideoAdClosedEvent;
	public static event Action<bool> onRewardedVideoAvailabilityChangedEvent;
	public static event Action onRewardedVideoAdStartedEvent;
	public static event Action onRewardedVideoAdEndedEvent;
	public static event Action<IronSourcePlacement> onRewardedVideoAdRewardedEvent;
	public static event Action<IronSourceError> onRewardedVideoAdShowFailedEvent;
	public static event Action<IronSourceError> onInterstitialAdLoadFailedEvent;
	public static event Action onInterstitialAdClosedEvent;
	public static event Action onInterstitialAdOpenedEvent;
	public static event Action onInterstitialAdReadyEvent;
	public static event Action onInterstitialAdRewardedEvent;
	public static event Action onInterstitialAdShowSucceededEvent;

	internal static void RewardedVideoWatched()
	{
		if (onRewardedVideoAdRewardedEvent != null) onRewardedVideoAdRewardedEvent(new IronSourcePlacement());
		if (onRewardedVideoAdClosedEvent != null) onRewardedVideoAdClosedEvent();
	}

	internal static void InterstitialWatched()
	{
		if (onInterstitialAdClosedEvent != null) onInterstitialAdClosedEvent();
	}
}

public class IronSource
{
	public static readonly IronSource Agent = new IronSource();
	bool m_initialized;

	public void reportAppStarted() { }

	public void validateIntegration() { }

	public void init(string appKey, params string[] adUnits)
	{
		m_initialized = true;
		UnityEngine.Debug.Log("ironSource initialized");
	}

	public void loadBanner(IronSourceBannerSize size, IronSourceBannerPosition position) { }

	public void displayBanner() { UnityEngine.Debug.Log("Banner shown (ironSource)"); }

	public void hideBanner() { UnityEngine.Debug.Log("Banner hidden (ironSource)"); }

	public void loadInterstitial() { }

	public void showInterstitial()
	{
		UnityEngine.Debug.Log("ironSource interstitial shown");
		// Only the closed event is raised; the SDK also raises the opened and show-succeeded
		// events when it shows an interstitial.
		IronSourceEvents.InterstitialWatched();
	}

	/// <summary>
	/// True once init has run, with no video loaded first; the SDK reports whether a rewarded video
	/// is actually loaded.
	/// </summary>
	public bool isRewardedVideoAvailable() { return m_initialized; }

	public void showRewardedVideo()
	{
		UnityEngine.Debug.Log("ironSource rewarded video shown");
		IronSourceEvents.RewardedVideoWatched();
	}
}
