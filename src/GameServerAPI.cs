using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Posts forms to the game server and hands back the error (null on success) and the answer text.
/// </summary>
public class GameServerAPI : MonoBehaviour
{
    private static GameServerAPI s_instance = null;
    /// <summary>
    /// Lazily creates the single object on a new GameObject kept across scene loads.
    /// </summary>
    public static GameServerAPI Instance
    {
        get
        {
            if (null == s_instance)
            {
                GameObject gameObject = new GameObject("GameServerAPI");

                DontDestroyOnLoad(gameObject);
                s_instance = gameObject.AddComponent<GameServerAPI>();
            }

            return s_instance;
        }
    }

    public void PostAPI(string url, WWWForm form, Action<string, string> callback)
    {
        StartCoroutine(Post(url, form, callback));
    }

    IEnumerator Post(string url, WWWForm form, Action<string, string> callback)
    {
        UnityWebRequest www = UnityWebRequest.Post(url, form);
        yield return www.SendWebRequest();

        if (callback != null)
        {
            callback(www.error, www.downloadHandler.text);
        }
    }
}
