/*
 * Lazily creates a single profile that reads its two ids from PlayerPrefs when first used. The
 * local id is a 32-digit GUID made and saved on the first run, then reused on every later launch.
 * The online id stays empty until SigninAnonymous succeeds. That method posts the local id to the
 * server and, on a success reply, keeps the returned onlineId in memory and in PlayerPrefs, where
 * callers such as the battle score update read it through dataInfo.
 */
using System;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// The player's identity on the game server: a local id made once on this device, and the online
/// id the server gives for it.
/// </summary>
public class OnlinePlayerProfile
{
    static OnlinePlayerProfile s_instance;
    public static OnlinePlayerProfile Instance
    {
        get
        {
            if (s_instance == null)
            {
                s_instance = new OnlinePlayerProfile();
            }
            return s_instance;
        }
    }

    const string LOCAL_ID = "LocalId";
    const string ONLINE_ID = "OnlineId";

    public class DataInfo
    {
        public string m_localId;
        public string m_onlineId;
    }
    /// <summary>
    /// Made once with the profile and never replaced, so the reference dataInfo returns stays
    /// current.
    /// </summary>
    DataInfo m_dataInfo = new DataInfo();

    public DataInfo dataInfo
    {
        get { return m_dataInfo; }
    }

    /// <summary>
    /// Private, so the only profile is the one Instance creates, and its PlayerPrefs reads happen
    /// on the first use of Instance.
    /// </summary>
    OnlinePlayerProfile()
    {
        m_dataInfo.m_localId = PlayerPrefs.GetString(LOCAL_ID, string.Empty);
        // An empty stored value counts as missing, so a new id is made and saved.
        if (string.IsNullOrEmpty(m_dataInfo.m_localId))
        {
            m_dataInfo.m_localId = Guid.NewGuid().ToString("N");
            PlayerPrefs.SetString(LOCAL_ID, m_dataInfo.m_localId);
        }
        m_dataInfo.m_onlineId = PlayerPrefs.GetString(ONLINE_ID, string.Empty);
    }

    public void SigninAnonymous()
    {
        WWWForm form = new WWWForm();
        form.AddField("localId", m_dataInfo.m_localId);
        string url = string.Format("{0}/signinAnonymous", GameDefines.API_SERVER);
        GameServerAPI.Instance.PostAPI(url, form, (string err, string result) =>
        {
            // On an error, or a reply without success true, the online id held and saved before is
            // kept.
            if (!string.IsNullOrEmpty(err))
            {
                Debug.LogWarning("Signin failed: " + err);
                return;
            }
            JObject jObject = JObject.Parse(result);
            if (JsonHelper.GetBool(jObject, "success", false))
            {
                m_dataInfo.m_onlineId = JsonHelper.GetString(jObject["data"], "onlineId", string.Empty);
                PlayerPrefs.SetString(ONLINE_ID, m_dataInfo.m_onlineId);
                Debug.Log("Online id " + m_dataInfo.m_onlineId);
            }
        });
    }
}
