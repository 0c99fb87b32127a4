// Stand-in for the AppLovin SDK plug-in (class AppLovin): ready once initialized; ads are watched
// to their end, the plug-in's event messages going to the listener object by SendMessage.
public static class AppLovin
{
	static bool s_initialized;
	static string s_listener;

	static void Send(string ev)
	{
		UnityEngine.GameObject listener = s_listener == null ? null : UnityEngine.GameObject.Find(s_listener);
		if (listener != null) listener.SendMessage("onAppLovinEventReceived", ev);
	}

	public static void SetSdkKey(string sdkKey) { }

	public static void InitializeSdk()
	{
		s_initialized = true;
		UnityEngine.Debug.Log("AppLovin initialized");
	}

	public static void SetUnityAdListener(string gameObjectToNotify) { s_listener = gameObjectToNotify; }

	public static void SetRewardedVideoUsername(string username) { }

	public static void PreloadInterstitial(string zoneId = null) { Send("LOADEDINTER"); }

	public static void LoadRewardedInterstitial(string zoneId = null) { Send("LOADEDREWARDED"); }

	/// <summary>
	/// True once InitializeSdk has run, whether or not a rewarded ad was loaded; the SDK answers
	/// whether an ad is ready.
	/// </summary>
	public static bool IsIncentInterstitialReady() { return s_initialized; }

	public static void ShowRewardedInterstitial()
	{
		UnityEngine.Debug.Log("AppLovin rewarded ad shown");
		Send("VIDEOBEGAN");
		Send("REWARDAPPROVEDINFO|1|coins");
		Send("HIDDENREWARDED");
	}

	public static void ShowInterstitial()
	{
		UnityEngine.Debug.Log("AppLovin interstitial shown");
		Send("DISPLAYEDINTER");
		Send("HIDDENINTER");
	}

	public static void ShowAd(float x, float y) { UnityEngine.Debug.Log("Banner shown (AppLovin)"); }

	public static void HideAd() { UnityEngine.Debug.Log("Banner hidden (AppLovin)"); }
}
