// Stand-in for Unity's UI (UnityEngine.UI, Events, EventSystems), TextMesh Pro and LeanTween:
// components that hold what the screen shows, buttons and triggers that the player clicks.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Canvas : Behaviour
	{
		public Camera worldCamera;
	}

	public class Animation : Behaviour
	{
		public bool isPlaying { get; private set; }
		/// <summary>
		/// Play only sets isPlaying, which then stays true until Stop is called; Unity's Animation
		/// plays its default clip, returns false when there is none, and isPlaying turns false when
		/// the clip ends.
		/// </summary>
		public bool Play() { isPlaying = true; return true; }
		public void Stop() { isPlaying = false; }
	}

	public class LTDescr
	{
		internal GameObject target;
		internal float from, to, duration, elapsed;
		internal int loops = 1;
		internal Action<float> onUpdate;
		internal Action onComplete;
		public LTDescr setOnComplete(Action onComplete) { this.onComplete = onComplete; return this; }
		public LTDescr setLoopPingPong() { loops = -1; return this; }
		public LTDescr setLoopPingPong(int loops) { this.loops = loops * 2; return this; }
		public LTDescr setOnUpdate(Action<float> onUpdate) { this.onUpdate = onUpdate; return this; }
	}

	// Tweens advance every frame with the scaled frame time; a ping-pong runs there and back.
	public static class LeanTween
	{
		static readonly List<LTDescr> s_tweens = new List<LTDescr>();
		static LeanTween() { Runtime.everyFrame += Advance; }

		public static LTDescr value(GameObject gameObject, float from, float to, float time)
		{
			LTDescr d = new LTDescr { target = gameObject, from = from, to = to, duration = time };
			s_tweens.Add(d);
			return d;
		}

		public static void cancel(GameObject gameObject) { s_tweens.RemoveAll(d => d.target == gameObject || ReferenceEquals(d.target, gameObject)); }

		static void Advance()
		{
			foreach (LTDescr d in s_tweens.ToArray())
			{
				if (d.target == null) { s_tweens.Remove(d); continue; }
				d.elapsed += Time.deltaTime;
				int leg = (int)(d.elapsed / d.duration);
				bool finished = d.loops >= 0 && leg >= Math.Max(d.loops, 1);
				float t = finished ? 1f : d.elapsed / d.duration - leg;
				if (d.loops != 1 && (finished ? Math.Max(d.loops, 1) - 1 : leg) % 2 == 1) t = 1f - t;
				d.onUpdate?.Invoke(d.from + (d.to - d.from) * t);
				if (finished) { s_tweens.Remove(d); d.onComplete?.Invoke(); }
			}
		}
	}
}

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	public abstract class UnityEventBase
	{
		// Calls wired in a view (the inspector's persistent listeners): a method of a component of that
		// type, the target itself or the nearest among its parents.
		internal readonly List<(Component target, MethodInfo method, object[] args)> persistent = new List<(Component, MethodInfo, object[])>();

		internal void AddPersistent(Component target, Type type, string method, string arg)
		{
			MethodInfo m = type.GetMethods().First(x => x.Name == method && x.GetParameters().Length == (arg == null ? 0 : 1));
			object[] args = arg == null ? new object[0] : new[] { Convert.ChangeType(arg, m.GetParameters()[0].ParameterType) };
			persistent.Add((target, m, args));
		}

		internal UnityEventBase CloneFor(Dictionary<Object, Object> map)
		{
			UnityEventBase copy = (UnityEventBase)Activator.CreateInstance(GetType(), true);
			foreach (var p in persistent)
				copy.persistent.Add(((Component)Runtime.Remap(p.target, map), p.method, p.args));
			return copy;
		}

		protected void InvokePersistent()
		{
			// Unity calls each persistent listener on its own target object; here the method runs
			// on the first component of its declaring type found on the target's object or its
			// parents, and a listener that finds none is skipped.
			foreach (var p in persistent.ToArray())
				for (Transform t = p.target.transform; t != null; t = t.parent)
					if (t.GetComponent(p.method.ReflectedType) != null)
					{
						p.method.Invoke(t.GetComponent(p.method.ReflectedType), p.args);
						break;
					}
		}
	}

	public class UnityEvent : UnityEventBase
	{
		readonly List<UnityAction> m_listeners = new List<UnityAction>();
		public void AddListener(UnityAction call) { m_listeners.Add(call); }
		public void RemoveListener(UnityAction call) { m_listeners.Remove(call); }
		public void RemoveAllListeners() { m_listeners.Clear(); }
		public void Invoke()
		{
			InvokePersistent();
			foreach (UnityAction a in m_listeners.ToArray()) a();
		}
	}

	public class UnityEvent<T0> : UnityEventBase
	{
		readonly List<UnityAction<T0>> m_listeners = new List<UnityAction<T0>>();
		public void AddListener(UnityAction<T0> call) { m_listeners.Add(call); }
		public void RemoveAllListeners() { m_listeners.Clear(); }
		public void Invoke(T0 arg)
		{
			InvokePersistent();
			foreach (UnityAction<T0> a in m_listeners.ToArray()) a(arg);
		}
	}
}

namespace UnityEngine.EventSystems
{
	public class BaseEventData { }

	public class PointerEventData : BaseEventData
	{
		public Vector2 position;
	}

	public enum EventTriggerType { PointerEnter, PointerExit, PointerDown, PointerUp, PointerClick }

	public class EventTrigger : MonoBehaviour
	{
		public class TriggerEvent : Events.UnityEvent<BaseEventData> { }

		public class Entry
		{
			public EventTriggerType eventID;
			public TriggerEvent callback = new TriggerEvent();
		}

		public List<Entry> triggers = new List<Entry>();

		// What a touch on this object does: down, up, then click.
		public void Press(Vector2 position)
		{
			PointerEventData data = new PointerEventData { position = position };
			foreach (EventTriggerType type in new[] { EventTriggerType.PointerDown, EventTriggerType.PointerUp, EventTriggerType.PointerClick })
				foreach (Entry e in triggers.Where(t => t.eventID == type).ToArray())
					e.callback.Invoke(data);
		}
	}
}

namespace UnityEngine.UI
{
	public class Graphic : Behaviour
	{
		public Color color = Color.white;
		public RectTransform rectTransform { get { return transform; } }
	}

	public class Image : Graphic
	{
		public Sprite sprite;
		public float fillAmount = 1f;
	}

	public class RawImage : Graphic
	{
		public Texture texture;
	}

	public class Text : Graphic
	{
		public string text = "";
	}

	public class Mask : Behaviour { }

	public class Selectable : Behaviour
	{
		public enum Transition { None, ColorTint, SpriteSwap, Animation }
		public Transition transition = Transition.ColorTint;
		public bool interactable = true;
		/// <summary>
		/// Unity returns the targetGraphic as an Image and also lets it be set; this stub returns
		/// the Image on the same object and has no setter.
		/// </summary>
		public Image image { get { return GetComponent<Image>(); } }
	}

	public class Button : Selectable
	{
		public class ButtonClickedEvent : Events.UnityEvent { }
		public ButtonClickedEvent onClick = new ButtonClickedEvent();
	}
}

namespace TMPro
{
	public class TextMeshProUGUI : UnityEngine.UI.Graphic
	{
		public string text = "";
	}
}
