/*
 * Lazily created singleton that is kept across scene loads. Its New<T> instantiates a UI prefab
 * loaded from Resources under prefabs/ and named by T's full type name, then attaches it under the
 * given parent.
 */
using UnityEngine;

public class UIHelper : MonoBehaviour
{
	private static UIHelper s_instance;

	public static UIHelper Instance
	{
		get
		{
			if (s_instance == null) {
				GameObject holder = new GameObject("UIHelper");
				DontDestroyOnLoad(holder);
				s_instance = holder.AddComponent<UIHelper>();
			}

			return s_instance;
		}
	}

	private void Start()
	{
	}

	public T New<T>(Transform parentHolder) where T : MonoBehaviour
	{
		string prefabName = typeof(T).FullName;
		Object prefab = Resources.Load(string.Format("prefabs/{0}", prefabName), typeof(GameObject));
		// Returns null when no prefab with that name exists.
		GameObject go = prefab == null ? null : Instantiate(prefab) as GameObject;
		if (go == null)
			return null;

		go.gameObject.SetActive(true);

		T component = go.GetComponent<T>();
		// Passing false keeps the prefab's local layout; scale and anchored position are then
		// reset. The prefab root must carry both T and a RectTransform.
		component.transform.SetParent(parentHolder, false);
		component.transform.localScale = Vector3.one;
		component.GetComponent<RectTransform>().anchoredPosition = Vector3.zero;
		return component;
	}

	private void Update()
	{
	}
}
