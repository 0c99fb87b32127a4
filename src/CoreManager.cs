/*
 * Gives game code one singleton entry point to ads, tracking, notifications and Facebook login,
 * forwarding each call to AdsManager, TrackingManager, NotificationManager or FBHelper. Start
 * wires the reward grant and the remove-ads check into AdsManager before calling InitAds, so
 * AdsManager.Instance must already exist. It also starts Firebase setup asynchronously. A rewarded
 * show is requested with setRewardType and then showRewardedAds, and Instance_onRewardAds later
 * reads that type to decide what to grant.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Firebase;

public class CoreManager : MonoBehaviour
{
    private static CoreManager _instance;

    public static CoreManager Instance
    {
        get
        {
            return _instance;
        }
    }

    public bool isCoroutineExecuting;
    public Button fbButton;

    private const string RATING_GAME_ID = "";
    public DependencyStatus firebase_dependencyStatus = DependencyStatus.UnavailableOther;

    public delegate void OnShowRatingIOS();
    public event OnShowRatingIOS onShowRatingIOS;

    // Use this for initialization
    void Awake()
    {
        // The first instance keeps the singleton and FBHelper's profile callback and survives
        // scene loads; later copies destroy themselves.
        if (_instance == null)
        {
            _instance = this;
			FBHelper.LoadProfileSuccessCallback = defaultFBCallback;
			DontDestroyOnLoad(this.gameObject);
        }
		else
		{
			Destroy(this.gameObject);
		}
    }

    // Check Remove Ads
    public void setCheckRemoveAdsCallback(AdsManager.CheckRemoveAds action)
    {
        // Adds to a multicast event, so repeated calls stack, and AdsManager uses only the last
        // subscriber's answer.
        AdsManager.Instance.checkRemoveAds += action;
    }

    // Rewarded Video Ads
    public void setRewardAdsCallback(AdsManager.OnRewardAds action)
    {
        // Each call adds one more subscription. Start already adds Instance_onRewardAds, so adding
        // it again would grant each reward twice.
        AdsManager.Instance.onRewardAds += action;
    }

    public void removeRewardAdsCallback(AdsManager.OnRewardAds action)
    {
        AdsManager.Instance.onRewardAds -= action;
    }

	/// <summary>
	/// AdsManager still holds the reward type here, because it resets the type only after raising
	/// onRewardAds. TYPE_1 calls GetRewardAd_Diamond and TYPE_2 calls GetRewardAd_Life; TYPE_3,
	/// NONE and failed shows grant nothing.
	/// </summary>
	public void Instance_onRewardAds(bool isSuccess = true)
	{
		if (isSuccess)
		{
			Debug.Log("MARLO - SHOW REWARD AD SUCCESS 2");

			switch (CoreManager.Instance.getRewardType()) 
			{
				case AdsManager.AdsRewardType.TYPE_1:
					LocalPlayerProfile.Instance.GetRewardAd_Diamond ();
					break;
				case AdsManager.AdsRewardType.TYPE_2:
					LocalPlayerProfile.Instance.GetRewardAd_Life ();
					break;
				default:
					break;
			}
		}
	}

    public void resetRewardType()
    {
        AdsManager.Instance.m_thisRewardType = AdsManager.AdsRewardType.NONE;
    }

    /// <summary>
    /// Must be set before showRewardedAds; AdsManager resets it when the show ends.
    /// </summary>
    public void setRewardType(AdsManager.AdsRewardType rewardType)
    {
        AdsManager.Instance.m_thisRewardType = rewardType;
    }

    public AdsManager.AdsRewardType getRewardType()
    {
        return AdsManager.Instance.m_thisRewardType;
    }

    // Inter Ads
    public void showInterstitialWithPopup(Action action, bool force = false)
    {
        AdsManager.Instance.ShowInterstitialWithPopup(action, force);
    }

    public void showInterstitial(bool force = false)
    {
        AdsManager.Instance.ShowInterstitial(force);
    }

    public void showRewardedAds()
    {
        AdsManager.Instance.ShowRewardedAds();
    }

    // Game Analytics
    public void sendTrackingGAProgression(GameAnalyticsSDK.GAProgressionStatus iProgressStatus, string sTrackingValue)
    {
        TrackingManager.Instance.sendTrackingGAProgression(iProgressStatus, sTrackingValue);
    }

    // Firebase
    public void sendTrackingFirebase(string sTrackingName)
    {
        TrackingManager.Instance.sendTrackingFirebase(sTrackingName);
    }

    // Firebase and GameAnalytics
    public void sendTracking(string sTrackingName)
    {
        TrackingManager.Instance.sendTracking(sTrackingName);
    }

    // Firebase and GameAnalytics
    public void sendTracking(string sTrackingName, int iTrackingValue)
    {
        TrackingManager.Instance.sendTracking(sTrackingName, iTrackingValue);
    }

    // Initalize Notification
    public void initNotification()
    {
        NotificationManager.Instance.initNotification();
    }
    #region FACEBOOK FUNCTION

    public void loginFacebook()
    {
        Debug.Log("ZENNOREL - LOGIN FACEBOOK CLICKED");
        FBHelper.Login();
    }

    public void defaultFBCallback()
    {

    }
    #endregion

    #region GAMECLOUD FUNCTION

    // Init Leaderboard
    public void initLeaderboard(int myCurrScore, Action<string> initCallback = null)
    {
    }

    // Show/Hide Leaderboard
    public void showLeaderboard(bool show)
    {
    }

    // Submit Leaderboard
    public void submitLeaderboard(int newScore)
    {
    }
    #endregion

    #region RATING FUNCTION
    public void showRating()
    {
        // Opens the store listing built from this app's identifier, then records the event.
        Application.OpenURL("market://details?id=" + Application.identifier);
        sendTracking("Show Rating");
    }
    #endregion

    #region COROUTINE FUNCTION

    /// <summary>
    /// Runs task after time seconds, one at a time: while one waits, any other call ends at once
    /// and its task is dropped. If task throws, the flag stays set and every later call is skipped
    /// too.
    /// </summary>
    IEnumerator ExecuteAfterTime(float time, Action task)
    {
        if (isCoroutineExecuting)
            yield break;

        isCoroutineExecuting = true;

        yield return new WaitForSeconds(time);
        task();

        isCoroutineExecuting = false;
    }

    #endregion

    // Check DRM
    public bool CheckDRM()
    {
        // The fetch is not awaited, so is_playable is read from whatever RemoteConfigManager holds
        // at that moment. bool.Parse throws unless the value is true or false in any letter case.
        RemoteConfigManager.Instance.FetchDataAsync();
        return bool.Parse((string)RemoteConfigManager.Instance.GetDataByKey("is_playable", "string"));
    }

    // Use this for initialization
    void Start()
    {
        // Runs alongside the ads setup below; tracking and remote config are initialised only when
        // the dependency check returns Available.
        FirebaseApp.CheckAndFixDependenciesAsync().ContinueWith(task =>
        {
            firebase_dependencyStatus = task.Result;
            if (firebase_dependencyStatus == DependencyStatus.Available)
            {
                Debug.Log("ZENNOREL - FIREBASE INIT");
                InitializeFirebase();
            }
            else
            {
                Debug.LogError(
                  "Could not resolve all Firebase dependencies: " + firebase_dependencyStatus);
                // Firebase Unity SDK is not safe to use here.
            }
        });


        // Rewards are granted here, on every screen; remove ads is asked before a banner or an interstitial.
        setRewardAdsCallback(Instance_onRewardAds);
        setCheckRemoveAdsCallback(() => LocalPlayerProfile.Instance.IsRemoveAds);
        AdsManager.Instance.InitAds();

        FBHelper.Init();

        // fbButton is optional; without one, login is reached only through loginFacebook.
        if (fbButton != null)
            fbButton.onClick.AddListener(() => {
                loginFacebook();
            });
    }

    public void InitializeFirebase()
    {
        TrackingManager.Instance.initFirebaseTracking();
        RemoteConfigManager.Instance.InitializeFirebase();
        RemoteConfigManager.Instance.FetchDataAsync();
    }

    // Update is called once per frame
    void Update()
    {

    }
}
