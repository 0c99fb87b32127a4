using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Xunit;

// Songs played through the real start; tiles are read off `show Lanes` (960 px a second above the line).
[Collection("server")]
public class PlayTests
{
	readonly int m_port;
	public PlayTests(ServerFixture server) { m_port = server.Port; }

	static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
	const string Row = "click SongPanel/Songs/MusicInfoEntry/PlayButton";
	static readonly string[] Quit = { "click Pause", "click IngameMenu/Quit", "click CommonPopup/Ok", "wait 1" };

	static void Has(string screen, params string[] texts) { foreach (string t in texts) Assert.Contains(t, screen); }
	static string[] Screens(string output) { return output.Split("--- screen"); }
	static string[] Cat(params IEnumerable<string>[] parts) { return parts.SelectMany(p => p).ToArray(); }

	// A new player's data folder with a saved profile (LocalPlayerProfile's PlayerPrefs keys).
	static GameSession Session(int port, int lives = 5, int diamonds = 20, string played = null, string liked = null, int quest = 0, bool premium = false)
	{
		GameSession game = new GameSession(port);
		Func<object, string> json = JsonConvert.SerializeObject;
		File.WriteAllText(Path.Combine(game.DataPath, "playerprefs.json"), json(new Dictionary<string, string> {
			["DataInfo"] = json(new { m_coin = lives, m_lastRegenCoin = DateTimeOffset.UtcNow.ToUnixTimeSeconds(), m_ruby = diamonds }),
			["DailyQuestProcess"] = json(new { m_dayOfYear = DateTime.UtcNow.DayOfYear, m_doingQuestIndex = quest }),
			["PlayHistories"] = json(played == null ? new object() : new Dictionary<string, object> { [played] = new { m_star = 0, m_score = 1 } }),
			["LikedMusics"] = json(liked == null ? new string[0] : new[] { liked }), ["IsPremium"] = premium ? "1" : "0" }));
		return game;
	}


	record Tile(float Time, int Lane, bool Long);

	static List<Tile> Tiles(string screen)
	{
		return Regex.Matches(screen, @"Lane(\d)/TileEntry/Tile @\(0, ([\d.]+)\)\n(\S+LongNode)?")
			.Select(m => new Tile(float.Parse(m.Groups[2].Value, Inv) / 960, int.Parse(m.Groups[1].Value), m.Groups[3].Success))
			.OrderBy(t => t.Time).ToList();
	}

	// The note times the game's classes read from a MIDI file (clip times and speeds of the catalogue).
	static IEnumerable<double> Notes(string path)
	{
		csmidi.MidiFile midi = new csmidi.MidiFile();
		midi.loadMidiFromFile(path);
		LevelGenerate level = new LevelGenerate();
		level.Load(midi, new[] { 0f, 35f, 70f }, new[] { 1f, 1.05263158f, 1.111111111111f });
		return level.m_midiNodes.Where(n => n.time > 0.19f).Select(n => Math.Round(n.time, 2));
	}

	static string Seconds(int frames) { return (frames / 60.0).ToString(Inv); }

	// Touches from the play button on, counting frames (60 a second) from `start`, the song's clock then.
	sealed class Touches : List<string>
	{
		readonly List<Tile> m_tiles;
		readonly float m_start;
		int m_now = 1, m_early = -1;
		public Touches(List<Tile> tiles, float start = 0) { m_tiles = tiles; m_start = start; Add("click PlayButton"); }
		int Frame(int i) { return (int)Math.Ceiling((m_tiles[i].Time - (i == m_early ? 0.2f : 0f) - m_start) * 60 + 0.5f); }
		public Touches Do(string command, int frames, int atTile = -1, bool early = false)
		{
			if (early) m_early = atTile;
			if (atTile >= 0 && Frame(atTile) > m_now) { Add("wait " + Seconds(Frame(atTile) - m_now)); m_now = Frame(atTile); }
			Add(command);
			m_now += frames;
			return this;
		}
		// Tiles [from, to) just past the line (long ones held until just before the next), `early` 0.2 s before.
		public Touches Hit(int from, int to, int early = -1)
		{
			m_early = early;
			for (int i = from; i < to; i++)
			{
				int hold = !m_tiles[i].Long ? 0 : i + 1 < m_tiles.Count ? Frame(i + 1) - Frame(i) - 2 : 60;
				Do(hold > 0 ? $"hold {m_tiles[i].Lane} {Seconds(hold)}" : "tap " + m_tiles[i].Lane, hold > 0 ? hold + 1 : 2, i);
			}
			return this;
		}
	}

	[Fact]
	public void ChoosingASongChecksTheLevelPaysDiamondsOrALifeOrOffersATrial()
	{
		string[] s = Screens(Session(m_port, liked: "Copper Rain").Run(Cat(new[] { "wait 2", "click QuickStart", "wait 1" }, Quit,
			new[] { "click Tabs/Song", "click SongPanel/Tabs/Category2", Row, "show", "click CommonPopup/Ok", "click SongPanel/Tabs/Favorites", Row, "wait 1", "show" },
			Quit, new[] { "click SongPanel/Tabs/Favorites", "show" })));
		Has(s[1], "Message: Not reach level 3 yet!");
		Has(s[2], "GameplayView/Name: Copper Rain");
		// A life for First Snow (quick start), the price for Copper Rain, which is owned from then on.
		Has(s[3], "Lives/Text: 4\n", "Diamonds/Text: 0\n", "SongPanel/Songs/MusicInfoEntry/PlayButton/Text: Play\n");

		s = Screens(Session(m_port, lives: 0, diamonds: 10, liked: "Copper Rain").Run(Cat(new[] { "wait 2", "click Tabs/Song", "click SongPanel/Tabs/Favorites",
			Row, "show", "click AdsPopup/Ok", "wait 1", "show" }, Quit, new[] { "click QuickStart", "show", "click AdsPopup/Ok", "click SongPanel/Tabs/Favorites", "show" })));
		Has(s[1], "AdsPopup/Header: NEED MORE DIAMOND", "AdsPopup/Ok/Text: Try", "AdsPopup/Buy [button]");
		Has(s[2], "GameplayView/Name: Copper Rain");
		Has(s[3], "AdsPopup/Header: NEED MORE LIFE");
		Assert.Matches(@"AdsPopup/Ok/Text: 0[45]:\d\d", s[3]);
		Assert.DoesNotContain("AdsPopup", s[4]);
		Has(s[4], "Diamonds/Text: 10\n", "SongPanel/Songs/MusicInfoEntry/PlayButton/Price/Text: x20");
	}

	[Fact]
	public void APremiumPlayerPlaysAPricedSongForALifeAndKeepsTheDiamonds()
	{
		string[] s = Screens(Session(m_port, diamonds: 5, liked: "Copper Rain", premium: true).Run(Cat(new[] { "wait 2", "click Tabs/Song",
			"click SongPanel/Tabs/Favorites", Row, "wait 1", "show" }, Quit, new[] { "show" })));
		Has(s[1], "GameplayView/Name: Copper Rain");
		Has(s[2], "Lives/Text: 4\n", "Diamonds/Text: 5\n");
	}

	[Fact]
	public void ARemoteSongIsDownloadedAndPlayedAndAFailedDownloadLeavesTheMenuUsable()
	{
		GameSession game = Session(m_port, played: "First Snow");
		string output = game.Run("wait 2", "click Tabs/Song", Row + " 2", "show", "show", "show", "show", "wait 1", "show", "show Lanes");
		Has(output, "LoadingLayer/Bar/Fill fill 0.67", "GameplayView/Name: Paper Lanterns");
		string song = Path.Combine(game.DataPath, "dancingtiles/public/paper_lanterns.");
		Assert.Equal(Notes(song + "mid"), Tiles(output).Select(t => Math.Round(t.Time, 2)));

		// The connection drops once the menu is up.
		ServerFixture cdn = new ServerFixture();
		using Live play = new Live(Session(cdn.Port, played: "First Snow"));
		play.Step("wait 2");
		cdn.Dispose();
		for (bool up = true; up; Thread.Sleep(50))
			try { new TcpClient("127.0.0.1", cdn.Port).Dispose(); } catch (SocketException) { up = false; }
		string[] s = Screens(play.Step("click QuickStart", "wait 1", "show", "click CommonPopup/Ok", "click Tabs/Song", Row, "wait 1", "show"));
		Has(s[1], "CommonPopup/Header: ERROR", "CommonPopup/Message: Cannot download music!");
		Has(s[2], "GameplayView/Name: First Snow");
	}

	[Fact]
	public void TilesFollowTheNotesAndTapsScoreUntilTheRespawnsRunOut()
	{
		using Live play = new Live(Session(m_port, diamonds: 30));
		List<Tile> tiles = Tiles(play.Step("wait 2", "click QuickStart", "wait 1", "show Lanes"));
		Assert.Equal(Notes("Resources/initpack/first_snow_mid.bytes"), tiles.Select(t => Math.Round(t.Time, 2)));

		// Perfect up to tile 3, early (Great: long, held 0.25 s), perfect up to tile k, then a tap in a lane with no tile due.
		int k = 8, n = tiles.Count, wrong = Enumerable.Range(0, 4).First(l => l != tiles[k].Lane && l != tiles[k - 1].Lane);
		Assert.True(tiles[3].Long);
		string[] s = Screens(play.Step(Cat(new Touches(tiles).Hit(0, 3).Do("show", 1).Do($"hold {tiles[3].Lane} 0.25", 16, 3, early: true).Do("show", 1).Do("show Lanes", 1)
			.Hit(4, k).Do("tap " + wrong, 2, k).Do("show Lanes", 1), new[] { "wait 2.5", "show" })));
		Has(s[1], "Combo: COMBO x3\n", "Perfect: Perfect: 3\n", "Score: 6\n");
		Has(s[2], "Great: Great: 1\n", "Score: 7\n");
		// The hold's fill reaches as far as it was held (960 px a second).
		Assert.InRange(float.Parse(Regex.Match(s[3], @"TapMask/Top @\(0, ([\d.]+)\)").Groups[1].Value, Inv), 200, 260);
		string ghost = Regex.Match(s[4], $@"GhostTile_{wrong}/Tile (@.*)\n").Groups[1].Value;
		Has(s[4], $"Lane{tiles[k].Lane}/TileEntry/Tile {ghost}\n");
		// Stars at 30, 60, 90 % of twice the tile count: the popup tells what the next needs.
		Has(s[5], $"Message: Only <color=red>{(int)(n * 2 * 0.3f) - (2 * k - 1)}</color> for", "Ok/Cost: x 2\n");

		// Going on starts 2 s before the tile; after the last one the song loops faster after a countdown.
		s = Screens(play.Step(Cat(new[] { "click RespawnPopup/Popup/Ok" }, new Touches(tiles, tiles[k].Time - 2).Do("show", 1).Hit(k, n))));
		Has(s[1], $"Time: 00:{Math.Floor((tiles[k].Time - 2 + 1 / 60f) * 100) / 100:00.00}\n");
		List<string> loop = new List<string>();
		do loop.Add(play.Step("wait 0.25", "show GameplayView"));
		while (loop.Count < 30 && !loop.Last().Contains("Countdown"));
		Func<string, float> time = c => float.Parse(Regex.Match(c, @"Time.*: 00:([\d.]+)").Groups[1].Value, Inv);
		// The pause menu holds the countdown; Resume lets it run on.
		string paused = play.Step("click Pause", "wait 4", "show GameplayView");
		Has(paused, "Countdown @(0, 0): 3");
		Assert.Equal(time(loop.Last()), time(paused));
		play.Step("click IngameMenu/Resume");
		do loop.Add(play.Step("wait 0.25", "show GameplayView"));
		while (loop.Count < 30 && loop.Last().Contains("Countdown"));
		Assert.Contains(loop, c => c.Contains("/Warning @") && c.Contains("Countdown @(0, 0): 3"));
		Assert.Contains(loop, c => c.Contains("Countdown @(0, 0): 1"));
		Has(loop.Last(), $"Score @(0, 0): {2 * n - 1}\n");
		// 32 frames (a show, the step's end, 0.5 s) at pitch 1.25.
		Assert.InRange(time(play.Step("wait 0.5", "show")) - time(loop.Last()), 0.64f, 0.69f);

		// A tile passing untapped ends the run too; each respawn costs twice the last; past 16 the run ends.
		Has(play.Step("wait 3.5", "show"), "Ok/Cost: x 4\n");
		foreach (int cost in new[] { 8, 16 })
			Has(play.Step("click Popup/Ok", "click PlayButton", "wait 5", "show"), $"Ok/Cost: x {cost}\n");
		Has(play.Step("click Popup/Ok", "click PlayButton", "wait 5", "show"), "ResultView [view]", "Diamonds/Text: 0\n");
	}

	[Fact]
	public void PauseOrTheBackgroundOpensTheMenuThatResumesOrQuits()
	{
		string[] s = Screens(Session(m_port).Run("wait 2", "click QuickStart", "wait 1", "click PlayButton", "wait 0.5", "click Pause", "show",
			"wait 1", "click IngameMenu/Resume", "wait 0.25", "show", "pause", "show", "click IngameMenu/Quit", "show", "click CommonPopup/Ok", "wait 1", "show"));
		Has(s[1], "IngameMenu/Resume [button]", "Time: 00:00.51\n");
		// Resumed after 1 s paused: 16 frames on.
		Assert.DoesNotContain("IngameMenu", s[2]);
		Has(s[2], "Time: 00:00.78\n");
		Has(s[3], "IngameMenu/Quit [button]");
		Has(s[4], "CommonPopup/Message: Do you want to quit?");
		Has(s[5], "MainmenuView [view]");
	}

	// First Snow: 10 perfect hits, a miss, cancel to the result; Retry, a miss, time out to the result; Back.
	static string[] PlayTwice(GameSession game, int port)
	{
		using Live play = new Live(game);
		List<Tile> tiles = Tiles(play.Step("wait 2", "click QuickStart", "wait 1", "show Lanes"));
		return Screens(play.Step(Cat(new Touches(tiles).Hit(0, 10), new[] { "wait 4", "click Popup/Cancel", "wait 0.02", "show", "wait 2.5", "show",
			"show ResultView/Stars", "click Retry", "wait 1", "click PlayButton", "wait 13", "show", "click Back", "wait 1", "show", "show HomePanel/Songs" })));
	}

	[Fact]
	public void TheResultCountsUpRecordsTheBestAndStarsAndATrialRecordsNothing()
	{
		string[] s = PlayTwice(Session(m_port), m_port);
		Has(s[1], "ResultView/Name: First Snow", "ResultView/Score: 0\n");
		Has(s[2], "ResultView/Score: 20\n", "ResultView/Note: Best New", "Level/Exp fill 0.2");
		Assert.Single(Regex.Matches(s[3], @"Stars/Layer./Star\d @"));
		Has(s[4], "ResultView/Score: 0\n", "ResultView/Note: Best: 20");
		string row = s[6].Split("Songs/MusicInfoEntry @")[1];
		Has(row, "PlayButton/Replay @");
		Assert.Single(Regex.Matches(row, @"Stars/Layer./Star\d @"));

		s = Screens(Session(m_port, lives: 0).Run("wait 2", "click QuickStart", "click AdsPopup/Ok", "wait 1", "click PlayButton",
			"wait 4", "click Popup/Cancel", "wait 1", "show", "show HomePanel/Songs"));
		Has(s[1], "MainmenuView [view]");
		Assert.DoesNotContain("ResultView", s[1]);
		Has(s[2].Split("Songs/MusicInfoEntry @")[1], "PlayButton/Play @");
	}

	[Fact]
	public void APaidPlayAfterAQuitTrialEndsOnTheResultWithItsBest()
	{
		using Live play = new Live(Session(m_port, diamonds: 10, liked: "Copper Rain"));
		play.Step(Cat(new[] { "wait 2", "click Tabs/Song", "click SongPanel/Tabs/Favorites", Row, "click AdsPopup/Ok", "wait 1" }, Quit));
		List<Tile> tiles = Tiles(play.Step("click QuickStart", "wait 1", "show Lanes"));
		Has(play.Step(Cat(new Touches(tiles).Hit(0, 1), new[] { "wait 4", "click Popup/Cancel", "wait 3", "show" })), "ResultView/Score: 2\n", "ResultView/Note: Best New");
	}

	[Fact]
	public void DailyQuestsCountPerfectHitsAndKeepTheBestScoreAndStars()
	{
		string day = DateTime.UtcNow.DayOfWeek.ToString().ToUpper();
		var quests = File.ReadAllLines("Resources/daily_quests.csv").Select(l => l.Split(',')).Where(r => r[0] == day).Skip(1).Where(r => r[3] != "HEADPHONE").ToList();
		foreach ((string kind, int progress) in new[] { ("HIT_PERFECT", 10), ("SCORE", 20), ("STAR_SONG", 1) })
		{
			int quest = quests.FindIndex(r => r[3] == kind);
			Has(PlayTwice(Session(m_port, quest: quest), m_port)[5], $"DailyQuest/Progress/Text: {Math.Min(progress, int.Parse(quests[quest][4]))}/");
		}
	}
}

// The download manager in-process through the engine stand-in, on files from disk.
[Collection("engine")]
public class DownloadTests
{
	[Fact]
	public void AFileAskedForAgainWithAnotherCrcAfterItsDownloadEndedIsFetchedAgain()
	{
		// A missing file: its download ends (failed); the same local file is then asked for under
		// its lower-case name with a checksum.
		string url = "file://" + Path.Combine(Path.GetTempPath(), "Missing.mid");
		int done = 0;
		AssetBundleManager.Instance.DownloadFile(url, 0, () => done++);
		for (int i = 0; i < 10; i++) UnityEngine.Runtime.Frame();
		AssetBundleManager.Instance.DownloadFile(url.ToLower(), 1, () => done++);
		for (int i = 0; i < 10; i++) UnityEngine.Runtime.Frame();
		UnityEngine.Object.Destroy(AssetBundleManager.Instance.gameObject);
		UnityEngine.Runtime.Frame();
		Assert.Equal(2, done);
	}
}
