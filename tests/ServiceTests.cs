/*
 * Runs service calls and components directly in the test process: rating, notifications, analytics
 * events, the licence check, ad settings from remote config, the ranking's profile popup,
 * text-asset loading and clearing saved preferences. Off builds each component on an inactive
 * object so no lifecycle callback fires. Drop destroys the objects and steps one frame. Static
 * fields and PlayerPrefs outlive each test, so the last test deletes the keys that ClearPrefs
 * leaves behind.
 */
using System;
using System.IO;
using System.Linq;
using Unity.Notifications.Android;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The service calls and components no screen reaches, run in-process through the engine stand-in.
[Collection("engine")]
public class ServiceTests
{
	// On an inactive object: no Awake or Start (CoreManager.Start would start every service).
	static T Off<T>() where T : Component
	{
		GameObject go = new GameObject(typeof(T).Name);
		// Deactivating before AddComponent is what keeps Awake from running; adding to an active
		// object would run it at once.
		go.SetActive(false);
		return go.AddComponent<T>();
	}

	static void Drop(params Component[] made)
	{
		foreach (Component c in made) UnityEngine.Object.Destroy(c.gameObject);
		// Destroy is deferred, so this frame step makes the objects actually go before the next
		// assertion or test.
		Runtime.Frame();
	}

	/// <summary>
	/// The path is relative to root, and the button's listeners run directly; a wrong path throws
	/// rather than failing an assertion.
	/// </summary>
	static void Click(Component root, string path) { root.transform.Find(path).GetComponent<Button>().onClick.Invoke(); }

	[Fact]
	public void RatingOpensTheStorePageNotificationsGetTheChannelAndEventsReachFirebaseAndGameAnalytics()
	{
		CoreManager core = Off<CoreManager>();
		AdsManager ads = Off<AdsManager>();
		// The count is taken first so the final assertion checks that initNotification added
		// exactly one channel, whatever earlier tests left registered.
		int channels = AndroidNotificationCenter.GetNotificationChannels().Count(c => c.Id == "game_channel");
		string log = EngineCollection.Log(() => { core.showRating(); ads.ShowInterstitial(true); core.initNotification(); });
		Drop(core, ads);

		Assert.Contains("OpenURL market://details?id=" + Application.identifier, log);
		// The trailing newline makes each match whole, so a logged value of 10 would not satisfy
		// "Show Inter Ads 1".
		foreach (string line in new[] { "Firebase event: Show Rating", "GameAnalytics design: Show Rating",
			"Firebase event: Show Inter Ads value=1", "GameAnalytics design: Show Inter Ads 1" })
			Assert.Contains(line + Environment.NewLine, log);
		Assert.Equal(channels + 1, AndroidNotificationCenter.GetNotificationChannels().Count(c => c.Id == "game_channel"));
	}

	[Fact]
	public void LicenceCheckIsRefusedAndAdsSettingsComeFromRemoteConfig()
	{
		CoreManager core = Off<CoreManager>();
		AdsManager ads = Off<AdsManager>();
		// Remote config is initialised before LoadConfigFromFirebase reads from it.
		RemoteConfigManager.Instance.InitializeFirebase();
		// These four values all differ from the expected (60, 1, true, UNITY), so the assertion
		// proves LoadConfigFromFirebase wrote each one.
		AdsManager.AD_INTERSTITIAL_INTERVAL = 0;
		AdsManager.AD_INTERSTITIAL_FREE = 0;
		AdsManager.AD_SHOW_BANNER = false;
		AdsManager.m_iAdsType = AdsManager.AdsDisplayType.ALL;
		bool playable = core.CheckDRM();
		ads.LoadConfigFromFirebase();
		Drop(core, ads);

		Assert.False(playable);
		Assert.Equal((60, 1, true, AdsManager.AdsDisplayType.UNITY),
			(AdsManager.AD_INTERSTITIAL_INTERVAL, AdsManager.AD_INTERSTITIAL_FREE, AdsManager.AD_SHOW_BANNER, AdsManager.m_iAdsType));
	}

	[Fact]
	public void RankingOpensOneProfilePopupAndReusesIt()
	{
		Ranking ranking = UIHelper.Instance.New<Ranking>(null);
		Click(ranking, "Users/User0");
		ProfilePopup popup = ranking.GetComponentInChildren<ProfilePopup>();
		Assert.NotNull(popup);
		Click(popup, "Close");
		Assert.False(popup.gameObject.activeSelf);
		Click(ranking, "Users/User1");
		Assert.True(popup.gameObject.activeSelf);
		// Passing true also counts inactive children, so a hidden second popup would still make
		// this fail.
		Assert.Single(ranking.GetComponentsInChildren<ProfilePopup>(true));
		Drop(ranking, UIHelper.Instance);
	}

	[Fact]
	public void TextAssetLoadsByLowerCasedNameAndClearPrefsForgetsTheProfileButNotPremiumOrSettings()
	{
		// The name is asked for in mixed case and comes back lower-cased, matching the csv file
		// under Resources.
		TextAsset levels = AssetBundleManager.Instance.LoadTextAsset("User_Levels", "unused");
		Assert.Equal("user_levels", levels.name);
		Assert.Equal(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "user_levels.csv")), levels.text);
		Drop(AssetBundleManager.Instance);

		// The profile is the game's one kept-for-good object: made if missing, left in place.
		if (LocalPlayerProfile.Instance is null) new GameObject("LocalPlayerProfile").AddComponent<LocalPlayerProfile>();
		LocalPlayerProfile profile = LocalPlayerProfile.Instance;
		PlayerPrefs.SetString("DataInfo", "{\"m_ruby\":123}");
		PlayerPrefs.SetString("OwnedMusics", "[\"Song\"]");
		PlayerPrefs.SetInt("IsRemoveAds", 1);
		PlayerPrefs.SetInt("IsPremium", 1);
		PlayerPrefs.SetInt("PlayCount", 9);
		// Reset reloads the profile from the PlayerPrefs seeded just above.
		profile.Reset();
		Assert.Equal((123, true, true, true, 9), (profile.ruby, profile.IsOwnedMusic("Song"), profile.IsRemoveAds, profile.IsPremium, profile.PlayCount));

		LocalPlayerProfile.ClearPrefs();
		profile.Reset();
		// After ClearPrefs, ruby falls back to 20, and the owned song and remove-ads are gone,
		// while premium and the play count of 9 survive.
		Assert.Equal((20, false, false, true, 9), (profile.ruby, profile.IsOwnedMusic("Song"), profile.IsRemoveAds, profile.IsPremium, profile.PlayCount));

		// These two keys survive ClearPrefs, so they are deleted here and the profile is reloaded,
		// letting later tests start from defaults.
		PlayerPrefs.DeleteKey("IsPremium");
		PlayerPrefs.DeleteKey("PlayCount");
		profile.Reset();
	}
}
