using System;
using System.IO;
using Xunit;

// Tests that run the engine stand-in in-process share its static state, so they run one at a time,
// with PlayerPrefs in a temporary data folder, never the user's home.
[CollectionDefinition("engine")]
public class EngineCollection : ICollectionFixture<EngineCollection.TempData>
{
	public class TempData
	{
		public TempData()
		{
			if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("GAME_DATA_PATH")))
				Environment.SetEnvironmentVariable("GAME_DATA_PATH", Directory.CreateTempSubdirectory("game").FullName);
		}
	}

	// What the engine logged while the action ran.
	public static string Log(Action run)
	{
		TextWriter stderr = Console.Error;
		StringWriter log = new StringWriter();
		Console.SetError(log);
		try { run(); } finally { Console.SetError(stderr); }
		return log.ToString();
	}
}
