// Stand-in for the Facebook SDK (Facebook.Unity): FB.Init, login (the dialog accepts, as the graph's
// signed-in user) and FB.API, which asks http://graph.example/ (through the proxy in http_proxy).
// As the SDK does, the session is kept across launches: a file in the data folder, read by FB.Init.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Facebook.Unity
{
	public delegate void InitDelegate();
	public delegate void HideUnityDelegate(bool isUnityShown);
	public delegate void FacebookDelegate<T>(T result) where T : IResult;

	public enum HttpMethod { GET, POST }

	public interface IResult
	{
		string Error { get; }
		string RawResult { get; }
		IDictionary<string, object> ResultDictionary { get; }
	}

	public interface IGraphResult : IResult
	{
		Texture2D Texture { get; }
	}

	public interface ILoginResult : IResult { }

	internal class ResultBase : IResult
	{
		public string Error { get; set; }
		public string RawResult { get; set; }
		public IDictionary<string, object> ResultDictionary { get; set; }
	}

	internal class GraphResult : ResultBase, IGraphResult
	{
		public Texture2D Texture { get; set; }
	}

	internal class LoginResult : ResultBase, ILoginResult { }

	public class AccessToken
	{
		public static AccessToken CurrentAccessToken { get; internal set; }
		public string UserId { get; internal set; }
		public IEnumerable<string> Permissions { get; internal set; }
	}

	public static class FB
	{
		public static bool IsInitialized { get; private set; }
		public static bool IsLoggedIn { get { return IsInitialized && AccessToken.CurrentAccessToken != null; } }

		static string SessionPath { get { return Path.Combine(Application.persistentDataPath, "facebook_session.json"); } }

		public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null)
		{
			IsInitialized = true;
			if (File.Exists(SessionPath))
			{
				JObject saved = JObject.Parse(File.ReadAllText(SessionPath));
				AccessToken.CurrentAccessToken = new AccessToken { UserId = (string)saved["UserId"], Permissions = saved["Permissions"].ToObject<List<string>>() };
			}
			Debug.Log("Facebook SDK initialized");
			if (onInitComplete != null) onInitComplete();
		}

		static void CheckInit()
		{
			if (!IsInitialized) throw new NullReferenceException("Facebook object is not yet loaded.  Did you call FB.Init()?");
		}

		public static void ActivateApp()
		{
			CheckInit();
			Debug.Log("Facebook app activated");
		}

		public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
		{
			LogIn(permissions, callback);
		}

		public static void LogInWithPublishPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
		{
			LogIn(permissions, callback);
		}

		// The dialog accepts: the graph names the user, and every permission asked for is granted.
		static void LogIn(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
		{
			CheckInit();
			// The login result is the /me Graph answer, so its ResultDictionary holds the user's
			// fields, not the SDK's login data such as the access token and granted permissions.
			GraphResult me = Ask("/me", HttpMethod.GET, null);
			LoginResult result = new LoginResult { Error = me.Error, RawResult = me.RawResult, ResultDictionary = me.ResultDictionary };
			if (me.Error == null)
			{
				AccessToken token = AccessToken.CurrentAccessToken;
				List<string> granted = token != null ? (List<string>)token.Permissions : new List<string>();
				granted.AddRange(permissions.Where(p => !granted.Contains(p)));
				AccessToken.CurrentAccessToken = new AccessToken { UserId = me.ResultDictionary["id"].ToString(), Permissions = granted };
				File.WriteAllText(SessionPath, JsonConvert.SerializeObject(AccessToken.CurrentAccessToken));
				Debug.Log("Facebook login accepted: " + string.Join(",", granted));
			}
			if (callback != null) callback(result);
		}

		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
		{
			CheckInit();
			GraphResult result = Ask(query, method, formData);
			if (callback != null) callback(result);
		}

		static GraphResult Ask(string query, HttpMethod method, IDictionary<string, string> formData)
		{
			WWWForm form = null;
			if (method == HttpMethod.POST)
			{
				form = new WWWForm();
				if (formData != null)
					foreach (KeyValuePair<string, string> field in formData) form.AddField(field.Key, field.Value);
			}
			byte[] body;
			string error;
			// No access token is added to the query, unlike the SDK, which sends the current
			// user's token with each Graph call.
			Http.Send("http://graph.example/" + query.TrimStart('/'), form, out body, out error);
			GraphResult result = new GraphResult { Error = error, RawResult = System.Text.Encoding.UTF8.GetString(body) };
			if (body.Length > 8 && body[0] == 0x89 && body[1] == 'P' && body[2] == 'N' && body[3] == 'G')
			{
				result.Texture = new Texture2D(2, 2);
				result.Texture.LoadImage(body);
			}
			else
			{
				try { result.ResultDictionary = ToObject(JsonConvert.DeserializeObject<JToken>(result.RawResult, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None })) as Dictionary<string, object>; }
				catch (JsonException) { }
			}
			return result;
		}

		// JSON as the SDK hands it: objects as Dictionary<string, object>, arrays as List<object>.
		static object ToObject(JToken token)
		{
			if (token is JObject) return ((JObject)token).Properties().ToDictionary(p => p.Name, p => ToObject(p.Value));
			if (token is JArray) return token.Select(ToObject).ToList();
			return token == null ? null : ((JValue)token).Value;
		}
	}
}
