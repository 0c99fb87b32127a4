/*
 * Runs the real game start through a player session against the shared server fixture, each
 * session optionally seeded with a saved playerprefs.json. Typed commands drive each session:
 * wait, click and show. Tests then assert on the printed screen dumps and the log. Expected values
 * are derived from the shipped catalogue and CSV sheets, so the tests follow the data rather than
 * fixed numbers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

// The main menu's jobs, driven through the real start.
[Collection("server")]
public class MenuTests
{
	readonly ServerFixture m_server;
	/// <summary>
	/// xUnit hands in the fixture shared by the "server" collection; every GameSession is built on
	/// it.
	/// </summary>
	public MenuTests(ServerFixture server) { m_server = server; }

	/// <summary>
	/// Catalogue keeps the file order, and Songs holds the order the menu lists after sorting. Both
	/// are read once for the class.
	/// </summary>
	static readonly JArray Catalogue = JArray.Parse(File.ReadAllText("Resources/all_musics.json")), Songs = Utils.SortJMusics(Catalogue);

	// A shipped sheet's rows by its header's names.
	static List<Dictionary<string, string>> Csv(string name)
	{
		string[][] rows = File.ReadAllLines("Resources/" + name + ".csv").Where(l => l != "").Select(l => l.Split(',')).ToArray();
		// The header row's names key each later row, zipped by position. A row with fewer cells
		// than the header lacks the trailing keys, and blank lines are dropped first.
		return rows.Skip(1).Select(r => rows[0].Zip(r).ToDictionary(p => p.First, p => p.Second)).ToList();
	}
	/// <summary>
	/// i counts data rows from zero, so Level(3, ...) reads the fourth row of user_levels.
	/// </summary>
	static int Level(int i, string column) { return int.Parse(Csv("user_levels")[i][column]); }

	// A player with a saved profile: LocalPlayerProfile's PlayerPrefs keys, objects stored as JSON text.
	GameSession Game(bool debug = false, object prefs = null)
	{
		GameSession game = new GameSession(m_server);
		if (debug) game.Env["GAME_DEBUG_BUILD"] = "1";
		if (prefs != null)
			File.WriteAllText(Path.Combine(game.DataPath, "playerprefs.json"), JsonConvert.SerializeObject(
				JObject.FromObject(prefs).Properties().ToDictionary(p => p.Name, p => p.Value is JValue ? p.Value : p.Value.ToString(Formatting.None))));
		return game;
	}
	/// <summary>
	/// The quest state is stamped with today's UTC day of year, matching the weekday the tests take
	/// from DateTime.UtcNow.
	/// </summary>
	static object Quest(int index, int progress) { return new { m_dayOfYear = DateTime.UtcNow.DayOfYear, m_doingQuestIndex = index, m_doingQuestProcess = progress }; }
	/// <summary>
	/// The position " @(x, y)" is optional because a plain show omits positions while show with a
	/// path prints them.
	/// </summary>
	static string[] Names(string screen, string panel) { return Regex.Matches(screen, panel + @"/Songs/MusicInfoEntry/Name(?: @\(.*?\))?: (.*)\n").Select(m => m.Groups[1].Value).ToArray(); }
	/// <summary>
	/// Uses the same "0.##" format the player prints, so 0.25 gives "fill 0.25" and 1/3 gives "fill
	/// 0.33".
	/// </summary>
	static string Fill(float f) { return "fill " + f.ToString("0.##", CultureInfo.InvariantCulture); }
	/// <summary>
	/// Element 0 is whatever is printed before the first show, so screens[1] is the first dump.
	/// </summary>
	static string[] Screens(GameSession game, params string[] commands) { return game.Run(commands).Split("--- screen"); }

	[Fact]
	public void TabsBringTheirPanelInAndDisableTheirButton()
	{
		string[] tabs = { "Home", "Song", "Mode", "Option" }, order = { "Song", "Mode", "Option", "Home" };
		string[] screens = Screens(Game(), new[] { "wait 2" }.Concat(order.SelectMany(t => new[] { "click Tabs/" + t, "show MainmenuView" })).ToArray());

		for (int i = 0; i < order.Length; i++)
			foreach (string tab in tabs)
			{
				bool chosen = tab == order[i];
				// Only the chosen tab's panel sits at (0, 0); the others wait at (1000, 0). The
				// chosen tab's own button is disabled.
				Assert.Contains("Body/" + tab + "Panel @" + (chosen ? "(0, 0)" : "(1000, 0)") + "\n", screens[i + 1]);
				Assert.Contains("Tabs/" + tab + " @(0, 0) [button" + (chosen ? ", disabled" : "") + "]\n", screens[i + 1]);
			}
	}

	[Fact]
	public void TopBarShowsTheSavedProfileAndLivesComeBackWithRealTime()
	{
		// The saved level 3 displays as 4, and the experience bar divides 25 by row 3's need, that
		// is, the row of the displayed level.
		string screen = Game(prefs: new { DataInfo = new { m_coin = 3, m_lastRegenCoin = Utils.ToUnixTime(DateTime.UtcNow) - 400, m_ruby = 7, m_level = 3, m_exp = 25 } }).Run("wait 2", "show");

		Assert.Contains("Controller/Level/Text: 4\n", screen);
		Assert.Contains("Controller/Level/Exp " + Fill(25f / Level(3, "ExpNeedtoNextLevel")) + "\n", screen);
		Assert.Contains("Controller/Lives/Text: 5\n", screen);
		// 400 s give two lives and leave 180 - 40 s; the seconds the start takes come off it.
		Assert.Matches(@"Lives/Cooldown: 02:(20|1\d)\n", screen);
		Assert.Contains("Controller/Diamonds/Text: 7\n", screen);

		// Past the last level, experience gained there does not hold up the lives.
		int top = Csv("user_levels").Count;
		// m_level equals the row count, one past the last row index, so the sheet has no row for
		// the saved level.
		screen = Game(prefs: new { DataInfo = new { m_coin = 3, m_lastRegenCoin = Utils.ToUnixTime(DateTime.UtcNow) - 400, m_level = top, m_exp = 25 } }).Run("wait 2", "show");
		Assert.Contains("Controller/Level/Text: " + (top + 1) + "\n", screen);
		Assert.Contains("Controller/Lives/Text: 5\n", screen);
	}

	[Fact]
	public void SongTabsListTheirCategoryAndLikesSurviveARestart()
	{
		GameSession game = Game();
		string[] s = Screens(game, "wait 2", "click Tabs/Song", "show", "click Tabs/Category2", "show",
			"click SongPanel/Songs/MusicInfoEntry/Like", "click Tabs/Favorites", "show");
		for (int c = 1; c <= 2; c++)
		{
			string[] expected = Songs.Where(j => (int)j["Category"] == c).Select(j => (string)j["Name"]).ToArray();
			Assert.Equal(expected, Names(s[c], "SongPanel"));
			// Entries are numbered 1 to n in list order.
			Assert.Equal(Enumerable.Range(1, expected.Length).Select(i => i + ""), Regex.Matches(s[c], @"SongPanel/Songs/\w+/Number: (\d+)").Select(m => m.Groups[1].Value));
		}
		string liked = Names(s[2], "SongPanel")[0];
		Assert.Equal(new[] { liked }, Names(s[3], "SongPanel"));

		// Running the same session again restarts the game on the same data path, so the like must
		// come from the saved profile. Clicking Like then removes it, and Favorites is checked to
		// be empty.
		s = Screens(game, "wait 2", "click Tabs/Song", "click Tabs/Favorites", "show SongPanel/Songs",
			"click SongPanel/Songs/MusicInfoEntry/Like", "click Tabs/Category1", "click Tabs/Favorites", "show");
		Assert.Equal(new[] { liked }, Names(s[1], "SongPanel"));
		Assert.Contains("MusicInfoEntry/Like/On @", s[1]);
		Assert.Empty(Names(s[2], "SongPanel"));
	}

	[Fact]
	public void QuickStartPlaysTheFirstFreshSongElseAReplay()
	{
		// Builds a PlayHistories entry of one star and score 10 for each name given.
		object Played(params string[] names) { return new { PlayHistories = names.ToDictionary(n => n, n => new { m_star = 1, m_score = 10 }) }; }
		JToken[] playable = Songs.Where(j => (int)j["LevelUnlock"] <= 1 && (int)j["PriceRuby"] <= 0).ToArray();
		string[] free = playable.Select(j => (string)j["Name"]).ToArray();
		// playable[0] is marked played, so the first fresh song is playable[1].
		JToken fresh = playable[1];

		GameSession game = Game(prefs: Played(free[0]));
		string screen = game.Run("wait 2", "show", "click HomePanel/QuickStart", "wait 2");
		Assert.Contains("HomePanel/QuickStart/Name: " + fresh["Name"] + "\n", screen);
		Assert.Contains("Scene Gameplay", game.Log.ToString());
		// The chosen song's file, named by its LocaseName, must be loaded as well as the Gameplay
		// scene.
		Assert.Contains(fresh["LocaseName"] + ".ogg", game.Log.ToString());

		// Every playable song played: the first replayable one.
		screen = Game(prefs: Played(free)).Run("wait 2", "show");
		Assert.Contains("HomePanel/QuickStart/Name: " + free.First() + "\n", screen);
	}

	[Fact]
	public void DailyQuestsShowTodaysGroupAndClaimingMovesOn()
	{
		// Today's rows come from the sheet itself, filtered by upper-cased weekday, leaving out
		// HEADPHONE as the shipped config does.
		var today = Csv("daily_quests").Where(q => q["Group"] == DateTime.UtcNow.DayOfWeek.ToString().ToUpper() && q["ParamKey"] != "HEADPHONE").ToList();
		int[] target = today.Select(q => int.Parse(q["ParamValue"])).ToArray();
		// Progress 100000 exceeds any target, so quest 1 starts complete and claimable. The second
		// Claim follows to prove nothing is paid twice.
		string[] s = Screens(Game(prefs: new { DailyQuestProcess = Quest(1, 100000) }), "wait 2", "click DailyQuest/Open", "show DailyQuest/Quests",
			"click ReadyToClaim/Claim", "wait 1", "show DailyQuest/Quests", "click ReadyToClaim/Claim", "show TopbarController");

		// Each row: its progress, then A(ctive), L(ocked), R(eadyToClaim) where shown.
		string[] Rows(string screen) { return screen.Split("Quests/DailyQuestEntry @").Skip(1).Select(e => Regex.Match(e, @"Progress/Text @\(0, 0\): (\d+/\d+)").Groups[1].Value
			+ string.Concat(new[] { "Active", "Locked", "ReadyToClaim" }.Where(o => e.Contains("/" + o + " @")).Select(o => " " + o[0]))).ToArray(); }
		// Earlier quests full, the current one with its progress, later ones locked at 0.
		string[] Expected(int doing, string current) { return target.Select((t, i) => i < doing ? $"{t}/{t}" : i == doing ? string.Format(current, t) : $"0/{t} L").ToArray(); }
		Assert.Equal(Expected(1, "{0}/{0} A R"), Rows(s[1]));
		// The next quest at 0 has no Claim: the reward is paid once.
		Assert.Equal(Expected(2, "0/{0} A"), Rows(s[2]));
		// 20 is the diamond count shown for a profile that saves none, as the level-up tests also
		// assume, plus one reward for quest 1.
		Assert.Contains("Diamonds/Text @(0, 0): " + (20 + int.Parse(today[1]["RubyReward"])) + "\n", s[3]);
		// Experience starts at 0, so the bar shows one EXPReward over level 1's need; a second
		// payout would show in the fill.
		Assert.Contains("Level/Exp @(0, 0) " + Fill(int.Parse(today[1]["EXPReward"]) / (float)Level(0, "ExpNeedtoNextLevel")) + "\n", s[3]);
	}

	[Fact]
	public void LevelUpShowsItsPopupAndPlaysTheUnlockedSong()
	{
		GameSession game = Game(debug: true);
		// In a debug build, clicking the level opens the level-up popup. The first level-up has no
		// unlocked song; the second one does.
		string[] s = Screens(game, "wait 2", "click TopbarController/Level", "wait 0.3", "show", "wait 1", "show", "click LevelUp/Collect", "wait 0.2", "show",
			"click TopbarController/Level", "wait 2", "show", "click LevelUp/Unlocked/PlayNewSong", "wait 2", "show");

		Assert.Matches(@"Level/Exp fill 0\.\d+\n", s[1]);
		Assert.Contains("Controller/Level/Text: 2\n", s[2]);
		Assert.Contains("LevelUp/Level: YOU HAVE BEEN UP TO LEVEL 2\n", s[2]);
		Assert.Contains("LevelUp/Reward/Diamonds: +" + Level(0, "RewardRuby") + "\n", s[2]);
		Assert.DoesNotContain("LevelUp/Unlocked", s[2]);
		Assert.DoesNotContain("LevelUp", s[3]);
		Assert.Contains("Diamonds/Text: " + (20 + Level(0, "RewardRuby")) + "\n", s[3]);
		// The unlocked song is taken in catalogue file order, not the sorted order, and its file
		// must be loaded for the popup.
		JToken unlocked = Catalogue.First(j => (int)j["LevelUnlock"] == 3);
		Assert.Contains("LevelUp/Level: YOU HAVE BEEN UP TO LEVEL 3\n", s[4]);
		Assert.Contains("LevelUp/Reward/Diamonds: +" + Level(1, "RewardRuby") + "\n", s[4]);
		Assert.Contains("LevelUp/Unlocked/Song: " + unlocked["Name"] + "\n", s[4]);
		Assert.Contains(unlocked["LocaseName"] + ".ogg", game.Log.ToString());
		Assert.Contains("GameplayView/Name: " + unlocked["Name"] + "\n", s[5]);
	}

	[Fact]
	public void OptionsOpenTheTutorialAndMoreGamesAndReshowAdsInADebugBuild()
	{
		string[] s = Screens(Game(), "wait 2", "click Tabs/Option", "show", "click Tutorial", "wait 2.1", "click TutorialPopup/TapArea", "show TutorialPopup",
			"click TutorialPopup/TapArea", "show TutorialPopup", "click TutorialPopup/Close", "click MoreGame", "show", "click MoreGamePopup/Close", "show");
		// A non-debug build never shows ReshowAds, even though the profile has no ads setting.
		Assert.DoesNotContain("ReshowAds", s[1]);
		Assert.Contains("TutorialPopup/Perfect @", s[2]);
		Assert.DoesNotContain("TutorialPopup/Perfect @", s[3]);
		// After the second tap the Perfect label is gone, and the lane's tile is drawn at a height
		// in the 1900s.
		Assert.Matches(@"TutorialPopup/Lane/Tile @\(0, 19\d\d\)", s[3]);
		Assert.Contains("MoreGamePopup [view]", s[4]);
		Assert.DoesNotContain("MoreGamePopup", s[5]);

		GameSession game = Game(debug: true, prefs: new { IsRemoveAds = 1 });
		s = Screens(game, "wait 2", "click Tabs/Option", "show", "click ReshowAds", "show");
		Assert.Contains("OptionPanel/ReshowAds [button]", s[1]);
		Assert.Contains("OptionPanel/RemoveAds [button]", s[2]);
		// The game writes the flag back as a bare number, the same form Game() uses for primitive
		// prefs.
		Assert.Contains("\"IsRemoveAds\":0", File.ReadAllText(Path.Combine(game.DataPath, "playerprefs.json")));
	}

	[Fact]
	public void TheProfileIsKeptAcrossRestarts()
	{
		// played is the first song in menu order, and owned is the first paid song, saved as
		// already owned.
		string played = (string)Songs[0]["Name"], owned = (string)Songs.First(j => (int)j["PriceRuby"] > 0)["Name"];
		GameSession game = Game(debug: true, prefs: new { OwnedMusics = new[] { owned }, DailyQuestProcess = Quest(0, 1),
			PlayHistories = new Dictionary<string, object> { [played] = new { m_star = 2, m_score = 40 } } });
		// The first run levels up once through the debug click, collects the reward, likes the
		// first home song and starts a game. A second run must then show all of this restored.
		game.Run("wait 2", "click TopbarController/Level", "wait 2", "click LevelUp/Collect", "click HomePanel/Songs/MusicInfoEntry/Like", "click HomePanel/QuickStart", "wait 2");
		Assert.Contains("Scene Gameplay", game.Log.ToString());

		string[] s = Screens(game, "wait 2", "show", "show HomePanel/Songs");
		Assert.Contains("Controller/Level/Text: 2\n", s[1]);
		// Four lives remain after the one game started in the first run.
		Assert.Contains("Controller/Lives/Text: 4\n", s[1]);
		Assert.Contains("Controller/Diamonds/Text: " + (20 + Level(0, "RewardRuby")) + "\n", s[1]);
		Assert.Matches(@"HomePanel/DailyQuest/Progress/Text: 1/\d+\n", s[1]);
		string[] rows = s[2].Split("Songs/MusicInfoEntry @").Skip(1).ToArray();
		// Single also fails if the played song appears in more than one row.
		string row = rows.Single(r => r.Contains("Name @(0, 0): " + played + "\n"));
		Assert.Contains("/Like/On @", row);
		Assert.Contains("/PlayButton/Replay @", row);
		// An owned paid song offers Play rather than a price.
		Assert.Contains("/PlayButton/Text @(0, 0): Play\n", rows.Single(r => r.Contains("Name @(0, 0): " + owned + "\n")));
	}
}
