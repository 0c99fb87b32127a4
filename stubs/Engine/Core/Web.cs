// Stand-in for the Unity engine's web requests (WWW, WWWForm, UnityWebRequest): http:// through
// HttpClient, so through the proxy named by http_proxy; file:// from disk. A request runs to its
// end inside the call that sends it, and the yielded operation is done at the next frame.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;

namespace UnityEngine
{
	public class WWWForm
	{
		internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
		public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value ?? "")); }
		public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
	}

	internal static class Http
	{
		static readonly HttpClient s_client = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };

		// Returns the status code (0 when no answer came), the body and the error (null when fine).
		internal static long Send(string url, WWWForm form, out byte[] body, out string error)
		{
			body = new byte[0];
			error = null;
			try
			{
				if (url.StartsWith("file://"))
				{
					string path = url.Substring("file://".Length);
					if (!File.Exists(path)) { error = "Cannot open file " + path; return 0; }
					body = File.ReadAllBytes(path);
					return 200;
				}
				HttpResponseMessage response = form == null ? s_client.GetAsync(url).Result
					: s_client.PostAsync(url, new FormUrlEncodedContent(form.fields)).Result;
				body = response.Content.ReadAsByteArrayAsync().Result;
				if (!response.IsSuccessStatusCode) error = "HTTP/1.1 " + (int)response.StatusCode + " " + response.ReasonPhrase;
				return (long)response.StatusCode;
			}
			catch (Exception e)
			{
				error = "Cannot connect to destination host: " + (e.InnerException ?? e).Message;
				return 0;
			}
		}
	}

	public class WWW : CustomYieldInstruction, IDisposable
	{
		readonly int m_doneFrame;
		public readonly byte[] bytes;
		public readonly string error;

		public WWW(string url)
		{
			byte[] body;
			Http.Send(url, null, out body, out error);
			bytes = body;
			m_doneFrame = Runtime.frame + 1;
		}

		public bool isDone { get { return Runtime.frame >= m_doneFrame; } }
		public override bool keepWaiting { get { return !isDone; } }
		public string text { get { return System.Text.Encoding.UTF8.GetString(bytes); } }
		public Texture2D texture
		{
			get
			{
				Texture2D t = new Texture2D(2, 2);
				t.LoadImage(bytes);
				return t;
			}
		}
		/// <summary>
		/// All three arguments are ignored here and the bytes are always decoded as Ogg; Unity uses
		/// audioType to choose the format.
		/// </summary>
		public AudioClip GetAudioClip(bool threeD, bool stream, AudioType audioType) { return AudioClip.FromOgg("clip", bytes); }
		public void Dispose() { }
	}
}

namespace UnityEngine.Networking
{
	public class DownloadHandler
	{
		public byte[] data { get; internal set; }
		public string text { get { return data == null ? null : System.Text.Encoding.UTF8.GetString(data); } }
	}

	public class DownloadHandlerBuffer : DownloadHandler { }

	public class UnityWebRequestAsyncOperation : AsyncOperation
	{
		internal int doneFrame;
		public override bool isDone { get { return Runtime.frame >= doneFrame; } }
	}

	public class UnityWebRequest : IDisposable
	{
		readonly string m_url;
		readonly WWWForm m_form;
		public DownloadHandler downloadHandler = new DownloadHandlerBuffer();
		public string error { get; private set; }
		public long responseCode { get; private set; }

		UnityWebRequest(string url, WWWForm form) { m_url = url; m_form = form; }
		public static UnityWebRequest Get(string uri) { return new UnityWebRequest(uri, null); }
		public static UnityWebRequest Post(string uri, WWWForm formData) { return new UnityWebRequest(uri, formData); }

		public UnityWebRequestAsyncOperation SendWebRequest()
		{
			byte[] body;
			string err;
			responseCode = Http.Send(m_url, m_form, out body, out err);
			error = err;
			downloadHandler.data = body;
			return new UnityWebRequestAsyncOperation { doneFrame = Runtime.frame + 1 };
		}

		/// <summary>
		/// Empty in this stub; Unity's Dispose aborts a running request and frees its native
		/// resources.
		/// </summary>
		public void Dispose() { }
	}
}
