/*
 * Holds the Facebook leaderboard rows and a shared cache of profile pictures keyed by user ID,
 * both static. FBHelper and LeaderboardData fill them.
 */
using System.Collections.Generic;
using UnityEngine;

public class FBLeaderboardUser
{
    string m_id = string.Empty;
    public string Id
    {
        get;set;
    }
    string m_name = string.Empty;
    public string Name
    {
        get;set;
    }
    string m_score = string.Empty;
    public string Score
    {
        get;set;
    }

}

public class FBLeaderboardData
{
    private static List<FBLeaderboardUser> userList = new List<FBLeaderboardUser>();
    public static List<FBLeaderboardUser> UserList
    {
        get
        {
            return userList;
        }
    }
    
    private static Dictionary<string, Texture> dic_picture = new Dictionary<string, Texture>();
    /// <summary>
    /// Returns null on a miss, which callers take as the cue to download the picture.
    /// </summary>
    public static Texture getPicture(string pUserID)
    {
        Texture result;
        if(dic_picture.TryGetValue(pUserID, out result))
        {
            return result;
        }
        else
        {
            return null;
        }
    }
    public static void addPicture(string pUserID, Texture pTexture)
    {
        // Overwrites any texture already stored for that ID.
        dic_picture[pUserID] = pTexture;
    }
}
