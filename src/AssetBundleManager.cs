/*
 * Loads audio and text from Resources or local files, and keeps remote files mirrored under the
 * persistent data path, checked by CRC. DownloadFile registers a URL in a table keyed by its local
 * path. Update starts at most MAX_THREAD downloads at a time from that table, and IDownloadFile
 * fetches, verifies and saves each file before marking it done. WaitFinish runs a caller's
 * callback once the entry is marked cached, which happens after failures as well as successes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

[DisallowMultipleComponent]
public class AssetBundleManager : MonoBehaviour
{
    private static AssetBundleManager s_instance = null;
    /// <summary>
    /// Lazily creates the singleton on a new GameObject that survives scene loads, so the first
    /// access from anywhere sets up the manager.
    /// </summary>
    public static AssetBundleManager Instance
    {
        get
        {
            if (null == s_instance)
            {
                GameObject gameObject = new GameObject("AssetBundleManager");

                DontDestroyOnLoad(gameObject);
                s_instance = gameObject.AddComponent<AssetBundleManager>();
            }

            return s_instance;
        }
    }
    private void Start()
    {

    }


    /// <summary>
    /// Per-file download state. cached means the work for this file has ended (saved or given up),
    /// and downloading means a coroutine is in flight. nbTry must be positive for Update to start
    /// the download. crc is the expected checksum, where 0 means no check.
    /// </summary>
    private class DownloadItemInfo
    {
        public string url;
        public bool cached;
        public bool downloading;
        public int nbTry;
        public long crc;

        public DownloadItemInfo()
        {
            Reset();
        }

        public void Reset()
        {
            url = string.Empty;
            cached = false;
            downloading = false;
            nbTry = 0;
            crc = 0;
        }
    }

    /// <summary>
    /// Cap on concurrent download coroutines, also used as the initial nbTry for pending entries.
    /// </summary>
    private const int MAX_THREAD = 2;

    private Dictionary<string, AssetBundle> m_cachedAssetBundles = new Dictionary<string, AssetBundle>();
    /// <summary>
    /// Keyed by the local file path from GetLocalFilePath, so URLs that map to the same file share
    /// one entry.
    /// </summary>
    private Dictionary<string, DownloadItemInfo> m_cachedDownloadItemInfos = new Dictionary<string, DownloadItemInfo>();
    /// <summary>
    /// URLs whose download or CRC check failed, kept for this component's lifetime.
    /// </summary>
    private List<string> m_tempFailedList = new List<string>();
    public TextAsset LoadTextAsset(string name, string assetName)
    {
        return Resources.Load<TextAsset>(name.ToLower());
    }

    private AssetBundle GetAssetBundle(string assetName)
    {
        // Bundles are cached by name, so each name is loaded from StreamingAssets at most once.
        if (m_cachedAssetBundles.ContainsKey(assetName))
            return m_cachedAssetBundles[assetName];

        string path = Path.Combine(Application.streamingAssetsPath, assetName);
        AssetBundle assetBundle = AssetBundle.LoadFromFile(path);
        m_cachedAssetBundles.Add(assetName, assetBundle);

        return assetBundle;
    }

    public void LoadMusicFromAssets(string name, Action<AudioClip> cb)
    {
        StartCoroutine(ILoadMusicFromAssets(name, cb));
    }

    private IEnumerator ILoadMusicFromAssets(string name, Action<AudioClip> cb)
    {
        ResourceRequest req = Resources.LoadAsync<AudioClip>(name.ToLower());
        // Polls the request every 10 ms. The callback gets null if the loaded asset is not an
        // AudioClip.
        while (!req.isDone)
        {
            yield return new WaitForSeconds(0.01f);
        }

        AudioClip clip = req.asset as AudioClip;
        cb.Invoke(clip);
    }

    public void LoadMusicFromFile(string path, Action<AudioClip> cb)
    {
        StartCoroutine(ILoadMusicFromFile(path, cb));
    }

    private IEnumerator ILoadMusicFromFile(string url, Action<AudioClip> cb)
    {
        string path = "file://" + GetLocalFilePath(url);
        using (WWW www = new WWW(path))
        {
            while (!www.isDone)
            {
                yield return new WaitForSeconds(0.01f);
            }

            AudioClip clip = null;
            if (string.IsNullOrEmpty(www.error))
            {
                try
                {
                    // Decodes as streamed Ogg Vorbis. Any exception or request error leaves clip
                    // null, and cb is invoked in every case, so callers must handle null.
                    clip = www.GetAudioClip(true, true, AudioType.OGGVORBIS);
                    if (clip != null)
                        clip.LoadAudioData();
                }
                catch (System.Exception e)
                {
                    clip = null;
                    Debug.LogErrorFormat("Load clip error {0} : {1}", e.Message, path);
                }
            }
            else
            {
                Debug.LogErrorFormat("Load clip error {0} : {1}", www.error, path);
            }
            cb(clip);
        }
    }

    public static string GetLocalFilePath(string url)
    {
        string cacheFileName = string.Empty;
        // For http(s) URLs, the scheme and host are dropped by cutting at the first '/' found from
        // index 8; a URL without such a slash is used whole. The result is lowercased, so
        // "Music/A.ogg" becomes persistentDataPath + "/music/a.ogg".
        if (url.StartsWith("http"))
        {
            int k = url.IndexOf('/', "https://".Length);
            if (k == -1)
            {
                cacheFileName = url;
            }
            else
            {
                cacheFileName = url.Substring(k + 1);
            }
        }
        else
        {
            cacheFileName = url;
        }

        return Application.persistentDataPath + '/' + cacheFileName.ToLower();
    }

    public static void SaveFile(string fileName, byte[] bytes)
    {
        string foldName = Path.GetDirectoryName(fileName);
        if (!Directory.Exists(foldName))
        {
            Directory.CreateDirectory(foldName);
        }
        else if (File.Exists(fileName))
        {
            File.Delete(fileName);
        }
        File.WriteAllBytes(fileName, bytes);
    }

    public bool IsDownloadedFile(string url)
    {
        string fileName = GetLocalFilePath(url);
        return File.Exists(fileName);
    }

    public void DownloadFile(string url, long crc, Action cb, bool bForce = false)
    {
        string fileName = GetLocalFilePath(url);
        // On the first request for this file, the entry starts pending with nbTry = MAX_THREAD so
        // Update will schedule it, unless a local copy passes the check below.
        if (!m_cachedDownloadItemInfos.ContainsKey(fileName))
        {
            // check
            DownloadItemInfo downloadItem = new DownloadItemInfo();
            downloadItem.url = url;
            downloadItem.nbTry = MAX_THREAD;
            downloadItem.crc = crc;
            m_cachedDownloadItemInfos.Add(fileName, downloadItem);

            // check
            if (IsDownloadedFile(url))
            {
                long fileCRC = CRCChecksum.getCRC(File.ReadAllBytes(fileName));
                // With crc 0, any existing file is accepted. A forced request or a checksum
                // mismatch deletes the file and leaves the entry pending for a fresh download.
                if (bForce || (crc != 0 && crc != fileCRC))
                {
                    File.Delete(fileName);
                }
                else
                {
                    downloadItem.cached = true;
                    downloadItem.nbTry = 0;
                }
            }
        }
        else
        {
            // A URL that failed earlier is not retried; the callback runs immediately.
            if (m_tempFailedList.Contains(url))
            {
                Debug.LogWarningFormat("Skip [{0}] because prev failuare!", url);
                if (cb != null)
                    cb();
                return;
             }

            // A known entry is queued again if it has not finished or if the expected crc changed.
            // bForce is not consulted on this path.
            DownloadItemInfo downloadItem = m_cachedDownloadItemInfos[fileName];
            //  Update? 
            if (!downloadItem.cached || downloadItem.crc != crc)
            {
                downloadItem.cached = false;
                downloadItem.nbTry = MAX_THREAD;
                downloadItem.crc = crc;
            }
        }
        if (cb != null)
            StartCoroutine(WaitFinish(url, cb));
    }

    IEnumerator WaitFinish(string url, Action cb)
    {
        string fileName = GetLocalFilePath(url);
        DownloadItemInfo downloadItem = m_cachedDownloadItemInfos[fileName];
        // cached is set after both success and failure, so this loop ends either way and cb cannot
        // tell which happened.
        while (!downloadItem.cached)
        {
            yield return new WaitForSeconds(0.01f);
        }

        if (cb != null)
            cb();
    }


    IEnumerator IDownloadFile(string url)
    {
        string fileName = GetLocalFilePath(url);

        // Appends a random query value from 1 to 99998 so each request URL differs.
        string ranVersionUrl = url + "?v=" + UnityEngine.Random.Range(1, 99999).ToString();

        using (UnityWebRequest www = UnityWebRequest.Get(ranVersionUrl))
        {
            www.downloadHandler = new DownloadHandlerBuffer();

            yield return www.SendWebRequest();

            DownloadItemInfo downloadItem = m_cachedDownloadItemInfos[fileName];
            downloadItem.downloading = false;
            if (www.error == null)
            {
                long ucrc = CRCChecksum.getCRC(www.downloadHandler.data);
                // A mismatched body is not saved. The entry is marked finished and the URL joins
                // the failed list, so later DownloadFile calls skip it.
                if (downloadItem.crc != 0 && downloadItem.crc != ucrc)
                {
                    Debug.LogFormat("DownloadFile error crc not match {0}: {1} != {2}!!!", url, downloadItem.crc, ucrc);
                    downloadItem.cached = true;
                    if (!m_tempFailedList.Contains(url))
                        m_tempFailedList.Add(url);
                }
                else
                {
                    SaveFile(fileName, www.downloadHandler.data);
                    downloadItem.cached = true;
                }

            }
            else
            {
                Debug.LogFormat("DownloadFile error {0}:{1}!!!", www.responseCode, url);
                downloadItem.cached = true;
                if (!m_tempFailedList.Contains(url))
                    m_tempFailedList.Add(url);
            }
        }
    }

    /// <summary>
    /// Makes two passes over the table. The first counts in-flight downloads and pending entries;
    /// the second starts pending ones until MAX_THREAD are in flight or none remain. With 1
    /// downloading and 3 pending, one is started, nbDownloading reaches 2 and the loop stops.
    /// </summary>
    private void Update()
    {
        // count loading and loaded item. start a new loading if needed.
        int nbNotCached = 0;
        int nbDownloading = 0;
        foreach (var item in m_cachedDownloadItemInfos)
        {
            DownloadItemInfo info = item.Value;
            if (!info.cached)
            {
                if (info.downloading)
                {
                    nbDownloading++;
                }
                else if (info.nbTry > 0)
                {
                    nbNotCached++;
                }
            }
        }

        // count downloading item. start a new loading if needed.
        if (nbDownloading < MAX_THREAD && nbNotCached > 0)
        {
            foreach (var item in m_cachedDownloadItemInfos)
            {
                DownloadItemInfo info = item.Value;
                // this op has been finished
                if (info.cached)
                    continue;

                // this is loading
                if (info.downloading)
                    continue;

                if (info.nbTry <= 0)
                    continue;

                info.downloading = true;    // start loading

                Debug.LogFormat("DownloadFile {0}", info.url);

                nbNotCached--;
                nbDownloading++;

                StartCoroutine(IDownloadFile(info.url));
                if (nbDownloading >= MAX_THREAD || nbNotCached == 0)
                    break;
            }
        }
    }
}
