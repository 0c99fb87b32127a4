// Stand-in for the GameAnalytics SDK (GameAnalyticsSDK): logs its events.
using UnityEngine;

namespace GameAnalyticsSDK
{
	public enum GAProgressionStatus { Start = 1, Complete = 2 }

	/// <summary>
	/// Calls only log here; the real SDK sends the events to its servers.
	/// </summary>
	public static class GameAnalytics
	{
		public static void Initialize() { Debug.Log("GameAnalytics initialized"); }
		public static void NewProgressionEvent(GAProgressionStatus progressionStatus, string progression01) { Debug.Log("GameAnalytics progression: " + progressionStatus + " " + progression01); }
		public static void NewDesignEvent(string eventName) { Debug.Log("GameAnalytics design: " + eventName); }
		public static void NewDesignEvent(string eventName, float eventValue) { Debug.Log("GameAnalytics design: " + eventName + " " + eventValue); }
	}
}
