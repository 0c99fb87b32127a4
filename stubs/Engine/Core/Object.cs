// Stand-in for the Unity engine: objects, game objects, components and behaviours, with Unity's
// lifecycle (Awake, OnEnable, Start, Update, OnDisable, OnDestroy) driven by Runtime.Frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
	/// <summary>
	/// AddComponent does not check this attribute in this stub; Unity refuses a second component of
	/// such a type on one object.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)] public class DisallowMultipleComponent : Attribute { }

	public class Object
	{
		internal bool destroyed;
		string m_name;
		public virtual string name { get { return m_name; } set { m_name = value; } }

		public static implicit operator bool(Object o) { return !ReferenceEquals(o, null) && !o.destroyed; }
		public static bool operator ==(Object a, Object b)
		{
			bool an = ReferenceEquals(a, null) || a.destroyed, bn = ReferenceEquals(b, null) || b.destroyed;
			if (an || bn) return an && bn;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public override bool Equals(object o) { return o is Object ob ? this == ob : (o == null && destroyed); }
		public override int GetHashCode() { return base.GetHashCode(); }
		public override string ToString() { return name; }

		public static void Destroy(Object o) { if (o) Runtime.QueueDestroy(o); }
		public static void DestroyObject(Object o) { Destroy(o); }
		public static void DontDestroyOnLoad(Object o)
		{
			GameObject go = o as GameObject ?? (o as Component)?.gameObject;
			if (go) go.transform.root.gameObject.keep = true;
		}
		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
		public static Object FindObjectOfType(Type t)
		{
			foreach (GameObject go in Runtime.objects.ToArray())
				if (go.activeInHierarchy && !go.prefab)
					foreach (Component c in go.components)
						if (t.IsInstanceOfType(c) && !c.destroyed) return c;
			return null;
		}

		public static Object Instantiate(Object original) { return Runtime.Clone(original, null); }
		public static T Instantiate<T>(T original) where T : Object { return (T)Runtime.Clone(original, null); }
		public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Runtime.Clone(original, parent); }
	}

	public class ScriptableObject : Object { }

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool active = true, keep, prefab;
		public readonly RectTransform transform;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name)
		{
			this.name = name;
			// Every object gets a RectTransform in this stub, whereas Unity gives a plain
			// Transform to objects outside the UI.
			transform = new RectTransform();
			transform.Attach(this);
			components.Add(transform);
			prefab = Runtime.buildingPrefab;
			Runtime.objects.Add(this);
		}

		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return active; } }
		public bool activeInHierarchy { get { return active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

		public Component AddComponent(Type t)
		{
			Component c = (Component)Activator.CreateInstance(t, true);
			c.Attach(this);
			components.Add(c);
			if (t == typeof(Canvas)) transform.sizeDelta = new Vector2(Screen.width, Screen.height);
			if (activeInHierarchy) Runtime.Activate(c);
			return c;
		}
		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component GetComponent(Type t) { return components.FirstOrDefault(c => t.IsInstanceOfType(c) && !c.destroyed); }
		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public T[] GetComponents<T>() { return components.Where(c => c is T && !c.destroyed).Cast<T>().ToArray(); }
		public T GetComponentInChildren<T>(bool includeInactive = false) { return GetComponentsInChildren<T>(includeInactive).FirstOrDefault(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			List<T> found = new List<T>();
			transform.Walk(t => { if (!includeInactive && !t.gameObject.activeInHierarchy) return false; found.AddRange(t.gameObject.GetComponents<T>()); return true; });
			return found.ToArray();
		}

		public void SetActive(bool value)
		{
			if (active == value || destroyed) return;
			bool before = activeInHierarchy;
			active = value;
			if (before != activeInHierarchy) Runtime.ActivationChanged(this, !before);
		}

		public static GameObject Find(string name)
		{
			foreach (GameObject go in Runtime.objects)
				if (go.activeInHierarchy && !go.prefab && go.name == name) return go;
			return null;
		}

		/// <summary>
		/// Calls a method of that name on every component and raises no error when none has one; by
		/// default, Unity's SendMessage logs an error when no receiver exists.
		/// </summary>
		public void SendMessage(string method, object value)
		{
			foreach (Component c in components.ToArray())
			{
				MethodInfo m = c.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				if (m != null) m.Invoke(c, m.GetParameters().Length == 0 ? null : new[] { value });
			}
		}
	}

	public class Component : Object
	{
		GameObject m_gameObject;
		internal void Attach(GameObject go) { m_gameObject = go; }
		public GameObject gameObject { get { return m_gameObject; } }
		public RectTransform transform { get { return m_gameObject.transform; } }
		public override string name { get { return m_gameObject.name; } set { m_gameObject.name = value; } }
		public Component GetComponent(Type t) { return m_gameObject.GetComponent(t); }
		public T GetComponent<T>() { return m_gameObject.GetComponent<T>(); }
		public T[] GetComponents<T>() { return m_gameObject.GetComponents<T>(); }
		public T GetComponentInChildren<T>(bool includeInactive = false) { return m_gameObject.GetComponentInChildren<T>(includeInactive); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return m_gameObject.GetComponentsInChildren<T>(includeInactive); }
	}

	public class Behaviour : Component
	{
		internal bool m_enabled = true;
		internal bool awoken, started;
		public bool enabled
		{
			get { return m_enabled; }
			set
			{
				if (m_enabled == value) return;
				m_enabled = value;
				if (gameObject.activeInHierarchy && awoken) Runtime.Message(this, value ? "OnEnable" : "OnDisable");
			}
		}
		public bool isActiveAndEnabled { get { return m_enabled && gameObject.activeInHierarchy; } }
	}

	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator routine) { return Runtime.StartCoroutine(this, routine); }
	}

	public class Transform : Component, IEnumerable
	{
		internal Transform m_parent;
		internal readonly List<Transform> children = new List<Transform>();
		public Vector3 localScale = Vector3.one, localPosition;

		public Transform parent { get { return m_parent; } set { SetParent(value); } }
		public Transform root { get { return m_parent == null ? this : m_parent.root; } }
		public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }

		public void SetParent(Transform p) { SetParent(p, true); }
		/// <summary>
		/// worldPositionStays is ignored here, so localPosition is always kept; with true, Unity
		/// changes localPosition so that the world position stays the same.
		/// </summary>
		public void SetParent(Transform p, bool worldPositionStays)
		{
			bool before = gameObject.activeInHierarchy;
			if (m_parent != null) m_parent.children.Remove(this);
			m_parent = p;
			if (p != null) p.children.Add(this);
			if (before != gameObject.activeInHierarchy) Runtime.ActivationChanged(gameObject, !before);
		}
		public void SetAsLastSibling() { if (m_parent != null) { m_parent.children.Remove(this); m_parent.children.Add(this); } }

		public Transform Find(string path)
		{
			Transform t = this;
			foreach (string part in path.Split('/'))
			{
				t = t.children.FirstOrDefault(c => c.gameObject.name == part && !c.destroyed);
				if (t == null) return null;
			}
			return t;
		}

		internal void Walk(Func<Transform, bool> visit)
		{
			if (!visit(this)) return;
			foreach (Transform c in children.ToArray()) c.Walk(visit);
		}

		public string path { get { return m_parent == null ? name : m_parent.path + "/" + name; } }
	}

	public class RectTransform : Transform
	{
		public Vector2 anchorMin, anchorMax, pivot = new Vector2(0.5f, 0.5f), sizeDelta;
		public Vector2 anchoredPosition { get { return localPosition; } set { localPosition = value; } }
		public Rect rect { get { return new Rect(-sizeDelta.x * pivot.x, -sizeDelta.y * pivot.y, sizeDelta.x, sizeDelta.y); } }
	}

	public static class RectTransformUtility
	{
		// The canvas covers the screen, so a screen point maps to the canvas centred on its middle.
		public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
		{
			localPoint = new Vector2(screenPoint.x - rect.rect.width / 2, screenPoint.y - rect.rect.height / 2);
			return true;
		}
	}

	public class Camera : Behaviour { }

	public static class Screen
	{
		/// <summary>
		/// Fixed size in this stub; Unity reports the real screen or window size.
		/// </summary>
		public const int width = 720, height = 1280;
	}
}
