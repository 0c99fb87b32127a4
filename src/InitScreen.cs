/*
 * First scene. It shows a loading layer, has AssetBundleManager download the music catalogue JSON
 * and, when the download callback runs, tries to parse the saved file and then loads MainMenu
 * through Main.
 */
using UnityEngine;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class InitScreen : MonoBehaviour {
    LoadingLayer m_loadingLayer;
    // Use this for initialization
    void Start () {

        m_loadingLayer = UIHelper.Instance.New<LoadingLayer>(transform);
        m_loadingLayer.Show();

        DownloadConfig();
    }

    private void DownloadConfig()
    {
        string configLink = "http://cdn01.example/dancingtiles/public/all_musics.json";
        // The scene change happens inside this callback, so it waits until the download call
        // reports back.
        AssetBundleManager.Instance.DownloadFile(configLink, 0, () => {
            string szLocalPath = AssetBundleManager.GetLocalFilePath(configLink);
            if (File.Exists(szLocalPath))
            {
                // A parse error is swallowed so that it cannot prevent the scene change below.
                try
                {
                    JArray jAllMusics = JArray.Parse(File.ReadAllText(szLocalPath));
                }
                catch (JsonReaderException)
                {
                }
            }
            // The menus read the bundled catalogue (GameConfigManager.jMusics), so a failed or
            // unreadable download still opens them.
            Main.Instance.LoadScene("MainMenu");
        }, true);
    }
    // Update is called once per frame
    void Update () {
		
	}
}
