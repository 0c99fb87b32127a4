// Stand-in for the Unity player: registers the game's scenes, loads the first one, runs frames at
// 1/60 s and takes typed commands (the touch screen), printing the screen on `show`.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

static class Program
{
	static void Main()
	{
		Runtime.RegisterScene("Init", () =>
		{
			new GameObject("CoreManager").AddComponent<CoreManager>();
			new GameObject("AdsManager").AddComponent<AdsManager>();
			new GameObject("LocalPlayerProfile").AddComponent<LocalPlayerProfile>();
			GameObject init = new GameObject("InitScreen");
			init.AddComponent<Canvas>();
			init.AddComponent<InitScreen>();
		});
		Runtime.RegisterScene("MainMenu", () => UIHelper.Instance.New<MainmenuView>(NewCanvas()));
		Runtime.RegisterScene("Gameplay", () => UIHelper.Instance.New<GameplayView>(NewCanvas()));
		Runtime.RegisterScene("Result", () => UIHelper.Instance.New<ResultView>(NewCanvas()));
		Runtime.RegisterScene("ResultBattle", () => UIHelper.Instance.New<BattleResultView>(NewCanvas()));
		Runtime.LoadScene("Init");
		Frames(1);

		string line;
		// Time moves only while a command runs, and no frame passes while a line is awaited. A
		// Unity player, by contrast, renders frames continuously.
		while (!Runtime.quitRequested && (line = Console.ReadLine()) != null)
		{
			string[] words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0) continue;
			string arg = words.Length > 1 ? words[1] : null;
			switch (words[0])
			{
				case "wait": Frames(Seconds(arg)); break;
				case "tap": Touch(int.Parse(arg), 0); break;
				case "hold":
					string[] a = arg.Split(' ');
					Touch(int.Parse(a[0]), Seconds(a[1]));
					break;
				case "click": Click(arg); Frames(1); break;
				case "key":
					Input.keysDown.Add(Enum.Parse<KeyCode>(arg));
					Frames(1);
					Input.keysDown.Clear();
					break;
				case "pause": Runtime.SendPause(true); Frames(1); break;
				case "resume": Runtime.SendPause(false); Frames(1); break;
				case "show": Show(arg); Frames(1); break;
				case "quit": return;
				default: Console.Error.WriteLine("Unknown command: " + line); break;
			}
		}
	}

	static Transform NewCanvas()
	{
		GameObject canvas = new GameObject("Canvas");
		canvas.AddComponent<Canvas>();
		return canvas.transform;
	}

	static int Seconds(string s) { return Math.Max(1, (int)Math.Round(float.Parse(s, CultureInfo.InvariantCulture) / Time.frameTime)); }

	static void Frames(int n)
	{
		for (int i = 0; i < n && !Runtime.quitRequested; i++) Runtime.Frame();
	}

	// A touch on lane 0-3 at the hit line: begins now, ends after the given frames (at least one).
	static void Touch(int lane, int frames)
	{
		Vector2 position = new Vector2((lane + 0.5f) * Screen.width / 4, Screen.height * 0.2f);
		Input.touches.Add(new UnityEngine.Touch { fingerId = lane, position = position, phase = TouchPhase.Began });
		Frames(1);
		Input.touches.Clear();
		Input.touches.Add(new UnityEngine.Touch { fingerId = lane, position = position, phase = TouchPhase.Stationary });
		Frames(frames - 1);
		Input.touches.Clear();
		Input.touches.Add(new UnityEngine.Touch { fingerId = lane, position = position, phase = TouchPhase.Ended });
		Frames(1);
		Input.touches.Clear();
	}

	static IEnumerable<Transform> All(Transform root)
	{
		yield return root;
		foreach (Transform child in root)
			foreach (Transform t in All(child)) yield return t;
	}

	static IEnumerable<Transform> Live()
	{
		return Runtime.Roots.SelectMany(r => All(r.transform)).Where(t => t.gameObject.activeInHierarchy);
	}

	static bool PathEndsWith(Transform t, string path) { return t.path == path || t.path.EndsWith("/" + path); }

	// The N-th (default first) active, clickable match; a handler's exception is logged, as Unity's event system does.
	static void Click(string arg)
	{
		string[] words = arg.Split(' ');
		int nth = 1;
		bool numbered = words.Length > 1 && int.TryParse(words[words.Length - 1], out nth);
		if (!numbered) nth = 1;
		string path = numbered ? string.Join(" ", words.Take(words.Length - 1)) : arg;
		foreach (Transform t in Live().Where(t => PathEndsWith(t, path)).ToList())
		{
			Button button = t.GetComponent<Button>();
			EventTrigger trigger = t.GetComponent<EventTrigger>();
			bool isButton = button != null && button.enabled && button.interactable;
			// No raycast is made, so a button or trigger covered by another element is still
			// pressed. Unity's event system would hit only the topmost raycast target.
			if (!isButton && (trigger == null || !trigger.enabled) || --nth > 0) continue;
			try
			{
				if (isButton) button.onClick.Invoke();
				else trigger.Press(new Vector2(Screen.width / 2, Screen.height / 2));
			}
			catch (Exception e) { Debug.LogException(e is System.Reflection.TargetInvocationException ? e.InnerException : e); }
			return;
		}
		Console.Error.WriteLine("No button to click: " + arg);
	}

	static string Text(Transform t)
	{
		Text text = t.GetComponent<Text>();
		if (text != null && text.enabled) return text.text;
		TMPro.TextMeshProUGUI tmp = t.GetComponent<TMPro.TextMeshProUGUI>();
		return tmp != null && tmp.enabled ? tmp.text : null;
	}

	// Without a path: each active view, text, partly filled image and button. With one: everything under it, with texts,
	// fills, pictures, text colours other than white and anchored positions.
	static void Show(string path)
	{
		Console.WriteLine("--- screen" + (path == null ? "" : " " + path));
		foreach (Transform t in Live())
		{
			string text = Text(t);
			Button button = t.GetComponent<Button>();
			bool isButton = button != null && button.enabled;
			Image image = t.GetComponent<Image>();
			string fill = image != null && image.enabled && image.fillAmount < 1f ? " fill " + image.fillAmount.ToString("0.##", CultureInfo.InvariantCulture) : "";
			if (path == null)
			{
				if (t.GetComponent<MonoBehaviour>() != null && Resources.Load("prefabs/" + t.name, typeof(GameObject)) != null)
					Console.WriteLine(t.path + " [view]");
				if (text != null) Console.WriteLine(t.path + ": " + text);
				if (fill != "") Console.WriteLine(t.path + fill);
				if (isButton) Console.WriteLine(t.path + " [button" + (button.interactable ? "" : ", disabled") + "]");
				continue;
			}
			if (!UnderPath(t, path)) continue;
			Graphic graphic = t.GetComponent<Graphic>();
			if (graphic != null && !graphic.enabled) continue; // not drawn (e.g. a star not earned)
			string line = t.path + " @" + ((RectTransform)t).anchoredPosition;
			if (text != null) line += ": " + text;
			if (text != null && (graphic.color.r, graphic.color.g, graphic.color.b) != (1f, 1f, 1f)) line += string.Format(CultureInfo.InvariantCulture, " [colour {0:0.##} {1:0.##} {2:0.##}]", graphic.color.r, graphic.color.g, graphic.color.b);
			line += fill;
			if (graphic is RawImage && ((RawImage)graphic).texture != null) line += " [picture]";
			if (isButton) line += " [button" + (button.interactable ? "" : ", disabled") + "]";
			Console.WriteLine(line);
		}
		Console.Out.Flush();
	}

	static bool UnderPath(Transform t, string path)
	{
		for (Transform p = t; p != null; p = p.parent)
			if (PathEndsWith(p, path)) return true;
		return false;
	}
}
