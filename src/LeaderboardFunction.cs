/*
 * Wraps the game server's leaderboard and profile endpoints as static calls that build a WWWForm,
 * post it through GameServerAPI and handle the JSON answer in a callback. Per-user calls start
 * from CreateFormCurrentUser and do nothing until FBProfileData has an ID. Leaderboard reads need
 * no user; they stop game time until their answer arrives, then fill LeaderboardData and run an
 * optional callback. Profile answers are written back into FBProfileData, and GetUserInfo,
 * UpdateUserInfo and GetListOwnedMusic form a loop with its LoadData and LoadOwnedSong.
 */
using Facebook.Unity;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json.Linq;
using System;
public class LeaderboardFunction
{
    /// <summary>
    /// Field names used in posted forms; the other literals (numRow, friendList[], scoreList[],
    /// musicList[]) are written inline below.
    /// </summary>
    public const string SONG_ID_TAG = "songID";
    public const string USER_ID_TAG = "userID";
    public const string USER_SCORE_TAG = "userScore";
    public const string ROW_COUNT_TAG = "rowCount";
    public const string NAME_TAG = "name";
    public const string LEVEL_TAG = "level";
    public const string REMOVE_ADS_TAG = "remove_ads";
    public const string PREMIUM_TAG = "is_premium";
    public const string START_NUM_TAG = "startNum";
    public const string ALLOW_LOWER_TAG = "allowLower";
    public const string DIAMOND_TAG = "diamond";


    /// <summary>
    /// Returns null when no ID is loaded, and every per-user caller treats that as a reason to skip
    /// its request; otherwise the form already carries userID.
    /// </summary>
    static WWWForm CreateFormCurrentUser()
    {
        if (FBProfileData.Instance.IsLoaded == false)
        {
            return null;
        }

        var form = new WWWForm();
        form.AddField(USER_ID_TAG, FBProfileData.Instance.ID);
        return form;
    }


    /// <summary>
    /// allowLower is sent as 1 or 0. On success a total_score in the answer replaces the profile's;
    /// -1, the fallback when it is absent, leaves the stored total untouched.
    /// </summary>
    public static void UpdateUserScore(string songID, int userScore, bool allowLower = false)
    {
        var form = CreateFormCurrentUser();

        if (form == null)
        {
            return;
        }

        form.AddField(SONG_ID_TAG, songID);
        form.AddField(USER_SCORE_TAG, userScore);
        form.AddField(ALLOW_LOWER_TAG, allowLower ? 1 : 0);

        var url = string.Format("{0}/updateUserScore", GameDefines.API_SERVER);
        GameServerAPI.Instance.PostAPI(url, form, (string err, string result) =>
        {
            if (string.IsNullOrEmpty(err))
            {
                // JObject.Parse throws on a body that is not a JSON object, so nothing after it in
                // this callback runs then.
                var obj = JObject.Parse(result);

                if (obj != null)
                {
                    var success = JsonHelper.GetBool(obj, "success", false);
                    if (success)
                    {
                        var total_score = JsonHelper.GetInt(obj, "total_score", -1);
                        if (total_score != -1)
                        {
                            FBProfileData.Instance.TotalScore = total_score;
                        }
                    }
                }
            }
        });
    }


    /// <summary>
    /// The score found under data is only written to the log; nothing is stored and the caller
    /// receives no result.
    /// </summary>
    public static void GetUserSongScore(string songID)
    {
        var form = CreateFormCurrentUser();

        if (form == null)
        {
            return;
        }

        form.AddField(SONG_ID_TAG, songID);

        var url = string.Format("{0}/getUserScore", GameDefines.API_SERVER);
        GameServerAPI.Instance.PostAPI(url, form, (string err, string result) =>
        {
            if (string.IsNullOrEmpty(err))
            {
                var obj = JObject.Parse(result);

                if (obj != null)
                {
                    var success = JsonHelper.GetBool(obj, "success", false);
                    if (success)
                    {
                        var score = JsonHelper.GetInt(obj, "data", 0);

                        Debug.Log(score);
                    }
                }
            }
        });
    }

    /// <summary>
    /// A timeScale of 0 stops scaled game time while the request is out, and the callback sets it
    /// back to 1 whatever the outcome. startNum is posted and also handed to LoadData_Song_Global
    /// with the answer. pCallback runs only after an error-free, parsed answer, so on failure the
    /// caller hears nothing.
    /// </summary>
    public static void GetGlobalLeaderboard_Song(string songID, int startNum, Action pCallback = null)
    {
        Time.timeScale = 0f;

        var form = new WWWForm();
        form.AddField(SONG_ID_TAG, songID);
        form.AddField(START_NUM_TAG, startNum);

        var url = string.Format("{0}/getGlobalLeaderboard_Song", GameDefines.API_SERVER);
        GameServerAPI.Instance.PostAPI(url, form, (string err, string result) =>
        {
            // Time runs again first, so an answer that fails to parse can't leave it stopped.
            Time.timeScale = 1f;
            if (string.IsNullOrEmpty(err))
            {
                var obj = JObject.Parse(result);
                if (obj != null)
                {
                    LeaderboardData.Instance.LoadData_Song_Global(obj, startNum);

                    if (pCallback != null) {
                        pCallback();
                    }

                }
            }
        });
    }

    /// <summary>
    /// Posts an empty form to the same route as GetGlobalLeaderboard_General, so no row count is
    /// sent, and loads the answer the same way.
    /// </summary>
    public static void GetGlobalLeaderboard_General_old(Action pCallback = null)
    {
        Time.timeScale = 0f;




        var url = string.Format("{0}/getGlobalLeaderboard_Gerenal", GameDefines.API_SERVER);
        GameServerAPI.Instance.PostAPI(url, new WWWForm(), (string err, string result) =>
        {
            // Time runs again first, so an answer that fails to parse can't leave it stopped.
            Time.timeScale = 1;
            if (string.IsNullOrEmpty(err))
            {
                var obj = JObject.Parse(result);
                if (obj != null)
                {
                    LeaderboardData.Instance.LoadData_General_Global(obj);


                    if (pCallback != null) {
                        pCallback();
                    }

                }
            }
        });
    }

    /// <summary>
    /// Posts numRow to its own route but loads the answer through LoadData_General_Global, just as
    /// the general leaderboard does.
    /// </summary>
    public static void testFunction_Jalnolio(int numRow, Action pCallback = null)
    {
        Time.timeScale = 0f;

        var form = new WWWForm();
        form.AddField("numRow", numRow);

        var url = string.Format("{0}/testFunction_Jalnolio", GameDefines.API_SERVER);
        GameServerAPI.Instance.PostAPI(url, form, (string err, string result) =>
        {
            // Time runs again first, so an answer that fails to parse can't leave it stopped.
            Time.timeScale = 1f;
            if (string.IsNullOrEmpty(err))
            {
                var obj = JObject.Parse(result);
                if (obj != null)
                {
                    LeaderboardData.Instance.LoadData_General_Global(obj);


                    if (pCallback != null)
                    {
                        pCallback();
                    }

                }
            }
        });
    }

    /// <summary>
    /// numRow is posted as the number of rows wanted; the parsed answer goes to
    /// LoadData_General_Global before pCallback runs.
    /// </summary>
    public static void GetGlobalLeaderboard_General(int numRow, Action pCallback = null)
    {
        Time.timeScale = 0f;

        var form = new WWWForm();
        form.AddField("numRow", numRow);

        var url = string.Format("{0}/getGlobalLeaderboard_Gerenal", GameDefines.API_SERVER);
        GameServerAPI.Instance.PostAPI(url, form, (string err, string result) =>
        {
            // Time runs again first, so an answer that fails to parse can't leave it stopped.
            Time.timeScale = 1f;
            if (string.IsNullOrEmpty(err))
            {
                var obj = JObject.Parse(result);
                if (obj != null)
                {
                    LeaderboardData.Instance.LoadData_General_Global(obj);


                    if (pCallback != null) {
                        pCallback();
                    }

                }
            }
        });
    }


    #region UserInfor

    /// <summary>
    /// Starts profile sync: the whole answer goes to FBProfileData.LoadData, which may in turn call
    /// UpdateUserInfo, UpdateListScore and GetListOwnedMusic.
    /// </summary>
    public static void GetUserInfo()
    {
        var form = CreateFormCurrentUser();

        if (form == null)
        {
            return;
        }

        var url = string.Format("{0}/getUserInfo", GameDefines.API_SERVER);
        GameServerAPI.Instance.PostAPI(url, form, (string err, string result) =>
        {
            if (string.IsNullOrEmpty(err))
            {
                var obj = JObject.Parse(result);

                if (obj != null)
                {
                    FBProfileData.Instance.LoadData(obj);
                }
            }
        });
    }


    /// <summary>
    /// Posts the caller's form unchanged, so the caller must already have added userID; LoadData
    /// and the wrappers below both do. The answer's data object is copied into FBProfileData only
    /// when success is true.
    /// </summary>
    public static void UpdateUserInfo(WWWForm pForm)
    {
        var url = string.Format("{0}/updateUserInfo", GameDefines.API_SERVER);
        GameServerAPI.Instance.PostAPI(url, pForm, (string err, string result) =>
        {
            if (string.IsNullOrEmpty(err))
            {
                var obj = JObject.Parse(result);

                if (obj != null)
                {
                    var success = JsonHelper.GetBool(obj, "success", false);
                    if (success)
                    {
                        var data = obj["data"] as JObject;
                        // -1 marks a missing level or diamond and leaves the stored value alone;
                        // the two flags are copied only when true, so this callback never clears
                        // RemoveAds or IsPremium.
                        var level = JsonHelper.GetInt(data, LEVEL_TAG, -1);
                        if (level != -1)
                        {
                            FBProfileData.Instance.Level = level;
                        }

                        var removeAds = JsonHelper.GetBool(data, REMOVE_ADS_TAG, false);
                        if (removeAds)
                        {
                            FBProfileData.Instance.RemoveAds = removeAds;
                        }

                        var isPremium = JsonHelper.GetBool(data, PREMIUM_TAG, false);
                        if (isPremium)
                        {
                            FBProfileData.Instance.IsPremium = isPremium;
                        }

                        var diamond = JsonHelper.GetInt(data, DIAMOND_TAG, -1);
                        if (diamond != -1)
                        {
                            FBProfileData.Instance.Diamond = diamond;
                        }
                    }
                }
            }
        });
    }

    /// <summary>
    /// This and the wrappers below each send one field through UpdateUserInfo and skip the request
    /// when no user is loaded; RemoveAds and GetPremium always send 1, so they can only switch
    /// their flag on.
    /// </summary>
    public static void UpdateName(string NewName)
    {
        var form = CreateFormCurrentUser();

        if (form == null)
        {
            return;
        }

        form.AddField(NAME_TAG, NewName);

        UpdateUserInfo(form);
    }

    public static void UpdateLevel(int NewLevel)
    {
        var form = CreateFormCurrentUser();

        if (form == null)
        {
            return;
        }

        form.AddField(LEVEL_TAG, NewLevel);

        UpdateUserInfo(form);
    }

    public static void RemoveAds()
    {
        var form = CreateFormCurrentUser();

        if (form == null)
        {
            return;
        }

        form.AddField(REMOVE_ADS_TAG, 1);

        UpdateUserInfo(form);
    }

    public static void UpdateDiamond(int pNewDiamond)
    {
        var form = CreateFormCurrentUser();

        if (form == null)
        {
            return;
        }

        form.AddField(DIAMOND_TAG, pNewDiamond);

        UpdateUserInfo(form);
    }

    public static void GetPremium()
    {
        var form = CreateFormCurrentUser();

        if (form == null)
        {
            return;
        }

        form.AddField(PREMIUM_TAG, 1);

        UpdateUserInfo(form);
    }
    #endregion

    /// <summary>
    /// An empty friend list returns before time is stopped, so no request goes out and time keeps
    /// running. Each friend ID becomes one repeated friendList[] field.
    /// </summary>
    public static void GetFBLeaderboard_General(List<string> friendList, Action pCallback = null)
    {
        if (friendList.Count == 0)
        {
            return;
        }

        Time.timeScale = 0f;

        var form = new WWWForm();
        foreach (var s in friendList)
        {
            form.AddField("friendList[]", s);
        }

        var url = string.Format("{0}/getFBLeaderboard_General", GameDefines.API_SERVER);
        GameServerAPI.Instance.PostAPI(url, form, (string err, string result) =>
        {
            // Time runs again first, so an answer that fails to parse can't leave it stopped.
            Time.timeScale = 1f;
            if (string.IsNullOrEmpty(err))
            {
                var obj = JObject.Parse(result);
                if (obj != null)
                {
                    LeaderboardData.Instance.LoadData_General_FB(obj);


                    if (pCallback != null) {
                        pCallback();
                    }

                }
            }
        });
    }


    /// <summary>
    /// Same friend-list handling as GetFBLeaderboard_General; startNum is not posted, only passed
    /// to LoadData_Song_FB along with the answer.
    /// </summary>
    public static void GetFBLeaderboard_Song(string songID, int startNum, List<string> friendList, Action pCallback = null)
    {
        if (friendList.Count == 0)
        {
            return;
        }

        Time.timeScale = 0f;

        var form = new WWWForm();
        form.AddField(SONG_ID_TAG, songID);
        foreach (var s in friendList)
        {
            form.AddField("friendList[]", s);
        }


        var url = string.Format("{0}/getFBLeaderboard_Song", GameDefines.API_SERVER);
        GameServerAPI.Instance.PostAPI(url, form, (string err, string result) =>
        {
            // Time runs again first, so an answer that fails to parse can't leave it stopped.
            Time.timeScale = 1;
            if (string.IsNullOrEmpty(err))
            {
                var obj = JObject.Parse(result);
                if (obj != null)
                {
                    LeaderboardData.Instance.LoadData_Song_FB(obj, startNum);

                    if (pCallback != null) {
                        pCallback();
                    }

                }
            }
        });
    }


    /// <summary>
    /// Skips both an unloaded user and an empty dictionary. Each entry becomes one scoreList[]
    /// field of the form key:value, so "song1" with 900 is sent as song1:900. Unlike
    /// UpdateUserScore, no success flag is checked before a returned total_score is stored, and -1
    /// again means absent.
    /// </summary>
    public static void UpdateListScore(Dictionary<string, int> listScore)
    {
        var form = CreateFormCurrentUser();

        if (form == null || listScore.Count == 0)
        {
            return;
        }

        foreach (var pair in listScore)
        {
            var data = pair.Key + ':' + pair.Value;
            form.AddField("scoreList[]", data);
        }

        var url = string.Format("{0}/updateListScore", GameDefines.API_SERVER);
        GameServerAPI.Instance.PostAPI(url, form, (string err, string result) =>
        {
            if (string.IsNullOrEmpty(err))
            {
                var obj = JObject.Parse(result);

                if (obj != null)
                {
                    var total_score = JsonHelper.GetInt(obj, "total_score", -1);
                    if (total_score != -1)
                    {
                        FBProfileData.Instance.TotalScore = total_score;
                    }
                }
            }
        });
    }


    /// <summary>
    /// Each name becomes one repeated musicList[] field; the answer's data object is merged by key
    /// into FBProfileData's owned list.
    /// </summary>
    public static void UpdateListOwnedMusic(List<string> musicList)
    {
        var form = CreateFormCurrentUser();

        if (form == null)
        {
            return;
        }

        foreach (var name in musicList) {
            form.AddField("musicList[]", name);
        }

        var url = string.Format("{0}/updateListOwnedMusic", GameDefines.API_SERVER);
        GameServerAPI.Instance.PostAPI(url, form, (string err, string result) =>
        {
            if (string.IsNullOrEmpty(err))
            {
                var obj = JObject.Parse(result);

                if (obj != null)
                {
                    var data = obj["data"] as JObject;
                    FBProfileData.Instance.AddOwnedMusic(data);
                }
            }
        });
    }

    /// <summary>
    /// The answer's data object goes to LoadOwnedSong, which may call UpdateListOwnedMusic in turn.
    /// </summary>
    public static void GetListOwnedMusic() {
        var form = CreateFormCurrentUser();

        if (form == null)
        {
            return;
        }

        var url = string.Format("{0}/getListOwnedMusic", GameDefines.API_SERVER);
        GameServerAPI.Instance.PostAPI(url, form, (string err, string result) =>
        {
            if (string.IsNullOrEmpty(err))
            {
                var obj = JObject.Parse(result);

                if (obj != null)
                {
                    var data = obj["data"] as JObject;
                    FBProfileData.Instance.LoadOwnedSong(data);
                }
            }
        });
    }
}
