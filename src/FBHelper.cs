/*
 * Drives the Facebook SDK from static code: initialization, login, Graph requests for the player's
 * profile, friends and scores, and picture downloads. Results are written into shared stores
 * (FBProfileData, FBFriendList, FBLeaderboardData) rather than returned. Control runs through SDK
 * callbacks. A successful init that finds a live session, or a successful login, fires the login
 * delegate and then requests the profile and the friend list. Three static delegates, set through
 * write-only properties, report login, profile picture and leaderboard completion.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Facebook.Unity;

public class FBHelper
{
	public delegate void FBSuccessDelegate();
    /// <summary>
    /// Each stays null until a caller assigns it, and every call site checks for null first.
    /// Assigning through the property replaces the previous value.
    /// </summary>
    private static FBHelper.FBSuccessDelegate s_loginSuccessCallback;
    private static FBHelper.FBSuccessDelegate s_loadProfileSuccessCallback;
    private static FBHelper.FBSuccessDelegate s_getLeaderboardCallback;

    public static FBSuccessDelegate LoginSuccessCallback
    {
        set
        {
            s_loginSuccessCallback = value;
        }
    }
    public static FBSuccessDelegate LoadProfileSuccessCallback
    {
        set
        {
            s_loadProfileSuccessCallback = value;
        }
    }
    public static FBSuccessDelegate GetLeaderboardCallback
    {
        set
        {
            s_getLeaderboardCallback = value;
        }
    }

    #region Connect
    public static bool IsLogin
    {
        get
        {
            return FB.IsLoggedIn;
        }
    }
    public static void Init()
    {
        // When Init is called again after the SDK is up, it only logs an app activation. The login
        // and profile chain in InitCallback runs only after the first initialization.
        if (!FB.IsInitialized)
        {
            // Initialize the Facebook SDK
            FB.Init(InitCallback, OnHideUnity);
        }
        else
        {
            // Already initialized, signal an app activation App Event
            FB.ActivateApp();
        }
    }

    private static void InitCallback()
    {
        // A session restored from an earlier run counts as logged in here. The login delegate then
        // fires without Login being called. Profile and friends are fetched only if the profile is
        // not loaded yet.
        if (FB.IsInitialized)
        {
            // Signal an app activation App Event
            FB.ActivateApp();
            // Continue with Facebook SDK
            if (FB.IsLoggedIn)
            {
                Debug.Log("FB Logged in when init");
                if (s_loginSuccessCallback != null) s_loginSuccessCallback();
                if (!FBProfileData.Instance.IsLoaded)
                {
                    getPlayerInfo();
                    getFriendList();
                }
            }
        }
        else
        {
            Debug.Log("Failed to Initialize the Facebook SDK");
        }
    }

    private static void OnHideUnity(bool isGameShown)
    {
        // The SDK calls this when it shows or hides its own UI. A timeScale of 0 stops time-scaled
        // game updates until the game is shown again.
        if (!isGameShown)
        {
            // Pause the game - we will need to hide
            Time.timeScale = 0;
        }
        else
        {
            // Resume the game - we're getting focus again
            Time.timeScale = 1;
        }
    }

    public static void Login()
    {
        // It is generally good behavior to split asking for read and publish
        // permissions rather than ask for them all at once.
        var perms = new List<string>() { "public_profile", "email", "user_friends"};
        // Only read permissions are asked for here. PostScore asks for publish_actions on its own
        // when it is missing.
        FB.LogInWithReadPermissions(perms, AuthCallback);
    }
    /// <summary>
    /// Callback for login
    /// </summary>
    /// <param name="result"></param>
    private static void AuthCallback(ILoginResult result)
    {
        // The check uses FB.IsLoggedIn rather than the result. So any outcome that leaves no
        // session, including an error, is logged as a cancel.
        if (FB.IsLoggedIn)
        {
            // AccessToken class will have session details
            var aToken = AccessToken.CurrentAccessToken;
            // Print current access token's User ID
            Debug.Log(aToken.UserId);
            // Print current access token's granted permissions
            foreach (string perm in aToken.Permissions)
            {
                Debug.Log(perm);
            }

            // The delegate fires before the profile and friends requests are even sent, so
            // subscribers cannot rely on profile data yet.
            if (s_loginSuccessCallback != null) s_loginSuccessCallback();
            getPlayerInfo();
            getFriendList();
        }
        else
        {
            Debug.Log("User cancelled login");
        }
    }
    #endregion


    #region GetInfo
    public static void getPlayerInfo()
    {
        // Asks for id, name and a 120x120 picture. The picture arrives nested as picture, data,
        // url, which DeserializePictureURL unpacks.
        string GetPlayerInfoQuery = "/me?fields=id,name,picture.width(120).height(120)";
        FB.API(GetPlayerInfoQuery, HttpMethod.GET, GetPlayerInfoCallback);
    }
    /// <summary>
    /// Get my information of my account
    /// </summary>
    /// <param name="result"></param>
    private static void GetPlayerInfoCallback(IGraphResult result)
    {
        Debug.Log("GetPlayerInfoCallback");
        if (result.Error != null)
        {
            Debug.LogError(result.Error);
            return;
        }

        Debug.Log(result.RawResult);

        object idValue;
        if (result.ResultDictionary.TryGetValue("id", out idValue))
        {
            // The ID is set before the picture download starts, because its callback uses it as
            // the key in the leaderboard picture cache.
            FBProfileData.Instance.ID = idValue.ToString();
        }
        object nameValue;
        if (result.ResultDictionary.TryGetValue("name", out nameValue))
        {
            FBProfileData.Instance.Name = nameValue.ToString();
        }

        // Retrieve the Profile Image
        string pictureUrl = DeserializePictureURL(result.ResultDictionary);
        FBProfileData.Instance.ImgUrl = pictureUrl;
        // The profile delegate fires after the download even if no texture came back. It does not
        // fire when the download errors, since LoadImgEnumerator then never calls back.
        LoadImgFromURL(pictureUrl, (Texture pictureTexture) =>
        {
            if (pictureTexture != null)
            {
                FBProfileData.Instance.ProfileTexture = pictureTexture;
                FBLeaderboardData.addPicture(FBProfileData.Instance.ID, pictureTexture);
            }
            if (s_loadProfileSuccessCallback != null) s_loadProfileSuccessCallback();
        });

        // This runs at once, without waiting for the picture download above.
        LeaderboardFunction.GetUserInfo();
    }
    /// <summary>
    /// Takes the whole result dictionary and walks picture, then data, then url. It returns null
    /// when there is no picture key.
    /// </summary>
    private static string DeserializePictureURL(System.Object userObject)
    {
        var user = userObject as Dictionary<string, object>;
        object urlH;
        if (user.TryGetValue("picture", out urlH))
        {
            var imageUrlData = (Dictionary<string, object>)((Dictionary<string, object>)urlH)["data"];
            return (string)(imageUrlData)["url"];
        }

        return null;
    }
    #endregion

    #region LoadFromURL
    public static void LoadImgFromURL(string imgURL, System.Action<Texture> callback)
    {
        // FBHelper is not a MonoBehaviour, so the coroutine is started through Coroutiner. The
        // callback runs later, when the download ends.
        Coroutiner.StartCoroutine(LoadImgEnumerator(imgURL, callback));
    }
    /// <summary>
    /// Image newwork from the web
    /// </summary>
    /// <param name="imgURL"></param>
    private static IEnumerator LoadImgEnumerator(string imgURL, System.Action<Texture> callback)
    {
        // Create a download object, disposed when this ends
        using WWW www = new WWW(imgURL);
        // Wait until the download is done
        yield return www;
        // On an error the callback is never invoked, so a caller waiting on it gets no signal.
        if (www.error != null)
        {
            Debug.LogError(www.error);
            yield break;
        }

        callback(www.texture);
    }
    #endregion

    #region Score
    public static bool HavePublishActions
    {
        get
        {
            return FB.IsLoggedIn 
                && (AccessToken.CurrentAccessToken.Permissions as List<string>).Contains("publish_actions");
        }
    }
    /// <summary>
    /// Without publish permission it asks for it, and retries once if the user grants it. The retry
    /// passes no callback. The optional callback runs at the end either way, before any request
    /// finishes. On a post, the score is stored in FBProfileData when the response arrives,
    /// whatever it contains.
    /// </summary>
    public static void PostScore(int score, System.Action callback = null)
    {
        if (HavePublishActions)
        {
            var scoreData = new Dictionary<string, string>() { { "score", score.ToString() } };
            FB.API("/me/scores", HttpMethod.POST, (result) => {
                Debug.Log("PostScore Result: " + result.RawResult);
                FBProfileData.Instance.Score = score;
            }, scoreData);
        }
        else
        {
            var perms = new List<string>() {"publish_actions"};
            FB.LogInWithPublishPermissions(perms, result => {
                if(HavePublishActions)
                    PostScore(score);
            });
        }

        if (callback != null) callback();
    }

    public static void GetMyScore()
    {
        FB.API("me/scores", HttpMethod.GET, GetMyScoresCallback);
    }
    private static void GetMyScoresCallback(IGraphResult result)
    {
        Debug.Log("GetScoresCallback");
        if (result.Error != null)
        {
            Debug.LogError(result.Error);
            return;
        }

        Debug.Log(result.RawResult);
        var scoresResponse = new List<System.Object>();
        object scoresH;
        if (result.ResultDictionary.TryGetValue("data", out scoresH))
            scoresResponse = (List<System.Object>)scoresH;

        // An empty data array counts as a stored score of 0.
        if (scoresResponse.Count == 0)
        {
            FBProfileData.Instance.Score = 0;
        }
        else
        {
            var scoreItem = scoresResponse[0] as Dictionary<string, System.Object>;
            FBProfileData.Instance.Score = Convert.ToInt32(scoreItem["score"]);
        }

        // This keeps the posted score up to level + 1. For example, level 4 with stored score 3
        // posts 5, while a stored 5 or more posts nothing.
        if (LocalPlayerProfile.Instance.level + 1 > FBProfileData.Instance.Score)
        {
            PostScore(LocalPlayerProfile.Instance.level + 1);
        }
    }

    public static void GetFriendScores()
    {
        FB.API("app/scores?fields=score,user.limit(10)", HttpMethod.GET, GetFriendScoresCallback);
    }
    private static void GetFriendScoresCallback(IGraphResult result)
    {
        Debug.Log("GetScoresCallback");
        if (result.Error != null)
        {
            Debug.LogError(result.Error);
            return;
        }

        Debug.Log(result.RawResult);
        var scoresResponse = new List<System.Object>();
        object scoresH;
        if (result.ResultDictionary.TryGetValue("data", out scoresH))
            scoresResponse = (List<System.Object>)scoresH;

        // The results replace FBLeaderboardData.UserList in HandleScoresData.
        HandleScoresData(scoresResponse);
    }

    private static void HandleScoresData(List<System.Object> scoresResponse)
    {
        // Rebuilds UserList in response order and fetches pictures that are not cached yet.
        // Completion is tied to the last item. If its picture is cached the delegate fires at
        // once, otherwise it fires from that picture's download. So it may fire before other
        // pictures arrive. It never fires when the response is empty or that last download fails.
        FBLeaderboardData.UserList.Clear();
        foreach (var scoreItem in scoresResponse)
        {
            var dictItem = scoreItem as Dictionary<string, System.Object>;
            var userDict = dictItem ["user"] as Dictionary<string, System.Object>;
            FBLeaderboardUser tempUser = new FBLeaderboardUser();
            tempUser.Id = userDict["id"].ToString();
            tempUser.Name = userDict["name"].ToString();
            tempUser.Score = dictItem ["score"].ToString();

            FBLeaderboardData.UserList.Add(tempUser);
            if (FBLeaderboardData.getPicture(tempUser.Id) == null)
            {
                LoadFriendImgFromID(tempUser.Id, (Texture pictureTexture) =>
                    {
                        if (pictureTexture != null)
                        {
                            FBLeaderboardData.addPicture(tempUser.Id, pictureTexture);
                        }

                        if (scoreItem == scoresResponse.Last() && s_getLeaderboardCallback != null)
                        {
                            s_getLeaderboardCallback();
                        }
                    });
            }
            else if (scoreItem == scoresResponse.Last() && s_getLeaderboardCallback != null)
            {
                s_getLeaderboardCallback();
            }
        }
    }

    public static void LoadFriendImgFromID(string userID, System.Action<Texture> callback)
    {
        // The callback is only ever called with a non-null texture. Errors and missing textures
        // are logged and dropped.
        FB.API(getPictureQuery(userID), HttpMethod.GET, result =>
            {
                if (result.Error != null)
                {
                    Debug.LogError(result.Error + ": for friend " + userID);
                    return;
                }

                if (result.Texture == null)
                {
                    Debug.Log("LoadFriendImg: No Texture returned");
                    return;
                }
                callback(result.Texture);
            });
    }
    private static string getPictureQuery(string pID)
    {
        // For ID 123 this builds "123/picture?g&width=120&height=120".
        return pID + "/picture?g&width="+120+"&height="+120;
    }
    #endregion

    #region Friend

    public static void getFriendList()
    {
        string query = "me/friends";

        FB.API(query, HttpMethod.GET, GetFriendsCallback);
    }
    private static void GetFriendsCallback(IGraphResult result)
    {
        Debug.Log("GetFriendsCallback");
        if (result.Error != null)
        {
            Debug.LogError(result.Error);
            return;
        }

        Debug.Log(result.RawResult);

        object friendsListH;
        if (result.ResultDictionary.TryGetValue("data", out friendsListH))
        {
            var friendsList = friendsListH as List<System.Object>;
            // The list is cleared only once data is present, so an error or a reply without data
            // keeps the previous friends.
            FBFriendList.Instance.Clear();
            foreach (object pair in friendsList)
            {
                var entry = pair as Dictionary<string , System.Object>;
                FBFriendList.Instance.Add(entry["id"].ToString(), entry["name"].ToString());
            }
        }
    }
    #endregion
}
