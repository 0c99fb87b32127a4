/*
 * Persistent singleton for scene changes. On first use, Instance creates a GameObject named Main
 * through UIHelper and keeps it across loads. LoadScene places a loading layer under it, then a
 * coroutine runs the async load and feeds progress to the layer each frame. When the load is done,
 * the coroutine destroys the layer and runs the optional callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

[DisallowMultipleComponent]
public class Main : MonoBehaviour
{
    static Main s_instance = null;
    public static Main Instance
    {
        get
        {
            if (s_instance == null)
            {
                s_instance = UIHelper.Instance.New<Main>(null);
                var go = s_instance.gameObject;
                go.name = "Main";
                // DontDestroyOnLoad keeps this object, and the coroutine it runs, alive through
                // the scene switch it starts.
                DontDestroyOnLoad(go);
            }
            return s_instance;
        }
    }

    public void LoadScene(string sceneName, Action cb = null)
    {
        LoadingLayer loadingLayer = UIHelper.Instance.New<LoadingLayer>(transform);
        loadingLayer.Show();

        this.StartCoroutine(this.LoadAsyncScene(sceneName, loadingLayer, cb));
    }

    private IEnumerator LoadAsyncScene(string sceneName, LoadingLayer loadingLayer, Action cb)
    {
        AsyncOperation asyncLoad = SceneManager.LoadSceneAsync(sceneName);
        while (!asyncLoad.isDone)
        {
            loadingLayer.UpdateProcessStep(asyncLoad.progress);
            yield return null;
        }

        if (loadingLayer != null)
        {
            // The callback runs after the layer is destroyed, once the new scene has finished
            // loading.
            DestroyObject(loadingLayer.gameObject);
        }

        if (cb != null)
        {
            cb();
        }
    }

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }
}
