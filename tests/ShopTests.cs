/*
 * Drives full game sessions against the shared server fixture with scripted commands (wait, click,
 * key, show), then reads the shown screens, the log and the saved playerprefs.json. Run output is
 * split on the screen marker, so element 0 is the text before the first show and s[n] is the n-th
 * shown screen. StoreTests runs in-process instead and lets its own code approve purchases, so
 * paid outcomes can be checked there.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

// Shops, rewarded ads, interstitials and the store, through the real start (the store answers unpaid there).
[Collection("server")]
public class ShopTests
{
	readonly ServerFixture m_server;
	public ShopTests(ServerFixture server) { m_server = server; }

	// A new player, with saved settings (PlayerPrefs keys) when given.
	GameSession Session(string prefs = null)
	{
		GameSession game = new GameSession(m_server);
		// Written before Run, this file seeds saved settings as JSON keyed by PlayerPrefs names.
		if (prefs != null) File.WriteAllText(Path.Combine(game.DataPath, "playerprefs.json"), prefs);
		return game;
	}

	static JObject Prefs(GameSession game) { return JObject.Parse(File.ReadAllText(Path.Combine(game.DataPath, "playerprefs.json"))); }

	[Fact]
	public void LivesShopGivesTenLivesAfterAnAdAndFiveSevenAndTenFromItsButtons()
	{
		// Lives start at 5; the ad adds ten (15), and the three buttons add 5 + 7 + 10 = 22,
		// giving 37.
		string[] s = Session().Run("wait 2", "click Lives", "show", "click NeedMoreLife/Free", "show", "click AdsPopupShop/Ok", "show",
			"click Buy5", "click Buy7", "click Buy10", "show").Split("--- screen");
		Assert.Contains("NeedMoreLife/Lives: x5\n", s[1]);
		Assert.Contains("AdsPopupShop/Header: GET FREE LIVES\n", s[2]);
		Assert.Contains("NeedMoreLife/Lives: x15\n", s[3]);
		Assert.Contains("NeedMoreLife/Lives: x37\n", s[4]);
		Assert.Contains("TopbarController/Lives/Text: 37\n", s[4]);
	}

	[Fact]
	public void DiamondShopGivesTwentyAfterAnAdShowsStorePricesAndAnUnpaidPurchaseChangesNothing()
	{
		GameSession game = Session();
		// Diamonds start at 20 and the ad adds 20 (40); both purchases go unpaid, so the total
		// stays 40.
		string[] s = game.Run("wait 2", "click Diamonds", "show", "click DiamondShop/Free", "show", "click AdsPopupShop/Ok",
			"click Buy200", "click Buy400", "show").Split("--- screen");
		Assert.Contains("DiamondShop/Diamonds: x20\n", s[1]);
		// The price pattern only needs a dollar sign and a digit, so any store price passes.
		Assert.Matches(@"DiamondShop/Buy200/Price: \$\d", s[1]);
		Assert.Matches(@"DiamondShop/Buy400/Price: \$\d", s[1]);
		Assert.Contains("AdsPopupShop/Header: GET FREE DIAMONDS\n", s[2]);
		Assert.Contains("DiamondShop/Diamonds: x40\n", s[3]);
		Assert.Contains("TopbarController/Diamonds/Text: 40\n", s[3]);
		// The character class matches both diamond_200 and diamond_400, one unpaid line each.
		Assert.Equal(2, Regex.Matches(game.Log.ToString(), @"diamond_[24]00: unpaid").Count);
	}

	[Fact]
	public void EachRewardedAdGrantsOnceOnEveryScreenAfterTheMenuWasLeftAndCameBack()
	{
		// Each pass starts a quick play, pauses, quits and confirms; three passes plus the later
		// PlayButton make the four plays.
		string[] quit = { "click QuickStart", "wait 1", "click Pause", "click IngameMenu/Quit", "click CommonPopup/Ok", "wait 1" };
		GameSession game = Session();
		// Diamonds climb by 20 per ad: 40 after the home panel, 60 after the mode panel, 80 on the
		// result and 100 after the diamond shop.
		string[] s = game.Run(new[] { "wait 2" }.Concat(quit).Concat(quit).Concat(quit).Concat(new[] { "click HomePanel/FreeDiamonds", "show", "click AdsPopupShop/Ok",
			"click Tabs/Mode", "click ModePanel/FreeDiamonds", "click AdsPopupShop/Ok", "show", "click QuickStart", "wait 1", "click PlayButton", "wait 8",
			"click Popup/Cancel", "wait 1", "click ResultView/FreeDiamonds", "click AdsPopupShop/Ok", "show", "click Lives", "click NeedMoreLife/Free",
			"click AdsPopupShop/Ok", "click Diamonds", "click DiamondShop/Free", "click AdsPopupShop/Ok", "show" }).ToArray()).Split("--- screen");
		Assert.Contains("HomePanel/AdsPopupShop/Header: GET FREE DIAMONDS\n", s[1]);
		Assert.Contains("TopbarController/Diamonds/Text: 60\n", s[2]);
		Assert.Contains("ResultView/TopbarController/Diamonds/Text: 80\n", s[3]);
		// Four plays took four lives of five; the result's shops grant ten lives and twenty diamonds.
		Assert.Contains("NeedMoreLife/Lives: x11\n", s[4]);
		Assert.Contains("DiamondShop/Diamonds: x100\n", s[4]);
		// The comma ends the number, so a saved 1000 would not match 100.
		Assert.Contains("\"m_ruby\":100,", Prefs(game)["DataInfo"].ToString());
	}

	[Fact]
	public void RemoveAdsHidesTheBannerAndStopsInterstitialsButRewardedAdsStay()
	{
		// Interval and free count are zero so that, without remove-ads, the result screen would be
		// due an interstitial.
		GameSession game = Session("{\"IsRemoveAds\":1,\"AdInterInterval\":0,\"AdInterFree\":0}");
		string screen = game.Run("wait 2", "click QuickStart", "wait 1", "click PlayButton", "wait 8", "click Popup/Cancel", "wait 1",
			"click ResultView/FreeDiamonds", "click AdsPopupShop/Ok", "show");
		string log = game.Log.ToString();
		// Reaching the result scene makes the missing interstitial meaningful rather than a run
		// that stopped early.
		Assert.Contains("Scene Result", log);
		Assert.Contains("ZENNOREL - HIDE BANNER AD IRONSRC", log);
		Assert.DoesNotContain("SHOW BANNER AD", log);
		Assert.DoesNotContain("SHOW INTER AD", log);
		// The rewarded ad still pays: 20 + 20 = 40.
		Assert.Contains("Diamonds/Text: 40\n", screen);
	}

	[Fact]
	public void RewardedAdsFollowTheSavedAdPriority()
	{
		// Each priority gets a fresh session; the assertions map 0 to AppLovin, 2 to IronSource
		// and 3 to Unity Ads.
		Func<int, (string log, string screen, JObject prefs)> ad = priority =>
		{
			GameSession game = Session("{\"AdPriority\":" + priority + "}");
			string screen = game.Run("wait 2", "click HomePanel/FreeDiamonds", "click AdsPopupShop/Ok", "show");
			return (game.Log.ToString(), screen, Prefs(game));
		};
		var applovin = ad(0);
		Assert.Contains("ZENNOREL - SHOW REWARD AD START APPLOVIN", applovin.log);
		Assert.Contains("Banner shown (AppLovin)", applovin.log);
		Assert.Contains("Diamonds/Text: 40\n", applovin.screen);
		// A single rewarded view is saved as one in AdTotalView.
		Assert.Equal(1, (int)applovin.prefs["AdTotalView"]);
		var ironSource = ad(2);
		Assert.Contains("ZENNOREL - SHOW REWARD AD START IRONSRC", ironSource.log);
		Assert.Contains("Diamonds/Text: 40\n", ironSource.screen);
		var all = ad(3);
		Assert.Contains("ZENNOREL - SHOW REWARD AD START UNITY", all.log);
		Assert.Contains("Diamonds/Text: 40\n", all.screen);
		Assert.Equal(1, (int)all.prefs["AdTotalView"]);
	}

	[Fact]
	public void TheResultScreenShowsAnInterstitialAfterARefusedOneAndNotAgainWithinAMinuteAndTheBannerFollowsTheSetting()
	{
		GameSession game = Session("{\"AdShowBanner\":0}");
		string[] play = { "wait 1", "click PlayButton", "wait 4", "click Popup/Cancel", "wait 1" };
		game.Run(new[] { "wait 2", "click QuickStart" }.Concat(play).Append("click Retry").Concat(play).Append("click Retry").Concat(play).ToArray());
		string log = game.Log.ToString();
		// The log is cut at each result scene, the text before the first is dropped, and each
		// piece ends at the next scene, so every element holds one result visit's log.
		string[] results = log.Split("Scene Result").Skip(1).Select(r => r.Split("Scene ")[0]).ToArray();
		// Three results: the first shows no interstitial, the second does, and the third falls
		// within a minute of the second.
		Assert.Equal(new[] { false, true, false }, results.Select(r => r.Contains("SHOW INTER AD START")));
		Assert.Contains("ZENNOREL - HIDE BANNER AD IRONSRC", log);
		Assert.DoesNotContain("ZENNOREL - SHOW BANNER AD", log);
	}

	[Fact]
	public void TheIntervalSinceTheSavedLastInterstitialHoldsInAnyTimeZone()
	{
		// Shown two minutes ago, on a phone nine hours ahead of UTC.
		GameSession game = Session("{\"AdInterFree\":0,\"AdInterLastShow\":\"" + DateTime.UtcNow.AddMinutes(-2).ToFileTimeUtc() + "\"}");
		game.Env["TZ"] = "Asia/Tokyo";
		game.Run("wait 2", "click QuickStart", "wait 1", "click PlayButton", "wait 4", "click Popup/Cancel", "wait 1");
		Assert.Contains("Scene Result", game.Log.ToString());
		Assert.Contains("SHOW INTER AD START", game.Log.ToString());
	}

	[Fact]
	public void RemoveAdsUnpaidChangesNothing()
	{
		GameSession game = Session();
		game.Env["GAME_DEBUG_BUILD"] = "1";
		string screen = game.Run("wait 2", "click Tabs/Option", "click ReshowAds", "click OptionPanel/RemoveAds", "click RemoveAdsPopup/Buy", "show");
		Assert.Contains("no_ads: unpaid", game.Log.ToString());
		// The Buy button and the RemoveAds option are still listed, and the saved flag stays 0.
		Assert.Contains("RemoveAdsPopup/Buy [button]", screen);
		Assert.Contains("OptionPanel/RemoveAds [button]", screen);
		Assert.Equal(0, (int)Prefs(game)["IsRemoveAds"]);
	}
}

// Purchases approved by the test's own code, ads and the store in-process through the engine stand-in.
[Collection("engine")]
public class StoreTests
{
	/// <summary>
	/// xUnit builds a new instance per test, so the profile check and store setup run before every
	/// test.
	/// </summary>
	public StoreTests()
	{
		if (LocalPlayerProfile.Instance is null) new GameObject("LocalPlayerProfile").AddComponent<LocalPlayerProfile>();
		IAPManager.Instance.Init();
	}

	static void Click(Component root, string path)
	{
		Button button = root.transform.Find(path).GetComponent<Button>();
		// Unlike the Click in ServiceTests, a hidden button fails the test instead of being
		// clicked.
		Assert.True(button.gameObject.activeInHierarchy, path + " is hidden");
		button.onClick.Invoke();
	}

	[Fact]
	public void ApprovedPurchasesAddDiamondsRemoveAdsAndSetPremiumAndTheHomeListDropsItsPrices()
	{
		LocalPlayerProfile profile = LocalPlayerProfile.Instance;
		// The shop sits under menu, so menu.GetComponentInChildren also finds the RemoveAds popup
		// the options open.
		Transform menu = new GameObject("Menu").transform, body = new GameObject("Body").transform;
		body.SetParent(menu, false);
		HomePanel home = UIHelper.Instance.New<HomePanel>(body);
		OptionPanel options = UIHelper.Instance.New<OptionPanel>(body);
		DiamondShop shop = UIHelper.Instance.New<DiamondShop>(menu);
		// One frame lets the new panels start before their price labels are counted.
		Runtime.Frame();
		Func<int> prices = () => home.GetComponentsInChildren<MusicInfoEntry>().Count(e => e.transform.Find("PlayButton/Price").gameObject.activeInHierarchy);
		Assert.NotEqual(0, prices());
		int ruby = profile.ruby;

		UnityPurchasing.approvePurchases = true;
		try
		{
			Click(shop, "Buy200");
			Click(shop, "Buy400");
			options.OnReshowAds_Clicked();
			Click(options, "RemoveAds");
			Click(menu.GetComponentInChildren<RemoveAdsPopup>(), "Buy");
			options.OnGetPremium_Clicked();
		}
		finally { UnityPurchasing.approvePurchases = false; }

		// The two packs add 200 + 400 = 600 diamonds.
		Assert.Equal(ruby + 600, profile.ruby);
		Assert.True(profile.IsRemoveAds);
		Assert.Null(menu.GetComponentInChildren<RemoveAdsPopup>());
		Assert.False(options.transform.Find("RemoveAds").gameObject.activeSelf);
		Assert.True(profile.IsPremium);
		// Premium hides the price on every home list entry.
		Assert.Equal(0, prices());

		UnityEngine.Object.Destroy(menu.gameObject);
		Runtime.Frame();
		// ClearPrefs leaves IsPremium, so it is deleted by hand before the profile reloads.
		LocalPlayerProfile.ClearPrefs();
		PlayerPrefs.DeleteKey("IsPremium");
		profile.Reset();
	}

	[Fact]
	public void ARewardedAdAskedForWhileOneIsShowingIsNotShown()
	{
		GameObject go = new GameObject("AdsManager");
		// Inactive so Awake does not run; InitAds is called by the test instead.
		go.SetActive(false);
		AdsManager ads = go.AddComponent<AdsManager>();
		ads.InitAds();
		int viewed = LocalPlayerProfile.Instance.AdTotalView, rewards = 0;
		// The first reward asks for another ad while the first is still showing.
		AdsManager.OnRewardAds again = ok => { if (rewards++ == 0) ads.ShowRewardedAds(); };
		ads.onRewardAds += again;
		// The first call's reward asks again while showing, which is refused; the second call
		// shows. That gives two rewards and two views.
		string log = EngineCollection.Log(() => { ads.ShowRewardedAds(); ads.ShowRewardedAds(); });
		ads.onRewardAds -= again;
		UnityEngine.Object.Destroy(go);
		Runtime.Frame();

		Assert.Equal(2, rewards);
		Assert.Equal(viewed + 2, LocalPlayerProfile.Instance.AdTotalView);
		Assert.Equal(2, Regex.Matches(log, "UnityAds ad shown: rewardedVideo").Count);
	}

	[Fact]
	public void AnIronSourceVideoClosedBeforeItsRewardOrNotReadyLetsTheNextOneShow()
	{
		GameObject go = new GameObject("AdsManager");
		go.SetActive(false);
		AdsManager ads = go.AddComponent<AdsManager>();
		ads.InitAds();
		Runtime.Frame();
		AdsManager.AdsDisplayType type = AdsManager.m_iAdsType;
		AdsManager.m_iAdsType = AdsManager.AdsDisplayType.IRONSRC;
		int rewards = 0;
		AdsManager.OnRewardAds count = ok => rewards++;
		ads.onRewardAds += count;
		// The SDK's reward event and its video's readiness, switched off as a user closing early or no fill would.
		FieldInfo rewarded = typeof(IronSourceEvents).GetField("onRewardedVideoAdRewardedEvent", BindingFlags.NonPublic | BindingFlags.Static);
		FieldInfo ready = typeof(IronSource).GetField("m_initialized", BindingFlags.NonPublic | BindingFlags.Instance);
		object handlers = rewarded.GetValue(null);
		try
		{
			// With no reward handlers, the first video pays nothing; restoring them lets the next
			// one pay, so rewards is 1.
			rewarded.SetValue(null, null);
			ads.ShowRewardedAds();
			rewarded.SetValue(null, handlers);
			ads.ShowRewardedAds();
			Assert.Equal(1, rewards);
			// With readiness false nothing is shown or paid; once it is back, the next video pays,
			// bringing rewards to 2.
			ready.SetValue(IronSource.Agent, false);
			ads.ShowRewardedAds();
			ready.SetValue(IronSource.Agent, true);
			ads.ShowRewardedAds();
			Assert.Equal(2, rewards);
		}
		finally
		{
			// The finally restores every static and SDK field so later tests see the usual ad
			// setup.
			rewarded.SetValue(null, handlers);
			ready.SetValue(IronSource.Agent, true);
			AdsManager.m_iAdsType = type;
			ads.onRewardAds -= count;
			UnityEngine.Object.Destroy(go);
			Runtime.Frame();
		}
	}

	[Fact]
	public void RestoringPurchasesReportsNothingToRestoreOnThisPlatform()
	{
		// RestorePurchases is passed as the logged action; on this platform it only logs the
		// refusal.
		string log = EngineCollection.Log(IAPManager.Instance.RestorePurchases);
		Assert.Contains("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform, log);
	}
}
