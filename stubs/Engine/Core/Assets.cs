// Stand-in for the Unity engine's assets: Resources (read from the Resources/ folder beside the
// program), text, textures, sprites, audio clips (Ogg Vorbis, length from NVorbis) and audio
// sources whose time advances with the frames.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public static class Resources
	{
		static readonly Dictionary<string, GameObject> s_views = new Dictionary<string, GameObject>();
		static string Root { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

		// The file with that name (any extension, any case) under Resources/, or null.
		static string FindFile(string path, string extension = null)
		{
			string dir = Path.Combine(Root, Path.GetDirectoryName(path) ?? "");
			if (!Directory.Exists(dir)) return null;
			string name = Path.GetFileName(path);
			return Directory.GetFiles(dir).FirstOrDefault(f => string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase)
				&& (extension == null || Path.GetExtension(f) == extension));
		}

		public static Object Load(string path, Type type)
		{
			if (type == typeof(GameObject))
			{
				GameObject view;
				if (!s_views.TryGetValue(path, out view))
				{
					string file = FindFile(path, ".json");
					view = file == null ? null : View.Build(Path.GetFileName(path), File.ReadAllText(file));
					s_views[path] = view;
				}
				return view;
			}
			if (type == typeof(AudioClip))
			{
				string file = FindFile(path, ".ogg");
				return file == null ? null : AudioClip.FromOgg(Path.GetFileName(path), File.ReadAllBytes(file));
			}
			if (type == typeof(Sprite) || type == typeof(Texture) || type == typeof(Texture2D))
			{
				string file = FindFile(path, ".png");
				if (file == null) return null;
				Texture2D texture = new Texture2D(2, 2);
				texture.LoadImage(File.ReadAllBytes(file));
				return type == typeof(Sprite) ? new Sprite { texture = texture } : texture;
			}
			if (type == typeof(TextAsset))
			{
				string file = FindFile(path);
				return file == null ? null : new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(path) };
			}
			// Any other type gives null in this stub, while Unity loads any asset type stored
			// under Resources.
			return null;
		}

		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

		public static ResourceRequest LoadAsync<T>(string path) where T : Object
		{
			// The request is already finished when returned here, whereas in Unity an asynchronous
			// load completes on a later frame.
			return new ResourceRequest { asset = Load<T>(path), done = true };
		}
	}

	public class ResourceRequest : AsyncOperation
	{
		public Object asset;
	}

	public class TextAsset : Object
	{
		public readonly byte[] bytes;
		public TextAsset(byte[] bytes) { this.bytes = bytes; }
		public string text { get { return System.Text.Encoding.UTF8.GetString(bytes); } }
	}

	public class Texture : Object
	{
		public int width, height;
	}

	public class Texture2D : Texture
	{
		public byte[] data;
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
		public bool LoadImage(byte[] bytes)
		{
			data = bytes;
			if (bytes.Length >= 24)
			{
				width = bytes[16] << 24 | bytes[17] << 16 | bytes[18] << 8 | bytes[19];
				height = bytes[20] << 24 | bytes[21] << 16 | bytes[22] << 8 | bytes[23];
			}
			// Always true here and no pixels are decoded; Unity decodes the image and returns
			// false for data it cannot read.
			return true;
		}
	}

	public class Sprite : Object
	{
		public Texture2D texture;
	}

	public class AssetBundle : Object
	{
		/// <summary>
		/// Any existing file gives an empty bundle in this stub; Unity reads the file and gives
		/// null when it is not a bundle.
		/// </summary>
		public static AssetBundle LoadFromFile(string path) { return File.Exists(path) ? new AssetBundle() : null; }
	}

	public enum AudioType { OGGVORBIS }

	public class AudioClip : Object
	{
		public float length;
		internal static AudioClip FromOgg(string name, byte[] bytes)
		{
			using (NVorbis.VorbisReader reader = new NVorbis.VorbisReader(new MemoryStream(bytes), true))
				return new AudioClip { name = name, length = (float)reader.TotalTime.TotalSeconds };
		}
		public bool LoadAudioData() { return true; }
	}

	public static class AudioListener
	{
		public static bool pause;
	}

	// Time advances by the frame time times the pitch while playing, and stops at the clip's end.
	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float pitch = 1f;
		public bool isPlaying { get; private set; }
		float m_time;
		public float time { get { return m_time; } set { m_time = value; } }

		public AudioSource() { Runtime.everyFrame += Advance; }

		void Advance()
		{
			if (destroyed) { Runtime.everyFrame -= Advance; return; }
			if (!isPlaying || AudioListener.pause) return;
			m_time += Time.unscaledDeltaTime * pitch;
			if (clip == null || m_time >= clip.length) { isPlaying = false; m_time = 0f; }
		}

		public void Play() { if (clip != null) isPlaying = true; }
		public void Pause() { isPlaying = false; }
		public void Stop() { isPlaying = false; m_time = 0f; }
	}
}
