using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using Facebook.Unity;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

// Facebook sign-in, the profile sync and the leaderboards, through the real start. The graph signs in one user
// (the seed's "me", 10001): tests that need its server state from scratch run a server of their own.
[Collection("server")]
public class FacebookTests
{
	readonly ServerFixture m_server;
	public FacebookTests(ServerFixture server) { m_server = server; }

	static HttpClient Http(int port) { return new HttpClient(new HttpClientHandler { Proxy = new WebProxy("http://127.0.0.1:" + port) }); }

	// A game API call as the game makes it, with form fields "key=value".
	static JObject Api(int port, string name, params string[] fields)
	{
		using (HttpClient http = Http(port))
			return JObject.Parse(http.PostAsync("http://api01.example/api/" + name,
				new FormUrlEncodedContent(fields.Select(f => f.Split('=', 2)).ToDictionary(kv => kv[0], kv => kv[1]))).Result.Content.ReadAsStringAsync().Result);
	}

	public static JObject Graph(int port, string path) { using (HttpClient http = Http(port)) return JObject.Parse(http.GetStringAsync("http://graph.example/" + path).Result); }

	static string Me(int port, string what = "getUserInfo") { return Api(port, what, "userID=10001", "songID=first_snow")["data"].ToString(Formatting.None).Replace('"', '\''); }

	// A player with a saved profile (LocalPlayerProfile's PlayerPrefs keys); best scores as "song=score;...".
	static GameSession Saved(int port, int level, int diamonds, string[] owned, string best, params (string, int)[] flags)
	{
		GameSession game = new GameSession(port);
		Dictionary<string, object> prefs = flags.ToDictionary(f => f.Item1, f => (object)f.Item2);
		prefs["DataInfo"] = JsonConvert.SerializeObject(new { m_ruby = diamonds, m_level = level - 1 });
		prefs["OwnedMusics"] = JsonConvert.SerializeObject(owned);
		prefs["PlayHistories"] = JsonConvert.SerializeObject(best.Split(';').Select(b => b.Split('=')).ToDictionary(b => b[0], b => new { m_score = int.Parse(b[1]) }));
		File.WriteAllText(Path.Combine(game.DataPath, "playerprefs.json"), JsonConvert.SerializeObject(prefs));
		return game;
	}

	// The board's rows on screen, "rank name level score", marked when a row has no picture.
	static string[] Rows(string screen)
	{
		return screen.Split("Entry @").Skip(1).Select(row => string.Join(" ", Regex.Matches(row, @"/(?:Rank|Name|Level|Score) @\S+ \S+: (?:Level )?(.*)")
			.Select(m => m.Groups[1].Value)) + (row.Contains("[picture]") ? "" : " (no picture)")).ToArray();
	}

	static string Seconds(int frames) { return (frames / 60.0).ToString(CultureInfo.InvariantCulture); }

	static IEnumerable<string> Others(int rank, int score, int count) { return Enumerable.Range(0, count).Select(i => (rank + i) + "  1 " + (score - 10 * i)); }

	[Fact]
	public void SigningInOnTheResultShowsTheNameAndPictureThereAndOnTheHomePanelOnlyAfterwardsAndLoadsTheFriends()
	{
		GameSession game = new GameSession(m_server);
		string[] s = game.Run("wait 2", "show HomePanel", "click QuickStart", "wait 1", "click PlayButton", "wait 8", "click Popup/Cancel", "wait 1",
			"show ResultView", "click ResultView/Facebook", "wait 1", "show ResultView", "click Back", "wait 1", "show HomePanel").Split("--- screen");

		Assert.Contains("HomePanel/Facebook @(0, 0) [button]", s[1]);
		Assert.Contains("ResultView/Facebook @(0, 0) [button]", s[2]);
		// Hidden until signed in; the home quest row shows only its active marker.
		Assert.DoesNotContain("FacebookLoggedIn", s[1] + s[2]);
		Assert.Contains("HomePanel/DailyQuest/Active @", s[1]);
		Assert.DoesNotContain("DailyQuest/Locked", s[1]);
		Assert.DoesNotContain("DailyQuest/ReadyToClaim", s[1]);
		Assert.DoesNotContain("/Facebook @", s[3] + s[4]);
		foreach (string screen in new[] { s[3], s[4] })
		{
			Assert.Contains("FacebookLoggedIn/Name @(0, 0): Sam Taylor\n", screen);
			Assert.Contains("FacebookLoggedIn/Picture @(0, 0) [picture]\n", screen);
		}
		Assert.Matches("GetFriendsCallback\n.*10002.*Alex Chen.*10003.*Maria Lopez.*10004.*Jordan Lee", game.Log.ToString());
	}

	[Fact]
	public void APlayerWhoSignedInIsSignedInAtOnceAfterARestart()
	{
		GameSession game = new GameSession(m_server);
		game.Run("wait 2", "click HomePanel/Facebook", "wait 1");
		Assert.Contains("FacebookLoggedIn/Name @(0, 0): Sam Taylor\n", game.Run("wait 2", "show HomePanel"));
		Assert.Contains("FB Logged in when init", game.Log.ToString());
	}

	[Fact]
	public void SigningInSendsANewPlayersProfileAndMergesAKnownOneBothWays()
	{
		using (ServerFixture server = new ServerFixture())
		{
			Saved(server.Port, 4, 55, new[] { "Copper Rain" }, "First Snow=700;Paper Lanterns=300", ("IsRemoveAds", 1), ("IsPremium", 1)).Run("wait 2", "click HomePanel/Facebook", "wait 1");
			Assert.Equal("{'name':'Sam Taylor','level':4,'total_score':1000,'remove_ads':true,'is_premium':true,'diamond':55}", Me(server.Port));
			Assert.Equal("700", Me(server.Port, "getUserScore"));
			Assert.Equal("{'copper_rain':true}", Me(server.Port, "getListOwnedMusic"));
		}
		using (ServerFixture server = new ServerFixture())
		{
			Api(server.Port, "updateUserInfo", "userID=10001", "name=Old", "level=2", "diamond=90", "is_premium=1");
			Api(server.Port, "updateListScore", "userID=10001", "scoreList[]=quiet_harbor:500");
			Api(server.Port, "updateListOwnedMusic", "userID=10001", "musicList[]=copper_rain");
			string[] s = Saved(server.Port, 5, 30, new[] { "Velvet Engine" }, "First Snow=700", ("IsRemoveAds", 1))
				.Run("wait 2", "show HomePanel/Songs", "click HomePanel/Facebook", "wait 1", "show HomePanel/Songs", "show TopbarController").Split("--- screen");
			// The name, higher level and remove-ads go to the server, its diamonds and premium come back; songs both ways; scores stay.
			Assert.Equal("{'name':'Sam Taylor','level':5,'total_score':500,'remove_ads':true,'is_premium':true,'diamond':90}", Me(server.Port));
			Assert.Equal("{'copper_rain':true,'velvet_engine':true}", Me(server.Port, "getListOwnedMusic"));
			Assert.Contains("Price/Text @(0, 0): x20", s[1]);
			Assert.DoesNotContain("Price", s[2]);
			Assert.Contains("Level/Text @(0, 0): 5\n", s[3]);
			Assert.Contains("Diamonds/Text @(0, 0): 90\n", s[3]);
		}
	}

	[Fact]
	public void TheResultScreensRankButtonOpensTheBoard()
	{
		string screen = new GameSession(m_server).Run("wait 2", "click QuickStart", "wait 1", "click PlayButton", "wait 8", "click Popup/Cancel", "wait 1",
			"click TopbarController/Rank", "wait 1", "show ResultView/FBLeaderboard/Tabs");
		Assert.Contains("FBLeaderboard/Tabs/Friends/Image", screen);
	}

	[Fact]
	public void TheBoardsShowFriendsAndEveryoneByLevelOnTheMenuAndAroundTheScoreOnTheResult()
	{
		using (ServerFixture server = new ServerFixture())
		{
			// First Snow: 12 more players above the player's best (1000) and 12 below.
			for (int i = 0; i < 12; i++)
				foreach (int score in new[] { 1005 + 10 * i, 995 - 10 * i })
					Api(server.Port, "updateUserScore", "userID=p" + score, "songID=first_snow", "userScore=" + score);
			string[] s = Saved(server.Port, 1, 20, new string[0], "First Snow=1000").Run("wait 2", "click HomePanel/Facebook", "wait 1", "click HomePanel/Leaderboard", "wait 1",
				"show FBLeaderboard", "click Tabs/Global", "wait 1", "show FBLeaderboard", "key Escape", "show FBLeaderboard", "click TopbarController/Rank", "wait 1",
				"show FBLeaderboard/Tabs", "key Escape", "click HomePanel/Songs/MusicInfoEntry/PlayButton", "wait 1", "click PlayButton", "wait 8",
				"click Popup/Cancel", "wait 1", "click ResultView/Leaderboard", "wait 1", "show FBLeaderboard", "click Tabs/Global", "wait 1", "show FBLeaderboard").Split("--- screen");

			// Menu: friends and the player, then the top 20, by level, then total score.
			Assert.Equal(new[] { "1 Alex Chen 6 4170", "2 Maria Lopez 4 2300", "3 Jordan Lee 2 640", "4 Sam Taylor 1 1000" }, Rows(s[1]));
			Assert.Equal(new[] { "1 Priya Nair 9 7700", "2 Alex Chen 6 4170", "3 Yuki Sato 6 1860", "4 Maria Lopez 4 2300", "5 Tom Becker 3 410", "6 Jordan Lee 2 640" }
				.Concat(Others(7, 1115, 12)).Append("19 Sam Taylor 1 1000").Append("20  1 995"), Rows(s[2]));
			// The back key hides the board; the top bar's rank button shows it again.
			Assert.Equal(" FBLeaderboard\n", s[3]);
			Assert.Contains("Tabs/Friends/Image", s[4]);
			// Result: the song's boards, friends by score, everyone 10 rows either side of the player.
			Assert.Equal(new[] { "1 Alex Chen 6 1850", "2 Maria Lopez 4 1320", "3 Sam Taylor 1 1000", "4 Jordan Lee 2 640" }, Rows(s[5]));
			Assert.Equal(Others(7, 1095, 10).Append("17 Sam Taylor 1 1000").Concat(Others(18, 995, 10)), Rows(s[6]));
		}
	}

	[Fact]
	public void WhileSignedInTheResultReportsTheSongScoreAndKeepsTheTotalAndDiamondAndLevelChangesReachTheServer()
	{
		// The signed-in user's state on the shared server, set first: level 1, 20 diamonds, no First Snow score.
		Api(m_server.Port, "updateUserInfo", "userID=10001", "level=1", "diamond=20");
		Api(m_server.Port, "updateUserScore", "userID=10001", "songID=first_snow", "userScore=0", "allowLower=1");
		GameSession game = new GameSession(m_server);
		game.Env["GAME_DEBUG_BUILD"] = "1";
		using Live p = new Live(game);

		// A debug build's level button gives 99 exp: level 2 and its 2 diamonds.
		p.Step("wait 2", "click HomePanel/Facebook", "wait 1", "click TopbarController/Level");
		Assert.Contains("'level':2,", Me(m_server.Port));
		Assert.Contains("'diamond':22}", Me(m_server.Port));

		// The first tile hit at its frame (960 px a second above the hit line), the rest missed.
		var tiles = Regex.Matches(p.Step("click QuickStart", "wait 1", "show Lanes"), @"Lane(\d)/TileEntry/Tile @\(0, ([\d.]+)\)\n(\S+LongNode)?")
			.Select(m => (Frame: (int)Math.Ceiling(double.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture) / 16 + 0.5), Lane: m.Groups[1].Value, Long: m.Groups[3].Success)).OrderBy(t => t.Frame).ToList();
		string touch = tiles[0].Long ? "hold " + tiles[0].Lane + " " + Seconds(tiles[1].Frame - tiles[0].Frame - 2) : "tap " + tiles[0].Lane;
		string result = p.Step("click PlayButton", "wait " + Seconds(tiles[0].Frame - 1), touch, "wait 8", "click Popup/Cancel", "wait 3", "show ResultView/Score");
		string score = Regex.Match(result, @"ResultView/Score @\S+ \S+: (\d+)").Groups[1].Value;
		Assert.NotEqual("0", score);
		Assert.Equal(score, Me(m_server.Port, "getUserScore"));

		// The friends board shows the player's total as the server answered it.
		string total = Regex.Match(Me(m_server.Port), @"'total_score':(\d+)").Groups[1].Value;
		Assert.Contains(Rows(p.Step("click Back", "wait 1", "click HomePanel/Leaderboard", "wait 1", "show FBLeaderboard")), r => r.EndsWith(" Sam Taylor 2 " + total));
	}
}

// FBHelper's score calls, which no screen reaches, in-process against a graph of their own.
[Collection("engine")]
public class FacebookScoreTests
{
	[Fact]
	public void PostScoreAsksForPublishingGetMyScoreRaisesItToLevelPlusOneAndFriendScoresComeWithPictures()
	{
		using (ServerFixture server = new ServerFixture())
		{
			// The engine's web client takes its proxy from http_proxy when it first sends.
			string proxy = Environment.GetEnvironmentVariable("http_proxy");
			Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + server.Port);
			// A profile at level 5 (level 4 counted from 0).
			if (LocalPlayerProfile.Instance is null) new GameObject("LocalPlayerProfile").AddComponent<LocalPlayerProfile>();
			string saved = PlayerPrefs.GetString("DataInfo", null);
			PlayerPrefs.SetString("DataInfo", "{\"m_level\":4}");
			LocalPlayerProfile.Instance.Reset();
			FBHelper.Init();

			bool sent = false;
			FBHelper.PostScore(3, () => sent = true);
			Assert.True(sent);
			Assert.Contains("publish_actions", AccessToken.CurrentAccessToken.Permissions);
			Assert.Equal(3, FBProfileData.Instance.Score);
			FBHelper.GetMyScore();
			Assert.Equal(5, FBProfileData.Instance.Score);
			Assert.Equal(5, (int)FacebookTests.Graph(server.Port, "me/scores")["data"][0]["score"]);

			int done = 0;
			FBHelper.GetLeaderboardCallback = () => done++;
			FBHelper.GetFriendScores();
			FBHelper.GetLeaderboardCallback = null;
			// The seed's friends have their levels as scores.
			Assert.Equal(new[] { "Alex Chen:6", "Sam Taylor:5", "Maria Lopez:4", "Jordan Lee:2" }, FBLeaderboardData.UserList.Select(u => u.Name + ":" + u.Score));
			Assert.True(FBLeaderboardData.UserList.All(u => FBLeaderboardData.getPicture(u.Id) != null));
			Assert.Equal(1, done);

			if (saved == null) PlayerPrefs.DeleteKey("DataInfo"); else PlayerPrefs.SetString("DataInfo", saved);
			LocalPlayerProfile.Instance.Reset();
			Environment.SetEnvironmentVariable("http_proxy", proxy);
		}
	}
}

// The friend boards built in-process from the server's answer.
[Collection("engine")]
public class FriendBoardTests
{
	[Fact]
	public void FriendBoardsLoadedBeforeTheProfileLeaveThePlayerOut()
	{
		string id = FBProfileData.Instance.ID;
		FBProfileData.Instance.ID = string.Empty;
		JObject friends = JObject.Parse("{'f2': {'name': 'Alex Chen', 'level': 6, 'score': 1850}, 'f4': {'name': 'Jordan Lee', 'level': 2, 'score': 640}}");
		// Pictures already had, so no graph request is made.
		foreach (string f in new[] { "f2", "f4" }) FBLeaderboardData.addPicture(f, new Texture2D(1, 1));
		Func<string> names = () => string.Join(", ", LeaderboardData.Instance.UserList.Select(e => e.Name));
		try
		{
			LeaderboardData.Instance.LoadData_General_FB(friends);
			Assert.Equal("Alex Chen, Jordan Lee", names());
			LeaderboardData.Instance.LoadData_Song_FB(friends, 1000);
			Assert.Equal("Alex Chen, Jordan Lee", names());
		}
		finally { FBProfileData.Instance.ID = id; }
	}
}
