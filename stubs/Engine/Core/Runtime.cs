// Stand-in for the Unity engine's player loop: frames, lifecycle messages, coroutines, delayed
// destruction, Instantiate and scene loading. The player (stubs/Player) drives it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class Runtime
	{
		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static bool buildingPrefab;
		internal static event Action everyFrame;
		static readonly List<Object> pendingDestroy = new List<Object>();
		static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
		static string pendingScene;
		static AsyncOperation pendingSceneLoad;

		public static int frame;
		public static bool quitRequested;
		public static IEnumerable<GameObject> Roots { get { return objects.Where(o => !o.prefab && o.transform.parent == null).ToList(); } }

		public static void RegisterScene(string name, Action build) { scenes[name] = build; }

		internal static AsyncOperation LoadSceneAsync(string name)
		{
			// Only the last name asked for before the frame ends is loaded here, and an earlier
			// operation is never marked done, whereas Unity loads each requested scene in turn.
			pendingScene = name;
			pendingSceneLoad = new AsyncOperation();
			return pendingSceneLoad;
		}

		public static void LoadScene(string name)
		{
			foreach (GameObject go in Roots)
				if (!go.keep) DestroyNow(go);
			Debug.Log("Scene " + name);
			scenes[name]();
		}

		public static void Frame()
		{
			// Behaviours made by a Start get their own Start in the same pass, before any Update.
			Behaviour[] behaviours;
			for (bool again = true; again; )
			{
				again = false;
				behaviours = Behaviours();
				foreach (Behaviour b in behaviours)
					if (b is MonoBehaviour && !b.started && b.awoken && b.isActiveAndEnabled && !b.destroyed)
					{
						b.started = again = true;
						Message(b, "Start");
					}
			}
			behaviours = Behaviours();
			foreach (Behaviour b in behaviours)
				if (b.started && b.isActiveAndEnabled && !b.destroyed) Message(b, "Update");
			foreach (Coroutine c in coroutines.ToArray())
			{
				if (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy) { coroutines.Remove(c); c.done = true; }
				else if (c.wait()) Step(c);
			}
			everyFrame?.Invoke();
			foreach (Object o in pendingDestroy.ToArray()) DestroyNow(o);
			pendingDestroy.Clear();
			if (pendingScene != null)
			{
				string name = pendingScene;
				AsyncOperation op = pendingSceneLoad;
				pendingScene = null;
				LoadScene(name);
				op.progress = 1f;
				op.done = true;
			}
			Time.Advance();
			frame++;
		}

		public static void SendPause(bool paused)
		{
			foreach (Behaviour b in Behaviours())
				if (b.isActiveAndEnabled && b.awoken) Message(b, "OnApplicationPause", paused);
		}

		static Behaviour[] Behaviours()
		{
			return objects.Where(o => !o.prefab).SelectMany(o => o.components).OfType<Behaviour>().ToArray();
		}

		internal static void Message(Component target, string name, params object[] args)
		{
			MethodInfo m;
			if (!methods.TryGetValue((target.GetType(), name), out m))
			{
				for (Type t = target.GetType(); t != null && m == null; t = t.BaseType)
					m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.FirstOrDefault(x => x.Name == name && x.GetParameters().Length == args.Length);
				methods[(target.GetType(), name)] = m;
			}
			if (m == null || target.gameObject.prefab) return;
			object r;
			try { r = m.Invoke(target, args); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return; }
			if (r is IEnumerator e2) StartCoroutine((MonoBehaviour)target, e2);
		}

		// Awake (once) then OnEnable for a behaviour whose object is now active in the hierarchy.
		internal static void Activate(Component c)
		{
			Behaviour b = c as Behaviour;
			if (b == null || c.gameObject.prefab || b.destroyed) return;
			if (!b.awoken) { b.awoken = true; Message(b, "Awake"); }
			if (b.enabled && !b.destroyed && c.gameObject.activeInHierarchy) Message(b, "OnEnable");
		}

		internal static void ActivationChanged(GameObject go, bool nowActive)
		{
			List<Component> all = new List<Component>();
			go.transform.Walk(t => { if (t != go.transform && !t.gameObject.active) return false; all.AddRange(t.gameObject.components); return true; });
			foreach (Component c in all)
			{
				if (nowActive) Activate(c);
				else if (c is Behaviour b && b.awoken && b.enabled) Message(b, "OnDisable");
			}
		}

		internal static void QueueDestroy(Object o) { if (!pendingDestroy.Contains(o)) pendingDestroy.Add(o); }

		static void DestroyNow(Object o)
		{
			if (o.destroyed) return;
			GameObject go = o as GameObject;
			if (go == null)
			{
				Component c = (Component)o;
				if (c is Behaviour b && b.awoken)
				{
					if (b.isActiveAndEnabled) Message(b, "OnDisable");
					Message(b, "OnDestroy");
				}
				c.gameObject.components.Remove(c);
				c.destroyed = true;
				return;
			}
			if (go.activeInHierarchy) ActivationChanged(go, false);
			List<Transform> all = new List<Transform>();
			go.transform.Walk(t => { all.Add(t); return true; });
			foreach (Transform t in all)
				foreach (Component c in t.gameObject.components.ToArray())
					if (c is Behaviour b && b.awoken) Message(b, "OnDestroy");
			foreach (Transform t in all)
			{
				foreach (Component c in t.gameObject.components) c.destroyed = true;
				t.gameObject.destroyed = true;
				objects.Remove(t.gameObject);
			}
			if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
		}

		public static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			Coroutine c = new Coroutine { owner = owner, routine = routine };
			coroutines.Add(c);
			Step(c);
			return c;
		}

		static void Step(Coroutine c)
		{
			bool more;
			try { more = c.routine.MoveNext(); }
			catch (Exception e) { Debug.LogException(e); more = false; }
			if (!more)
			{
				c.done = true;
				coroutines.Remove(c);
				return;
			}
			object y = c.routine.Current;
			if (y is WaitForSeconds ws) { float until = Time.time + ws.seconds; c.wait = () => Time.time >= until; }
			else if (y is Coroutine co) c.wait = () => co.done;
			else if (y is IEnumerator nested) { Coroutine n = StartCoroutine(c.owner, nested); c.wait = () => n.done; }
			else if (y is AsyncOperation op) c.wait = () => op.isDone;
			else if (y is CustomYieldInstruction cy) c.wait = () => !cy.keepWaiting;
			else { int next = frame + 1; c.wait = () => frame >= next; }
		}

		// Instantiate: clones the hierarchy (into a view template while one is being built), copies serialized fields and remaps references that
		// point inside it; the clone's behaviours get Awake and OnEnable at once.
		internal static Object Clone(Object original, Transform parent)
		{
			GameObject source = original as GameObject ?? ((Component)original).gameObject;
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject copy = CloneObjects(source, map);
			foreach (KeyValuePair<Object, Object> pair in map.ToList())
				if (pair.Key is Component)
				{
					CopyFields(pair.Key, pair.Value, map);
					if (pair.Key is Behaviour b) ((Behaviour)pair.Value).m_enabled = b.m_enabled;
				}
			if (parent != null) copy.transform.SetParent(parent, false);
			if (copy.activeInHierarchy && !copy.prefab) ActivationChanged(copy, true);
			return map[original];
		}

		static GameObject CloneObjects(GameObject source, Dictionary<Object, Object> map)
		{
			// The copy keeps the source's name in this stub; Unity adds (Clone) to the name of an
			// instantiated root object.
			GameObject copy = new GameObject(source.name);
			copy.active = source.active;
			map[source] = copy;
			map[source.transform] = copy.transform;
			foreach (Component c in source.components)
			{
				if (c is Transform) continue;
				Component n = (Component)Activator.CreateInstance(c.GetType(), true);
				n.Attach(copy);
				copy.components.Add(n);
				map[c] = n;
			}
			foreach (Transform child in source.transform.children)
			{
				GameObject cc = CloneObjects(child.gameObject, map);
				cc.transform.m_parent = copy.transform;
				copy.transform.children.Add(cc.transform);
			}
			return copy;
		}

		static void CopyFields(Object from, Object to, Dictionary<Object, Object> map)
		{
			bool engine = from.GetType().Assembly == typeof(Object).Assembly;
			for (Type t = from.GetType(); t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (t == typeof(Transform) && f.Name == "children" || f.Name == "m_parent") continue;
					if (engine || f.IsPublic && !f.Attributes.HasFlag(FieldAttributes.NotSerialized) || f.IsDefined(typeof(SerializeField)))
						f.SetValue(to, Remap(f.GetValue(from), map));
				}
		}

		internal static object Remap(object value, Dictionary<Object, Object> map)
		{
			if (value is Object o) return o != null && map.TryGetValue(o, out Object n) ? n : value;
			if (value is Array a)
			{
				Array copy = (Array)a.Clone();
				for (int i = 0; i < a.Length; i++) copy.SetValue(Remap(a.GetValue(i), map), i);
				return copy;
			}
			if (value is IList list && value.GetType().IsGenericType)
			{
				IList copy = (IList)Activator.CreateInstance(value.GetType());
				foreach (object x in list) copy.Add(Remap(x, map));
				return copy;
			}
			if (value is Events.UnityEventBase e) return e.CloneFor(map);
			// Other reference values, such as plain class objects, are shared with the original
			// here, while Unity's Instantiate gives the copy its own instances of serializable
			// classes.
			return value;
		}
	}

	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal Func<bool> wait;
		internal bool done;
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public abstract class CustomYieldInstruction
	{
		public abstract bool keepWaiting { get; }
	}

	public class AsyncOperation : YieldInstruction
	{
		internal bool done;
		public float progress;
		public virtual bool isDone { get { return done; } }
	}

	public static class Time
	{
		/// <summary>
		/// Every frame counts as exactly a sixtieth of a second here, so time follows the frame
		/// count; Unity measures the real time between frames.
		/// </summary>
		public const float frameTime = 1f / 60f;
		public static float timeScale = 1f;
		public static float time { get; private set; }
		public static int frameCount { get { return Runtime.frame; } }
		public static float deltaTime { get { return frameTime * timeScale; } }
		public static float unscaledDeltaTime { get { return frameTime; } }
		internal static void Advance() { time += deltaTime; }
	}
}

namespace UnityEngine.SceneManagement
{
	public static class SceneManager
	{
		public static AsyncOperation LoadSceneAsync(string sceneName) { return Runtime.LoadSceneAsync(sceneName); }
	}
}
