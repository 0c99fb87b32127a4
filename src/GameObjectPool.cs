using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Recycles the views it made: New reuses an inactive one of the same type before making another,
/// and ClearAll hides them all. A clone of the pool starts empty.
/// </summary>
public class GameObjectPool : MonoBehaviour
{
    private List<MonoBehaviour> m_objects = new List<MonoBehaviour>();

    public T New<T>(Transform parent) where T : MonoBehaviour
    {
        foreach (MonoBehaviour obj in m_objects)
        {
            if (obj is T && obj != null && !obj.gameObject.activeSelf)
            {
                obj.transform.SetParent(parent, false);
                obj.transform.SetAsLastSibling();
                obj.gameObject.SetActive(true);
                return (T)obj;
            }
        }

        T component = UIHelper.Instance.New<T>(parent);
        m_objects.Add(component);
        return component;
    }

    public void ClearAll()
    {
        foreach (MonoBehaviour obj in m_objects)
        {
            if (obj != null)
            {
                obj.gameObject.SetActive(false);
            }
        }
    }
}
