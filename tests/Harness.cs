using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

// The real start: the server stand-in on a free loopback port, and the built player as a child
// process with its own data folder and http_proxy, fed commands on standard input.
public sealed class ServerFixture : IDisposable
{
	// The projects' outputs, built by the test project's references: stubs/NAME/bin/CONFIG/net10.0.
	static readonly string Config = new DirectoryInfo(Path.TrimEndingDirectorySeparator(AppContext.BaseDirectory)).Parent.Name;
	static readonly string Root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));
	public static string Bin(string name) { return Path.Combine(Root, "stubs", name, "bin", Config, "net10.0"); }
	public readonly int Port;
	readonly Process m_server;

	public ServerFixture()
	{
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		Port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		m_server = Start("Server", "--urls http://127.0.0.1:" + Port, null, new StringBuilder());
		m_server.BeginOutputReadLine();
		for (int i = 0; i < 300; i++)
		{
			try { using (new TcpClient("127.0.0.1", Port)) return; }
			catch (SocketException) { Thread.Sleep(100); }
		}
		throw new Exception("server did not start");
	}

	public static Process Start(string name, string args, Action<ProcessStartInfo> setup, StringBuilder log)
	{
		ProcessStartInfo info = new ProcessStartInfo("dotnet", Path.Combine(Bin(name), name + ".dll") + " " + args)
		{
			RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false,
			WorkingDirectory = Bin(name),
		};
		setup?.Invoke(info);
		Process p = Process.Start(info);
		p.ErrorDataReceived += (s, e) => { lock (log) log.AppendLine(e.Data); };
		p.BeginErrorReadLine();
		return p;
	}

	public void Dispose() { try { m_server.Kill(true); } catch (InvalidOperationException) { } }
}

[CollectionDefinition("server")]
public class ServerCollection : ICollectionFixture<ServerFixture> { }

// One player run: a data folder of its own (kept across runs of the same session, like a phone).
public sealed class GameSession
{
	public readonly string DataPath = Directory.CreateTempSubdirectory("game").FullName;
	public readonly StringBuilder Log = new StringBuilder();
	// Extra environment settings for the player (e.g. GAME_DEBUG_BUILD).
	public readonly Dictionary<string, string> Env = new Dictionary<string, string>();
	readonly int m_port;

	public GameSession(ServerFixture server) : this(server.Port) { }

	public GameSession(int port) { m_port = port; }

	internal Process StartPlayer()
	{
		Log.Clear();
		return ServerFixture.Start("Player", "", info =>
		{
			info.Environment["http_proxy"] = "http://127.0.0.1:" + m_port;
			info.Environment["GAME_DATA_PATH"] = DataPath;
			foreach (var e in Env) info.Environment[e.Key] = e.Value;
		}, Log);
	}

	// Runs the player over the commands and returns what it printed.
	public string Run(params string[] commands)
	{
		Process p = StartPlayer();
		p.StandardInput.Write(string.Join("\n", commands) + "\n");
		p.StandardInput.Close();
		string output = p.StandardOutput.ReadToEnd();
		Assert.True(p.WaitForExit(120000), "player did not end");
		p.WaitForExit();
		return output;
	}
}

// A player run typed step by step; each step returns what its commands printed.
public sealed class Live : IDisposable
{
	readonly Process m_p;
	public Live(GameSession game) { m_p = game.StartPlayer(); }
	public string Step(params string[] commands)
	{
		m_p.StandardInput.Write(string.Join("\n", commands) + "\nshow ~\n");
		StringBuilder screen = new StringBuilder();
		for (string line; (line = m_p.StandardOutput.ReadLine()) != null && line != "--- screen ~";) screen.AppendLine(line);
		return screen.ToString();
	}
	public void Dispose() { m_p.StandardInput.Close(); m_p.StandardOutput.ReadToEnd(); m_p.WaitForExit(); }
}
