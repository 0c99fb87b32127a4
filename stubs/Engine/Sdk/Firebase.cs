// Stand-in for the Firebase SDK (Firebase, Firebase.Analytics, Firebase.RemoteConfig): dependencies
// are available; Analytics logs its events; Remote Config serves the defaults it is given, except
// that as a licence server it refuses: "is_playable" reads "false".
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace Firebase
{
	public enum DependencyStatus { Available, UnavailableOther }

	public class FirebaseApp
	{
		public static Task<DependencyStatus> CheckAndFixDependenciesAsync()
		{
			Debug.Log("Firebase dependencies available");
			return Task.FromResult(DependencyStatus.Available);
		}
	}
}

namespace Firebase.Analytics
{
	public static class FirebaseAnalytics
	{
		public static void SetAnalyticsCollectionEnabled(bool enabled) { Debug.Log("Firebase Analytics collection enabled: " + enabled); }
		public static void LogEvent(string name) { Debug.Log("Firebase event: " + name); }
		public static void LogEvent(string name, string parameterName, int parameterValue) { Debug.Log("Firebase event: " + name + " " + parameterName + "=" + parameterValue); }
	}
}

namespace Firebase.RemoteConfig
{
	public struct ConfigValue
	{
		public string StringValue { get; internal set; }
	}

	public class FirebaseRemoteConfig
	{
		public static FirebaseRemoteConfig DefaultInstance { get; } = new FirebaseRemoteConfig();
		Dictionary<string, object> m_defaults = new Dictionary<string, object>();

		public Task SetDefaultsAsync(IDictionary<string, object> defaults)
		{
			m_defaults = new Dictionary<string, object>(defaults);
			Debug.Log("Firebase Remote Config defaults set (" + defaults.Count + " keys)");
			return Task.CompletedTask;
		}

		public Task<bool> FetchAndActivateAsync()
		{
			Debug.Log("Firebase Remote Config fetched and activated");
			// This always gives true, though nothing is fetched; Firebase gives false when the
			// fetched values were already active.
			return Task.FromResult(true);
		}

		public ConfigValue GetValue(string key)
		{
			object value;
			if (key == "is_playable") value = "false";
			else if (!m_defaults.TryGetValue(key, out value)) value = "";
			return new ConfigValue { StringValue = Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture) };
		}
	}
}
