/*
 * Starts full game sessions against the shared server fixture and checks the first menu, the back
 * key's quit popup, and a start with no server listening.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

[Collection("server")]
public class StartTests
{
	readonly ServerFixture m_server;
	public StartTests(ServerFixture server) { m_server = server; }

	[Fact]
	public void NewPlayerReachesTheMainMenu()
	{
		GameSession game = new GameSession(m_server);
		string[] screens = game.Run("show", "wait 2", "show").Split("--- screen");

		// screens[1] is the show before any wait, still on the loading layer.
		Assert.Contains("InitScreen/LoadingLayer [view]", screens[1]);
		string menu = screens[2];
		Assert.Contains("TopbarController/Level/Text: 1\n", menu);
		Assert.Contains("TopbarController/Lives/Text: 5\n", menu);
		Assert.Contains("TopbarController/Diamonds/Text: 20\n", menu);
		Assert.Contains("HomePanel/QuickStart/Name: First Snow\n", menu);
		Assert.Matches(@"HomePanel/DailyQuest/Progress/Text: 0/\d+\n", menu);

		// The expected order is the bundled catalogue sorted by Utils.SortJMusics; the menu's
		// names must match it in order and be numbered 1 to n.
		JArray catalogue = Utils.SortJMusics(JArray.Parse(File.ReadAllText("Resources/all_musics.json")));
		string[] names = Regex.Matches(menu, @"HomePanel/Songs/MusicInfoEntry/Name: (.*)\n").Select(m => m.Groups[1].Value).ToArray();
		Assert.Equal(catalogue.Select(j => (string)j["Name"]), names);
		string[] numbers = Regex.Matches(menu, @"HomePanel/Songs/MusicInfoEntry/Number: (.*)\n").Select(m => m.Groups[1].Value).ToArray();
		Assert.Equal(Enumerable.Range(1, names.Length).Select(i => i.ToString()), numbers);
		Assert.Contains("PlayButton/Text: Unlock at level 3\n", menu);
		Assert.Matches(@"PlayButton/Price/Text: x\d+\n", menu);
		Assert.Contains("Label: HOT\n", menu);
		Assert.Contains("Label: NEW\n", menu);

		string log = game.Log.ToString();
		foreach (string started in new[] { "Banner shown", "UnityAds initialized", "Store initialized", "Firebase dependencies available" })
			Assert.Contains(started, log);
		Assert.Matches(@"Online id \w+", log);
	}

	[Fact]
	public void BackKeyTogglesTheQuitPopupAndOkQuits()
	{
		GameSession game = new GameSession(m_server);
		// Escape opens the popup, closes it, then opens it again, and Ok quits, so the last show
		// adds no screen.
		string[] screens = game.Run("wait 2", "key Escape", "show", "key Escape", "show", "key Escape", "click CommonPopup/Ok", "show").Split("--- screen");

		Assert.Contains("Do you want to quit?", screens[1]);
		Assert.DoesNotContain("Do you want to quit?", screens[2]);
		// Three elements are the text before the first marker plus the two shown screens.
		Assert.Equal(3, screens.Length);
	}

	[Fact]
	public void WithoutTheServerTheMenuOpensOnTheBundledCatalogue()
	{
		// Binding port 0 gets a free port, and stopping the listener leaves nothing on it, so the
		// session finds no server.
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();

		string screen = new GameSession(port).Run("wait 3", "show");

		// After three seconds the loading layer has gone and the menu shows the bundled first
		// song.
		Assert.DoesNotContain("LoadingLayer", screen);
		Assert.Contains("HomePanel/QuickStart/Name: First Snow\n", screen);
	}
}
