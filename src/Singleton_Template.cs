using UnityEngine;

/// <summary>
/// Component singleton: Instance finds the T in the scene or makes an object holding one, kept
/// across scene loads.
/// </summary>
public class Singleton_Template<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T s_instance;

    public static T Instance
    {
        get
        {
            if (s_instance == null)
            {
                s_instance = FindObjectOfType<T>();
                if (s_instance == null)
                {
                    GameObject gameObject = new GameObject(typeof(T).Name);
                    s_instance = gameObject.AddComponent<T>();
                }
                DontDestroyOnLoad(s_instance.gameObject);
            }

            return s_instance;
        }
    }
}
