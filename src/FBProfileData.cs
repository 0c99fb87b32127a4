/*
 * Holds the signed-in player's server profile as a singleton created on first access and
 * reconciles it with the local profile. LoadData handles the server's user-info answer. For a new
 * account it uploads local values; otherwise it compares each field and sends it to whichever side
 * lacks it. It then asks for the owned-music list, whose answer reaches LoadOwnedSong. IsLoaded
 * needs ID set first, since LeaderboardFunction sends no per-user request before then.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Facebook.Unity;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Runtime.CompilerServices;
using System.Linq;
using Newtonsoft.Json.Linq;
using Firebase;

public class FBProfileData
{
    private static FBProfileData _instance;

    private string m_id = string.Empty;
    private string m_name = string.Empty;
    private string m_imgUrl = string.Empty;
    private Texture m_profile_texture = null;
    private int m_score = -1;
    private int m_level = 1;

    private int m_total_score = 0;
    private bool m_removeAds = false;
    private bool m_isPremium = false;
    private int m_diamond = 0;

    private List<string> m_ownedMusic = new List<string>();


    public FBProfileData() { }

    public static FBProfileData Instance
    {
        get { if (_instance == null) { _instance = new FBProfileData(); } return _instance; }
    }

    /// <summary>
    /// True only once ID holds a non-empty value; every per-user call in LeaderboardFunction
    /// returns early until then.
    /// </summary>
    public bool IsLoaded
    {
        get { return m_id != null && m_id != string.Empty; }
    }

    public string ID
    {
        get { return m_id; }
        set { m_id = value; }
    }

    public string Name
    {
        get { return m_name; }
        set { m_name = value; }
    }

    public string ImgUrl
    {
        get { return m_imgUrl; }
        set { m_imgUrl = value; }
    }

    public Texture ProfileTexture
    {
        get { return m_profile_texture; }
        set { m_profile_texture = value; }
    }

    public int Score
    {
        get { return m_score; }
        set { m_score = value; }
    }

    public int Level
    {
        get { return m_level; }
        set { m_level = value; }
    }

    public int TotalScore
    {
        get { return m_total_score; }
        set { m_total_score = value; }
    }

    public bool RemoveAds
    {
        get { return m_removeAds; }
        set { m_removeAds = value; }
    }

    public bool IsPremium
    {
        get { return m_isPremium; }
        set { m_isPremium = value; }
    }

    public int Diamond
    {
        get { return m_diamond; }
        set { m_diamond = value; }
    }

    /// <summary>
    /// Expects the getUserInfo answer: a true "new" flag means the server has no record, otherwise
    /// the record sits under "data". Local values are read once here and compared against the
    /// server's below.
    /// </summary>
    public void LoadData(JObject pRet)
    {
        bool isNew = JsonHelper.GetBool(pRet, "new", false);
        // The local level runs one lower than the server's, so it is shifted up here and back down
        // when applied: local 4 is compared as 5, and a server level of 7 calls UpToLevel(6).
        int level = LocalPlayerProfile.Instance.level + 1;
        bool removeAds = LocalPlayerProfile.Instance.IsRemoveAds;
        bool isPremium = LocalPlayerProfile.Instance.IsPremium;
        int diamond = LocalPlayerProfile.Instance.ruby;

        // A new account is seeded from local values in one request, then every local history score
        // is uploaded; level, diamond and flags here stay at their defaults until UpdateUserInfo's
        // answer sets them.
        if (isNew)
        {
            var form = new WWWForm();
            form.AddField("userID", m_id);
            form.AddField("name", m_name);
            form.AddField("level", level);
            form.AddField("diamond", diamond);
            if (removeAds) {
                form.AddField("remove_ads", 1);
            }

            if (isPremium) {
                form.AddField("is_premium", 1);
            }

            LeaderboardFunction.UpdateUserInfo(form);
            LeaderboardFunction.UpdateListScore(LocalPlayerProfile.Instance.GetAllHistoryScore());
        }
        else
        {
            var ret = pRet["data"] as JObject;
            m_level = JsonHelper.GetInt(ret, "level", 1);
            m_total_score = JsonHelper.GetInt(ret, "total_score", 0);
            m_removeAds = JsonHelper.GetBool(ret, "remove_ads", false);
            m_isPremium = JsonHelper.GetBool(ret, "is_premium", false);
            m_diamond = JsonHelper.GetInt(ret, "diamond", 0);
            var fbname = JsonHelper.GetString(ret, "name", string.Empty);

            // The form is created only when some field differs, so a profile already in sync sends
            // no update.
            WWWForm form = null;
            if (!string.Equals(m_name, fbname))
            {
                if (form == null)
                {
                    form = new WWWForm();
                }
                form.AddField("name", m_name);
            }

            // The larger diamond count wins: local 50 against server 30 uploads 50, while local 30
            // against server 50 adds 20 locally.
            if (diamond > m_diamond)
            {
                if (form == null)
                {
                    form = new WWWForm();
                }
                form.AddField("diamond", diamond);
            }
            else if (diamond < m_diamond) {
                LocalPlayerProfile.Instance.AddDiamond(m_diamond - diamond);
            }

            if (level > m_level)
            {
                if (form == null)
                {
                    form = new WWWForm();
                }
                form.AddField("level", level);
            }
            else if (level < m_level) {
                LocalPlayerProfile.Instance.UpToLevel(m_level - 1);
            }

            // The two flags only ever switch on: a local true missing on the server is uploaded, a
            // server true missing locally is applied through LocalPlayerProfile, and neither side
            // is cleared.
            if (removeAds != m_removeAds) {
                if (removeAds) {
                    if (form == null)
                    {
                        form = new WWWForm();
                    }
                    form.AddField("remove_ads", 1);
                } else {
                    LocalPlayerProfile.Instance.RemoveAds();
                }
            }

            if (isPremium != m_isPremium) {
                if (isPremium) {
                    if (form == null)
                    {
                        form = new WWWForm();
                    }
                    form.AddField("is_premium", 1);
                } else {
                    LocalPlayerProfile.Instance.GetPremium();
                }
            }

            // userID is added last, once at least one changed field is known to be in the form.
            if (form != null)
            {
                form.AddField("userID", m_id);
                LeaderboardFunction.UpdateUserInfo(form);
            }
        }

        LeaderboardFunction.GetListOwnedMusic();
    }

    /// <summary>
    /// Server keys are merged first, so the checks below see the full set. Local lowercase names
    /// missing there go up in one request; server names missing locally are mapped through
    /// GameConfigManager and passed to PayRubyToOwnMusic with 0, skipping any that map to an empty
    /// name.
    /// </summary>
    public void LoadOwnedSong(JObject pData) {
        AddOwnedMusic(pData);

        List<string> localOwnedMusic = LocalPlayerProfile.Instance.getAllOwnedMusic_Lowercase();
        List<string> needUpdateList = new List<string>();
        foreach (string musicName in localOwnedMusic)
        {
            if (!m_ownedMusic.Contains(musicName))
            {
                needUpdateList.Add(musicName);
            }
        }

        if (needUpdateList.Count > 0)
        {
            LeaderboardFunction.UpdateListOwnedMusic(needUpdateList);
        }


        foreach (string musicName in m_ownedMusic) {
            if (! localOwnedMusic.Contains(musicName)) {
                string localName = GameConfigManager.Instance.GetMusicName(musicName);
                if (localName != string.Empty)
                {
                    LocalPlayerProfile.Instance.PayRubyToOwnMusic(localName, 0);
                }
            }
        }
    }

    /// <summary>
    /// Only the keys are used; values are ignored and a key already held is not added again, so the
    /// list never holds duplicates.
    /// </summary>
    public void AddOwnedMusic(JObject pData) {
        foreach (var pair in pData)
        {
            if (!m_ownedMusic.Contains(pair.Key))
            {
                m_ownedMusic.Add(pair.Key);
            }
        }
    }
}
