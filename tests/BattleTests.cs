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
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

// Online battles through the real start; the three other players join and play through the server's API.
// The lobby measures its countdown with the real clock from the last join (the player runs frames faster
// than that), so tests let real time pass.
[Collection("server")]
public class BattleTests
{
	readonly int m_port;
	readonly HttpClient m_http;
	readonly string[] m_others = new string[3];
	string m_battle;

	public BattleTests(ServerFixture server)
	{
		m_port = server.Port;
		m_http = new HttpClient(new HttpClientHandler { Proxy = new WebProxy("http://127.0.0.1:" + server.Port) });
	}

	JObject Api(string name, params string[] fields)
	{
		FormUrlEncodedContent form = new FormUrlEncodedContent(fields.Select(f => f.Split('=', 2)).Select(kv => new KeyValuePair<string, string>(kv[0], kv[1])));
		return JObject.Parse(m_http.PostAsync("http://api01.example/api/" + name, form).Result.Content.ReadAsStringAsync().Result);
	}

	JObject Join(string id) { return (JObject)Api("findBattle", "playerId=" + id, "fullName=User_" + id[^4..], "imgUrl=")["data"]; }

	// A battle of its own with `others` others: an earlier one may still be open, so join until a join opens one.
	void Fresh(int others)
	{
		JObject data;
		do data = Join(m_others[0] = Guid.NewGuid().ToString("N")); while (data["players"].Count() > 1);
		m_battle = (string)data["battleId"];
		for (int i = 1; i < others; i++) Join(m_others[i] = Guid.NewGuid().ToString("N"));
	}

	JObject Status(string id, int ready = 1) { return (JObject)Api("getBattleStatus", "playerId=" + id, "battleId=" + m_battle, "dataReady=" + ready)["data"]; }
	void Score(string id, int score, int finish = 0) { Api("updateBattleScore", "playerId=" + id, "battleId=" + m_battle, "newScore=" + score, "isFinish=" + finish); }
	static JObject Prefs(GameSession game) { return JObject.Parse(File.ReadAllText(Path.Combine(game.DataPath, "playerprefs.json"))); }


	string Lobby(Live p, int others = 3)
	{
		Fresh(others);
		return p.Step("wait 2", "click Tabs/Mode", "click Battle", "wait 1", "show BattleLobbyPopup");
	}

	// Four players: 5 s from the player's join, three: 10 s; the others are ready; returns the first screen of the battle.
	string ToBattle(Live p, int others = 3)
	{
		Lobby(p, others);
		foreach (string id in m_others.Take(others)) Status(id);
		Thread.Sleep(others == 3 ? 3000 : 8000);
		string s;
		for (int n = 0; !(s = p.Step("wait 0.25", "show")).Contains("GameplayView [view]"); n++) Assert.True(n < 60, "no battle");
		return s;
	}

	// A hit on the first tile to come (960 px a second above the line): how long to wait, and the touch (a long one held
	// until just before the next tile).
	static (string Wait, string Touch) Hit(string lanes)
	{
		Func<Match, float> y = m => float.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture) / 960;
		List<Match> tiles = Regex.Matches(lanes, @"Lane(\d)/TileEntry/Tile @\(0, ([\d.]+)\)\n(\S+LongNode @)?").OrderBy(y).ToList();
		string lane = tiles[0].Groups[1].Value;
		return ((y(tiles[0]) + 0.05f).ToString(CultureInfo.InvariantCulture),
			tiles[0].Groups[3].Success ? $"hold {lane} {(y(tiles[1]) - y(tiles[0]) - 0.1f).ToString(CultureInfo.InvariantCulture)}" : "tap " + lane);
	}

	// Plays on until a missed tile opens the result.
	static void ToResult(Live p)
	{
		for (int n = 0; !p.Step("wait 0.25", "show").Contains("BattleResultView [view]"); n++) Assert.True(n < 40, "no result");
	}

	// The result's four slots: "name score rank Avatar [Reward]", scores not final in yellow.
	const string Yellow = " [colour 1 0.92 0.02]";
	static string Rows(string s)
	{
		return string.Join(" | ", Enumerable.Range(1, 4).Select(i =>
			string.Join(" ", Regex.Matches(s, $@"Player{i}/(\w+) @\(0, 0\)(?:: ([^\n]*))?").Select(m => m.Groups[2].Success ? m.Groups[2].Value : m.Groups[1].Value))));
	}

	// A perfect hit (2), whose answer carries the others' scores, then the result's first rows.
	static string HitToResult(Live p)
	{
		var hit = Hit(p.Step("wait 3", "show Lanes"));
		p.Step("wait " + hit.Wait, hit.Touch);
		return Rows(p.Step("click Battle/Resume", "wait 1", "show BattleResultView"));
	}

	[Fact]
	public void TheOnlineIdIsKeptAcrossRestarts()
	{
		GameSession game = new GameSession(m_port);
		game.Run("wait 2");
		JObject prefs = Prefs(game);
		Assert.Equal(Api("signinAnonymous", "localId=" + prefs["LocalId"])["data"]["onlineId"], prefs["OnlineId"]);
		game.Run("wait 2");
		Assert.Equal(prefs["LocalId"] + " " + prefs["OnlineId"], Prefs(game)["LocalId"] + " " + Prefs(game)["OnlineId"]);
	}

	[Fact]
	public void TheLobbyShowsThePlayersCountsDownFromTheLastJoinAndStartsWhenAllAreReady()
	{
		GameSession game = new GameSession(m_port);
		using (Live p = new Live(game))
		{
			string s = Lobby(p);
			for (int i = 0; i < 3; i++) Assert.Contains($"Player{i + 1}/Name @(0, 0): User_{m_others[i][^4..]}\n", s);
			Assert.Contains("Player4/Name @(0, 0): You\n", s);
			// Four players: 5 s from the player's join, a second gone.
			Assert.Matches(@"Init/Countdown @\(0, 0\): Battle will start in [34]\n", s);
			Assert.Equal("User_" + ((string)Prefs(game)["LocalId"])[^4..], Status(m_others[2], 0)["players"][3]["fullName"]);

			Status(m_others[0]);
			Status(m_others[1]);
			Thread.Sleep(3000);
			// Counted down: waiting, the song loaded and reported ready; one other not ready holds the start.
			s = p.Step("wait 7", "show BattleLobbyPopup");
			Assert.Contains("BattleLobbyPopup/Waiting @", s);
			Assert.DoesNotContain("Init", s);
			Assert.Equal("124", string.Concat(Regex.Matches(s, @"Player(\d)/Ready @").Select(m => m.Groups[1].Value)));
			Status(m_others[2]);
			Assert.Contains("GameplayView [view]", p.Step("wait 3.5", "show"));
		}
		// Back after leaving the battle unfinished: the server refuses, the lobby closes with its error.
		string r = game.Run("wait 2", "click Tabs/Mode", "click Battle", "wait 1", "show");
		Assert.Contains("CommonPopup/Header: ERROR\n", r);
		Assert.Contains("CommonPopup/Message: You are already in a battle\n", r);
		Assert.DoesNotContain("BattleLobbyPopup", r);
	}

	[Fact]
	public void AJoinThatFailsClosesTheLobbyWithTheError()
	{
		using ServerFixture server = new ServerFixture();
		using Live p = new Live(new GameSession(server));
		p.Step("wait 2");
		// The connection is lost after the sign-in.
		server.Dispose();
		string s = p.Step("click Tabs/Mode", "click Battle", "wait 1", "show");
		Assert.Contains("CommonPopup/Header: ERROR\n", s);
		Assert.Contains("CommonPopup/Message: Cannot connect to destination host", s);
		Assert.DoesNotContain("BattleLobbyPopup", s);
	}

	[Fact]
	public void ABattleCountsDownWithoutPlayOrHomeAndReportsEachHitAndTheEnd()
	{
		using Live p = new Live(new GameSession(m_port));
		string s = ToBattle(p);
		Assert.Contains("GameplayView/Countdown: 3\n", s);
		Assert.Contains("GameplayView/Battle/Resume [button]", s);
		foreach (string hidden in new[] { "PlayButton", "GameplayView/Pause", "ScoreBox" }) Assert.DoesNotContain(hidden, s);
		Assert.Contains("GameplayView/Countdown: 2\n", p.Step("wait 1", "show"));

		var hit = Hit(p.Step("wait 2", "show Lanes"));
		p.Step("wait " + hit.Wait, hit.Touch);
		JToken me = Status(m_others[0])["players"][3];
		Assert.Equal(2, (int)me["score"]);
		Assert.False((bool)me["finished"]);

		// Pause stops only the music: no menu, the tiles go on until one is missed.
		s = p.Step("pause", "show");
		Assert.Contains("GameplayView [view]", s);
		Assert.DoesNotContain("IngameMenu", s);
		ToResult(p);
		me = Status(m_others[0])["players"][3];
		Assert.Equal(2, (int)me["score"]);
		Assert.True((bool)me["finished"]);
	}

	[Fact]
	public void TheResultRanksEveryoneTurnsFinalAndRewardsTheWinnerOnce()
	{
		GameSession game = new GameSession(m_port);
		// Today's BATTLE_WIN quest (the fifth of each day).
		File.WriteAllText(Path.Combine(game.DataPath, "playerprefs.json"), JsonConvert.SerializeObject(new Dictionary<string, string> {
			["DailyQuestProcess"] = JsonConvert.SerializeObject(new { m_dayOfYear = DateTime.UtcNow.DayOfYear, m_doingQuestIndex = 4 }) }));
		using Live p = new Live(game);
		ToBattle(p);
		Score(m_others[0], 1);
		Score(m_others[1], 1);
		Assert.Equal($"{m_others[0]} 1{Yellow} 2 Avatar | {m_others[1]} 1{Yellow} 2 Avatar | {m_others[2]} 0{Yellow} 4 Avatar | You 2{Yellow} 1 Avatar", HitToResult(p));

		// Asked again after 3 s: everyone has finished, one other equals the player.
		Score(m_others[0], 0, 1);
		Score(m_others[1], 0, 1);
		Score(m_others[2], 2, 1);
		Assert.Equal($"{m_others[0]} 1 3 Avatar | {m_others[1]} 1 3 Avatar | {m_others[2]} 2 1 Avatar Reward | You 2 1 Avatar Reward",
			Rows(p.Step("wait 3", "show BattleResultView")));
		string menu = p.Step("wait 3", "click Exit", "wait 1", "show");
		Assert.Contains("TopbarController/Diamonds/Text: 25\n", menu);
		Assert.Matches(@"HomePanel/DailyQuest/Progress/Text: 1/\d+\n", menu);
	}

	[Fact]
	public void APlayerAheadAsTheResultOpensButOvertakenIsNotRewarded()
	{
		using Live p = new Live(new GameSession(m_port));
		ToBattle(p, 2);
		Assert.Equal($"{m_others[0]} 0{Yellow} 2 Avatar | {m_others[1]} 0{Yellow} 2 Avatar | You 2{Yellow} 1 Avatar | ", HitToResult(p));

		Score(m_others[0], 3, 1);
		Score(m_others[1], 0, 1);
		Assert.Equal($"{m_others[0]} 3 1 Avatar Reward | {m_others[1]} 0 3 Avatar | You 2 2 Avatar | ",
			Rows(p.Step("wait 3", "show BattleResultView")));
		Assert.Contains("TopbarController/Diamonds/Text: 20\n", p.Step("wait 3", "click Exit", "wait 1", "show"));
	}

	[Fact]
	public void APlayerWhoLosesFirstLevelWithAnUnfinishedOneIsNotRewarded()
	{
		using Live p = new Live(new GameSession(m_port));
		ToBattle(p, 2);
		// The first tile missed: the result opens with everyone at 0 and the others still playing.
		ToResult(p);
		Assert.Contains("TopbarController/Diamonds/Text: 20\n", p.Step("click Exit", "wait 1", "show"));
	}
}

// A lobby slot in-process, its picture read from a file.
[Collection("engine")]
public class BattleLobbyPlayerTests
{
	[Fact]
	public void ADownloadedAvatarStaysWhenAPollSendsTheSameUrl()
	{
		BattleLobbyPlayer slot = UIHelper.Instance.New<BattleLobbyPlayer>(null);
		UnityEngine.UI.RawImage avatar = slot.transform.Find("Avatar").GetComponent<UnityEngine.UI.RawImage>();
		string url = "file://" + Path.Combine(AppContext.BaseDirectory, "Resources/sprites/battle-mode/avatar.png");
		slot.SetInfo("Alex", url);
		UnityEngine.Texture first = avatar.texture;
		UnityEngine.Runtime.Frame();
		UnityEngine.Runtime.Frame();
		UnityEngine.Texture picture = avatar.texture;
		Assert.NotSame(first, picture);
		slot.SetInfo("Alex", url);
		Assert.Same(picture, avatar.texture);
		UnityEngine.Object.Destroy(slot.gameObject);
		UnityEngine.Runtime.Frame();
	}
}
