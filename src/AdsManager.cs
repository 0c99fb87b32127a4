/*
 * Routes banner, interstitial and rewarded video requests to Unity Ads, AppLovin or ironSource
 * according to m_iAdsType, and reports the outcome through the onRewardAds event. InitAds runs
 * after the profile is loaded: it reads pacing and network settings, starts the SDKs the type
 * selects, hooks the ironSource callbacks and sets the banner. A rewarded request tries Unity,
 * then AppLovin, then ironSource, and finally falls back to a forced interstitial. The SDK
 * callbacks (AdCallbackhandler, onAppLovinEventReceived, Instance_onRewardAds) resume the game,
 * raise onRewardAds and then clear m_thisRewardType and m_bIsShowingAds. Interstitials are paced
 * by m_lastShowInter and m_freePassInter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Advertisements;
using IRONSOURCE_PACKER;

public class AdsManager : MonoBehaviour
{
    private static AdsManager _instance;

    public static AdsManager Instance
    {
        get
        {
            return _instance;
        }
    }

    /// <summary>
    /// The values run 0 to 3 in this order, and the profile and remote config store the choice as
    /// that int, so reordering the members changes what saved settings mean.
    /// </summary>
    public enum AdsDisplayType
    {
        APPLOVIN,
        UNITY,
        IRONSRC,
        ALL
    }

    public enum AdsRewardType
    {
        TYPE_1,
        TYPE_2,
        TYPE_3,
        NONE
    }

    /// <summary>
    /// These are pacing defaults shared by all instances; LoadConfigFromLocalProfile and
    /// LoadConfigFromFirebase overwrite them.
    /// </summary>
    public static int AD_INTERSTITIAL_INTERVAL = 60;
    public static int AD_INTERSTITIAL_FREE = 1;
    public static bool AD_SHOW_BANNER = true;

    /// <summary>
    /// Every show method tests this by equality. ALL matches both the UNITY and the APPLOVIN
    /// branches, while IRONSRC or an int outside 0–3 matches neither, which leaves ironSource as
    /// the only network used.
    /// </summary>
    public static AdsDisplayType m_iAdsType = AdsDisplayType.UNITY;

    /// <summary>
    /// Guards against starting a second rewarded video; it is cleared by the ad callbacks (at once
    /// when an interstitial stands in), so a show that never calls back leaves it set.
    /// </summary>
    private bool m_bIsShowingAds = false;

    /// <summary>
    /// Raised with true when a reward is granted, and with false when a Unity ad is skipped or
    /// fails. Subscribers run before m_thisRewardType is reset, so they can still read which reward
    /// was requested.
    /// </summary>
    public event OnRewardAds onRewardAds;

    /// <summary>
    /// With several subscribers only the last one's return value counts, as with any multicast
    /// delegate that returns a value.
    /// </summary>
    public event CheckRemoveAds checkRemoveAds;

    public delegate bool CheckRemoveAds();
    public delegate void OnRewardAds(bool bIsSuccess = true);

    /// <summary>
    /// Holds the UTC time of the last interstitial or rewarded request; interstitials wait
    /// AD_INTERSTITIAL_INTERVAL seconds after it.
    /// </summary>
    public DateTime m_lastShowInter;
    /// <summary>
    /// Counts interstitial requests refused by pacing, and a request passes only once this reaches
    /// AD_INTERSTITIAL_FREE. This class never resets it, so after the threshold is reached only the
    /// interval gates shows.
    /// </summary>
    public int m_freePassInter;

    private const string UNITY_GAME_ID = "YOUR_UNITY_GAME_ID";

    private const string IRONSRC_GAME_ID = "YOUR_IRONSOURCE_APP_KEY";

    private const string APPLOVIN_SDK_KEY = "YOUR_APPLOVIN_SDK_KEY";

    private const string APPLOVIN_REWARDAD_USERNAME = "SydaLix User";

    /// <summary>
    /// Holds the placement passed to the last ShowUnityAd; AdCallbackhandler uses it to tell a
    /// rewarded show from an interstitial, then clears it.
    /// </summary>
    private string m_currentUnityZone = string.Empty;


    /// <summary>
    /// Callers set this before a rewarded show. The Unity callback, the ironSource reward callback
    /// and the AppLovin hidden or failed events reset it to NONE.
    /// </summary>
    public AdsRewardType m_thisRewardType = AdsRewardType.NONE;

    public void Awake()
	{
        // The first instance becomes the singleton and survives scene loads, and any later copy
        // destroys its own GameObject; Instance stays null until an Awake has run.
        if (_instance == null)
        {
            _instance = this;
            DontDestroyOnLoad(this.gameObject);
        }
        else
        {
            Destroy(this.gameObject);
        }    
    }

    /// <summary>
    /// Each call subscribes the ironSource handlers again, so calling it twice would raise
    /// onRewardAds twice per reward.
    /// </summary>
    public void InitAds()
    {
        Debug.Log("ZENNOREL - INIT AD 0");
        // Settings load first because the network choice below decides which SDKs start.
        // ironSource is started for every type, since it is the last fallback for rewarded and
        // interstitial ads.
        LoadConfigFromLocalProfile();
        Debug.Log("ZENNOREL - INIT AD 1");
        IronSourceEventHandler.Instance.InitAds(IRONSRC_GAME_ID);
        IronSourceEventHandler.Instance.onRewardAds += Instance_onRewardAds;
        // Closing the video ends the show, also when it closes before the reward.
        IronSourceEventHandler.Instance.onRewardAdsClosed += () => m_bIsShowingAds = false;

        if (m_iAdsType == AdsDisplayType.UNITY || m_iAdsType == AdsDisplayType.ALL)
        {
            Advertisement.Initialize(UNITY_GAME_ID, false);
        }

        if (m_iAdsType == AdsDisplayType.APPLOVIN || m_iAdsType == AdsDisplayType.ALL)
		{
			AppLovin.SetSdkKey(APPLOVIN_SDK_KEY);
			AppLovin.InitializeSdk();
			AppLovin.SetUnityAdListener("AdsManager");

			AppLovin.SetRewardedVideoUsername(APPLOVIN_REWARDAD_USERNAME);

			// Preloading here lets IsIncentInterstitialReady already be true on the first rewarded
			// request.
			AppLovin.PreloadInterstitial(null);
			AppLovin.LoadRewardedInterstitial(null);
		}

		// ironSource shows its banner on init; a player with remove ads gets it hidden.
		if (AD_SHOW_BANNER && !(checkRemoveAds != null && checkRemoveAds()))
        {
            ShowBanner();
        }
        else
        {
            HideBanner();
        }
    }

    /// <summary>
    /// AdPriority is cast straight to the enum, so a stored 1 gives UNITY and a stored 3 gives ALL.
    /// </summary>
    public void LoadConfigFromLocalProfile()
    {
        AD_INTERSTITIAL_INTERVAL = LocalPlayerProfile.Instance.AdInterInterval;
        AD_INTERSTITIAL_FREE = LocalPlayerProfile.Instance.AdInterFree;
        AD_SHOW_BANNER = LocalPlayerProfile.Instance.AdShowBanner;
        m_iAdsType = (AdsDisplayType) LocalPlayerProfile.Instance.AdPriority;
        // The profile stores the last show time as a Windows file time, read as UTC like the
        // UtcNow the pacing checks compare against.
        m_lastShowInter = DateTime.FromFileTimeUtc(LocalPlayerProfile.Instance.AdInterLastShow);
        Debug.Log("ZENNOREL - INIT AD m_iAdsType = " + m_iAdsType);
    }

    /// <summary>
    /// Overwrites the same settings from remote config strings. int.Parse and bool.Parse throw on a
    /// null or malformed string, so fields assigned before the throw change and the rest keep their
    /// old values. It neither re-runs InitAds nor touches m_lastShowInter.
    /// </summary>
    public void LoadConfigFromFirebase()
    {
        AD_INTERSTITIAL_INTERVAL = int.Parse((string)RemoteConfigManager.Instance.GetDataByKey("ads_inter_interval", "string"));
        AD_INTERSTITIAL_FREE = int.Parse((string)RemoteConfigManager.Instance.GetDataByKey("ads_inter_free", "string"));
        AD_SHOW_BANNER = bool.Parse((string)RemoteConfigManager.Instance.GetDataByKey("ads_show_banner", "string"));
        m_iAdsType = (AdsDisplayType)int.Parse((string)RemoteConfigManager.Instance.GetDataByKey("ads_priority", "string"));
    }

    /// <summary>
    /// Shows one network's banner: AppLovin for APPLOVIN or ALL, ironSource otherwise. The
    /// remove-ads check is made by InitAds, not here.
    /// </summary>
    public void ShowBanner()
    {
        if (m_iAdsType == AdsDisplayType.APPLOVIN || m_iAdsType == AdsDisplayType.ALL)
        {
            Debug.Log("ZENNOREL - SHOW BANNER AD APPLOVIN");
            AppLovin.ShowAd(-10000, -50000);
        }
        else
        {
            Debug.Log("ZENNOREL - SHOW BANNER AD IRONSRC");
            IronSource.Agent.displayBanner();
        }
    }

    /// <summary>
    /// Hides ironSource's banner for every type, and AppLovin's too when that network may be in
    /// use, so it undoes whichever banner ShowBanner picked.
    /// </summary>
    public void HideBanner()
    {
        if (m_iAdsType == AdsDisplayType.APPLOVIN || m_iAdsType == AdsDisplayType.ALL)
        {
            Debug.Log("ZENNOREL - HIDE BANNER AD APPLOVIN");
            AppLovin.HideAd();
        }

        Debug.Log("ZENNOREL - HIDE BANNER AD IRONSRC");
        IronSource.Agent.hideBanner();
    }


    /// <summary>
    /// Restarts the interstitial interval as soon as a rewarded show is requested, even when
    /// _showRewardedVideoAds returns early because one is already running.
    /// </summary>
    public void ShowRewardedAds()
    {
        TrackingManager.Instance.sendTracking("Show Reward Ads", 1);
        Debug.Log("ZENNOREL - SHOW REWARD AD START");
        _showRewardedVideoAds();
        m_lastShowInter = DateTime.UtcNow;
    }


    private void _showRewardedVideoAds()
    {
        if (m_bIsShowingAds)
            return;

        m_bIsShowingAds = true;

        // With UNITY and no Unity ad ready, the code skips AppLovin and goes straight to
        // ironSource. With ALL, Unity not ready and AppLovin ready, AppLovin plays.
        if (m_iAdsType == AdsDisplayType.UNITY || m_iAdsType == AdsDisplayType.ALL)
        {
            if (Advertisement.IsReady("rewardedVideo"))
            {
                Debug.Log("ZENNOREL - SHOW REWARD AD START UNITY");
                ShowUnityAd("rewardedVideo");
                return;
            }
        }
        if (m_iAdsType == AdsDisplayType.APPLOVIN || m_iAdsType == AdsDisplayType.ALL)
        {
            if (AppLovin.IsIncentInterstitialReady())
            {
                Debug.Log("ZENNOREL - SHOW REWARD AD START APPLOVIN");
                AppLovin.ShowRewardedInterstitial();
                return;
            }
        }

        // ironSource is tried for every type, not only IRONSRC.
        if (IronSource.Agent.isRewardedVideoAvailable())
        {
            Debug.Log("ZENNOREL - SHOW REWARD AD START IRONSRC");
            IronSource.Agent.showRewardedVideo();
        }
        else
        {
            Debug.Log("ZENNOREL - SHOW REWARD AD START ALTERNATIVE");
            // Forced, so the pacing rules are skipped; this path never sets a reward result, so
            // m_bIsShowingAds is cleared here.
            ShowInterstitial(true);
            m_bIsShowingAds = false;
            if (m_iAdsType == AdsDisplayType.APPLOVIN || m_iAdsType == AdsDisplayType.ALL)
            {
                // Asks AppLovin for a new rewarded ad so a later request can find one ready.
                AppLovin.LoadRewardedInterstitial();
            }
        }
    }

    /// <summary>
    /// Calls ShowInterstitial and then runs action only when the same pacing test passes, or when
    /// force is set. The action still runs if ShowInterstitial then declines because of remove ads.
    /// A failed test here skips ShowInterstitial, so m_freePassInter does not grow.
    /// </summary>
    public void ShowInterstitialWithPopup(Action action, bool force = false)
    {
        if ((m_lastShowInter.AddSeconds(AD_INTERSTITIAL_INTERVAL) < DateTime.UtcNow && m_freePassInter >= AD_INTERSTITIAL_FREE)
            || force)
        {
            ShowInterstitial(force);
            if (action != null)
            {
                action();
            }
        }
    }

    public void ShowInterstitial(bool force = false)
    {
        // Remove ads stops interstitials, but not the forced one that stands in for a rewarded video.
        if (!force && checkRemoveAds != null && checkRemoveAds())
            return;
        // Worked case with interval 60 and free 1: the first request finds m_freePassInter at 0,
        // fails, and raises it to 1. A request more than 60 s after the last show then passes,
        // while one 30 s after a show fails and only raises the counter.
        if ((m_lastShowInter.AddSeconds(AD_INTERSTITIAL_INTERVAL) < DateTime.UtcNow && m_freePassInter >= AD_INTERSTITIAL_FREE)
            || force)
        {
            // Unity is used only when its video placement is ready. Otherwise AppLovin is asked
            // without a readiness check, and ironSource is used only when the type includes
            // neither.
            if ((m_iAdsType == AdsDisplayType.UNITY || m_iAdsType == AdsDisplayType.ALL) && Advertisement.IsReady("video"))
            {
                Debug.Log("ZENNOREL - SHOW INTER AD START UNITY");
                ShowUnityAd("video");
            }
            else if (m_iAdsType == AdsDisplayType.APPLOVIN || m_iAdsType == AdsDisplayType.ALL)
            {
                Debug.Log("ZENNOREL - SHOW INTER AD START APPLOVIN");
                AppLovin.ShowInterstitial();
            }
            else
            {
                Debug.Log("ZENNOREL - SHOW INTER AD START IRONSRC");
                IronSource.Agent.showInterstitial();
            }

            // The show is tracked and the interval restarted whichever branch ran, with no check
            // that an ad actually appeared.
            TrackingManager.Instance.sendTracking("Show Inter Ads", 1);
            m_lastShowInter = DateTime.UtcNow;
        }
        else
        {
            m_freePassInter++;
        }
    }

    /// <summary>
    /// Handles AppLovin event strings. Display events freeze game time and audio and hide events
    /// restore them, while a reward approval raises onRewardAds(true) and counts a view.
    /// </summary>
    void onAppLovinEventReceived(string ev)
    {
        Debug.Log(ev);
        if (string.Equals(ev, "DISPLAYEDINTER") || string.Equals(ev, "VIDEOBEGAN"))
        {
            Time.timeScale = 0;
            AudioListener.pause = true;
            TrackingManager.Instance.sendTrackingGAProgression(GameAnalyticsSDK.GAProgressionStatus.Start, "ADS Applovin");
            TrackingManager.Instance.sendTracking("Start ADS Applovin");
        }

        if (string.Equals(ev, "HIDDENINTER") || string.Equals(ev, "HIDDENREWARDED"))
        {
            Time.timeScale = 1f;
            AudioListener.pause = false;
            TrackingManager.Instance.sendTrackingGAProgression(GameAnalyticsSDK.GAProgressionStatus.Complete, "ADS Applovin");
            TrackingManager.Instance.sendTracking("Complete ADS Applovin");
        }

        // Contains is used from here on, so an event with extra text after the keyword still
        // matches. The else-if chain lets one event take at most one of these branches.
        if (ev.Contains("REWARDAPPROVEDINFO"))
        {
            if (onRewardAds != null)
            {
                onRewardAds(true);
            }
            LocalPlayerProfile.Instance.AdTotalView++;
        }
        else if (ev.Contains("LOADEDREWARDED"))
        {
            Debug.Log("ZENNOREL - SHOW REWARD AD APPLOVIN LOADEDREWARDED");
        }
        else if (ev.Contains("LOADREWARDEDFAILED"))
        {
            Debug.Log("ZENNOREL - SHOW REWARD AD APPLOVIN LOADREWARDEDFAILED");
        }
        else if (ev.Contains("HIDDENREWARDED"))
        {
            AppLovin.LoadRewardedInterstitial();
        }

        // A hidden interstitial triggers the preload of the next one.
        if (!ev.Contains("DISPLAYEDINTER") && ev.Contains("HIDDENINTER"))
        {
            AppLovin.PreloadInterstitial();
        }

        // The reward type and busy flag are reset once the ad is over: hidden, or failed to load.
        if (ev.Contains("HIDDEN") || ev.Contains("FAILED"))
        {
            m_thisRewardType = AdsRewardType.NONE;

            m_bIsShowingAds = false;
        }
    }

    /// <summary>
    /// The caller's zone is stored before an empty one becomes null, so the callback still sees an
    /// empty string while the SDK is given null.
    /// </summary>
    public void ShowUnityAd(string zone = "")
    {
        m_currentUnityZone = zone;
        if (string.Equals(zone, string.Empty))
            zone = null;
        ShowOptions options = new ShowOptions { resultCallback = AdCallbackhandler };
        // If the zone isn't ready, nothing is shown, time is not paused and AdCallbackhandler is
        // never called.
        if (Advertisement.IsReady(zone))
        {
            Time.timeScale = 0;
            AudioListener.pause = true;
            TrackingManager.Instance.sendTrackingGAProgression(GameAnalyticsSDK.GAProgressionStatus.Start, "ADS Unity " + m_currentUnityZone);
            TrackingManager.Instance.sendTracking("Start ADS Unity " + m_currentUnityZone);
            Advertisement.Show(zone, options);
        }
    }

    /// <summary>
    /// Unity Ads calls this with the show result. Finished grants a reward only for the
    /// rewardedVideo zone, while Skipped and Failed raise onRewardAds(false) for any zone,
    /// interstitials included.
    /// </summary>
    void AdCallbackhandler(ShowResult result)
    {
        switch (result)
        {
            case ShowResult.Finished:
                Debug.Log("ZENNOREL - SHOW REWARD AD UNITY SUCCESS");
                Time.timeScale = 1f;
                AudioListener.pause = false;
                TrackingManager.Instance.sendTrackingGAProgression(GameAnalyticsSDK.GAProgressionStatus.Complete, "ADS Unity " + m_currentUnityZone);
                TrackingManager.Instance.sendTracking("Complete ADS Unity " + m_currentUnityZone + " Success");
                if (m_currentUnityZone == "rewardedVideo" && onRewardAds != null)
                {
                    onRewardAds(true);
                }
                if (m_currentUnityZone == "rewardedVideo")
                {
                    LocalPlayerProfile.Instance.AdTotalView++;
                }
                break;
            case ShowResult.Skipped:
                Debug.Log("ZENNOREL - SHOW REWARD AD UNITY SKIPPED");
                Time.timeScale = 1f;
                AudioListener.pause = false;
                TrackingManager.Instance.sendTrackingGAProgression(GameAnalyticsSDK.GAProgressionStatus.Complete, "ADS Unity");
                TrackingManager.Instance.sendTracking("Complete ADS Unity " + m_currentUnityZone + " Skipped");
                if (onRewardAds != null)
                {
                    onRewardAds(false);
                }
                break;
            case ShowResult.Failed:
                Debug.Log("ZENNOREL - SHOW REWARD AD UNITY FAILED");
                Time.timeScale = 1f;
                AudioListener.pause = false;
                TrackingManager.Instance.sendTrackingGAProgression(GameAnalyticsSDK.GAProgressionStatus.Complete, "ADS Unity");
                TrackingManager.Instance.sendTracking("Complete ADS Unity " + m_currentUnityZone + " Failed");
                if (onRewardAds != null)
                {
                    onRewardAds(false);
                }
                break;
        }

        m_thisRewardType = AdsRewardType.NONE;

        m_bIsShowingAds = false;
        m_currentUnityZone = string.Empty;
    }

    /// <summary>
    /// Freezes time while a Unity ad shows, then restores the earlier scale. A yield of null still
    /// resumes every frame at time scale 0, and the first yield lets one frame pass before
    /// isShowing is polled.
    /// </summary>
    IEnumerator WaitForAd()
	{
        float currentTimeScale = Time.timeScale;
        Time.timeScale = 0f;

        yield return null;

        while (Advertisement.isShowing)
            yield return null;

        Time.timeScale = currentTimeScale;
    }

    /// <summary>
    /// This is the ironSource reward callback; onRewardAds() takes the delegate's default of true.
    /// Unlike the Unity and AppLovin paths, it does not raise AdTotalView.
    /// </summary>
    private void Instance_onRewardAds(IronSourcePlacement obj)
    {
        Debug.Log("ZENNOREL - SHOW REWARD AD SUCCESS IRONSRC");
        TrackingManager.Instance.sendTracking("Complete ADS Ironsrc Success");
        if (onRewardAds != null)
        {
            onRewardAds();
        }
        m_thisRewardType = AdsRewardType.NONE;
        m_bIsShowingAds = false;
    }

    /// <summary>
    /// The count grows only for rewarded views granted through Unity or AppLovin, as kept in
    /// LocalPlayerProfile.
    /// </summary>
    public int GetTotalAdsViewed()
    {
        return LocalPlayerProfile.Instance.AdTotalView;
    }
}
