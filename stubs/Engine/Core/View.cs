// Stand-in for Unity's prefabs: builds a view template from Resources/prefabs/<Type>.json
// (objects with their components and buttons, fields bound to paths, objects that start hidden; see DESIGN.md, Views).
// The template is in no scene: no message reaches it until Instantiate makes a live copy.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
	internal static class View
	{
		const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		internal static GameObject Build(string typeName, string json)
		{
			bool wasBuilding = Runtime.buildingPrefab;
			Runtime.buildingPrefab = true;
			try
			{
				JObject view = JObject.Parse(json);
				GameObject root = new GameObject(typeName);
				Component main = root.AddComponent(FindType(typeName));
				foreach (JProperty p in (view["objects"] as JObject)?.Properties() ?? Enumerable.Empty<JProperty>())
				{
					GameObject go = Path(root, p.Name);
					foreach (string entry in p.Value.Values<string>())
					{
						Match button = Regex.Match(entry, @"^(\w+)=(?:(\w+)\.)?(\w+)(?:\((.*)\))?$");
						string typeOf = button.Success ? button.Groups[1].Value : entry;
						Component c = go.GetComponent(FindType(typeOf)) ?? Add(go, FindType(typeOf));
						// Button=Type.Method: the nearest Type among the button's parents, found at click time.
						if (button.Success)
							((UI.Button)c).onClick.AddPersistent(button.Groups[2].Success ? c : main, button.Groups[2].Success ? FindType(button.Groups[2].Value) : main.GetType(),
								button.Groups[3].Value, button.Groups[4].Success ? button.Groups[4].Value : null);
					}
				}
				foreach (JProperty p in (view["fields"] as JObject)?.Properties() ?? Enumerable.Empty<JProperty>())
				{
					FieldInfo f = Field(main.GetType(), p.Name);
					if (f.FieldType.IsArray)
					{
						Type element = f.FieldType.GetElementType();
						string[] paths = p.Value.Values<string>().ToArray();
						Array values = Array.CreateInstance(element, paths.Length);
						for (int i = 0; i < paths.Length; i++) values.SetValue(Bind(root, paths[i], element), i);
						f.SetValue(main, values);
					}
					else
						f.SetValue(main, Bind(root, (string)p.Value, f.FieldType));
				}
				FillMissing(main);
				foreach (string hidden in view["inactive"]?.Values<string>() ?? Enumerable.Empty<string>())
					Path(root, hidden).active = false;
				return root;
			}
			finally
			{
				Runtime.buildingPrefab = wasBuilding;
			}
		}

		static Type FindType(string name)
		{
			return AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes())
				.First(t => (t.FullName == name || t.Name == name) && typeof(Component).IsAssignableFrom(t));
		}

		static FieldInfo Field(Type type, string name)
		{
			for (Type t = type; t != null; t = t.BaseType)
			{
				FieldInfo f = t.GetField(name, Fields | BindingFlags.DeclaredOnly);
				if (f != null) return f;
			}
			throw new ArgumentException("No field " + name + " in " + type);
		}

		// The object at a path under the root, made with the objects on the way.
		static GameObject Path(GameObject root, string path)
		{
			Transform t = root.transform;
			foreach (string part in path.Split('/'))
			{
				Transform next = t.Find(part);
				if (next == null)
				{
					next = new GameObject(part).transform;
					next.SetParent(t, false);
				}
				t = next;
			}
			return t.gameObject;
		}

		static bool HasView(Type type)
		{
			return typeof(MonoBehaviour).IsAssignableFrom(type) && type.Assembly != typeof(Object).Assembly
				&& Resources.Load("prefabs/" + type.FullName, typeof(GameObject)) != null;
		}

		// A component of that type on the object: a nested view where the type has its own.
		static Component Add(GameObject go, Type type)
		{
			if (!HasView(type))
			{
				Component c = go.AddComponent(type);
				if (c is MonoBehaviour) FillMissing(c);
				return c;
			}
			GameObject nested = (GameObject)Object.Instantiate(Resources.Load("prefabs/" + type.FullName, typeof(GameObject)));
			return Replace(go, nested).GetComponent(type);
		}

		static GameObject Replace(GameObject go, GameObject nested)
		{
			nested.name = go.name;
			nested.transform.SetParent(go.transform.parent, false);
			foreach (Transform child in go.transform.children.ToArray()) child.SetParent(nested.transform, false);
			go.transform.parent.children.Remove(go.transform);
			Runtime.objects.Remove(go);
			return nested;
		}

		static object Bind(GameObject root, string path, Type type)
		{
			GameObject go = Path(root, path);
			if (type == typeof(GameObject)) return go;
			if (type == typeof(Transform) || type == typeof(RectTransform)) return go.transform;
			return go.GetComponent(type) ?? Add(go, type);
		}

		// A serialized field left null and not named gets a child named after it.
		static void FillMissing(Component c)
		{
			for (Type t = c.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(Fields | BindingFlags.DeclaredOnly))
				{
					if (!(f.IsPublic || f.IsDefined(typeof(SerializeField))) || f.GetValue(c) != null) continue;
					if (f.FieldType != typeof(GameObject) && !typeof(Component).IsAssignableFrom(f.FieldType)) continue;
					string name = f.Name.StartsWith("m_") ? f.Name.Substring(2) : f.Name;
					f.SetValue(c, Bind(c.gameObject, name, f.FieldType));
				}
		}
	}
}
