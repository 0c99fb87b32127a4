/*
 * Builds the rows shown on leaderboards from server JSON. There are global and Facebook boards,
 * each either general (ranked by level, then score) or per song (ranked by score). Each load
 * clears the one shared list and inserts entries in sorted order through the AddEntryToList
 * helpers. Most loads then cut a window of about twenty rows and set StartRank, the rank of the
 * first row shown. Profile pictures are requested for uncached rows, and GetProfilePictureCallback
 * is told as each one arrives.
 */
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json.Linq;

public class LeaderboardEntry
{
    string m_id = string.Empty;
    string m_name = string.Empty;
    int m_level = 1;
    int m_score;

    public LeaderboardEntry(){}
    /// <summary>
    /// The JSON key is the user ID, and the value holds name, level and score. Missing fields
    /// become empty or 0 here, while the parameterless constructor leaves level at 1.
    /// </summary>
    public LeaderboardEntry(KeyValuePair<string, JToken> data)
    {
        m_id = data.Key;
        m_name = JsonHelper.GetString(data.Value, "name", string.Empty);
        m_level = JsonHelper.GetInt(data.Value, "level", 0);
        m_score = JsonHelper.GetInt(data.Value, "score", 0);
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
    public int Level
    {
        get { return m_level; }
        set { m_level = value; }
    }

    public int Score
    {
        get { return m_score; }
        set { m_score = value; }
    }

    /// <summary>
    /// Returns the player's own row, with level stored as level + 1. With no profile it returns
    /// null, unless CreateFromLocal is set; then it returns a row named "You" with an empty ID. A
    /// negative pSongScore means there is no song score: the local row gets 0 and the profile row
    /// gets TotalScore.
    /// </summary>
    public static LeaderboardEntry CreateFromCurrentUser(int pSongScore = -1, bool CreateFromLocal = false)
    {
        LeaderboardEntry result = null;

        if(FBProfileData.Instance.IsLoaded == false)
        {
            if (CreateFromLocal == true)
            {
                result = new LeaderboardEntry();
                result.m_id = string.Empty;
                result.m_name = "You";
                result.m_level = LocalPlayerProfile.Instance.level + 1;
                result.m_score = pSongScore < 0 ? 0 : pSongScore;
            }
        }
        else
        {
            result = new LeaderboardEntry();
            result.m_id = FBProfileData.Instance.ID;
            result.m_name = FBProfileData.Instance.Name;
            result.m_level = LocalPlayerProfile.Instance.level + 1;
            result.m_score = pSongScore < 0 ? FBProfileData.Instance.TotalScore : pSongScore;
        }

        return result;
    }
}

public class LeaderboardData 
{
    private static LeaderboardData _instance;
    private List<LeaderboardEntry> m_userList = new List<LeaderboardEntry>();
    private int m_start_rank = 1;
    /// <summary>
    /// half_entry is how many rows are kept on each side of the player. full_entry caps the other
    /// rows, with the player's own row allowed on top.
    /// </summary>
    private const int half_entry = 10;
    private const int full_entry = half_entry * 2;

    /// <summary>
    /// Called with the user ID and texture when a download completes; it may stay null.
    /// </summary>
    public System.Action<string, Texture> GetProfilePictureCallback;

    private LeaderboardData() { }

    public static LeaderboardData Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new LeaderboardData();
            }

            return _instance;
        }
    }

    public List<LeaderboardEntry> UserList        {
         get{
            return m_userList;
        }
    }
    
    public int StartRank {
        get{
            return m_start_rank;
        }
    }

    /// <summary>
    /// The list is kept in descending score order. The return value is the index where the entry
    /// went. A tie goes before existing equal scores, except at the tail where it is appended. A
    /// null entry (the player with no profile loaded) is left out and gives -1.
    /// </summary>
    private int AddEntryToList(List<LeaderboardEntry> pList, LeaderboardEntry pEntry)
    {
        if (pEntry == null)
            return -1;
        if (pList.Count == 0 || pEntry.Score <= pList[pList.Count - 1].Score)
        {
            pList.Add(pEntry);
            return pList.Count - 1;
        }
        else
        {
            // For example, scores [90,70,50] plus a new 70: it is above the tail, so the loop
            // stops at index 1 (70 >= 70) and inserts before the old 70.
            for (int i = 0; i < pList.Count; i++)
            {
                if (pEntry.Score >= pList[i].Score)
                {
                    pList.Insert(i, pEntry);
                    return i;
                }
            }
        }
        return -1;
    }

    /// <summary>
    /// Sorts by level descending, then by score descending within a level. A null entry is left
    /// out.
    /// </summary>
    private int AddEntryToList_Level(List<LeaderboardEntry> pList, LeaderboardEntry pEntry)
    {
        if (pEntry == null)
            return -1;
        if (pList.Count == 0 ||
            pEntry.Level < pList[pList.Count-1].Level ||
            (pEntry.Level == pList[pList.Count - 1].Level && pEntry.Score <= pList[pList.Count - 1].Score))
        {
            pList.Add(pEntry);
            return pList.Count - 1;
        }
        else
        {
            for (int i = 0; i < pList.Count; i++)
            {
                // For example, [(L5,100),(L3,80)] plus (L3,90): it is not appended, since 90 > 80.
                // Index 0 fails (3 < 5), and index 1 matches (90 >= 80), so it is inserted at 1.
                if (pEntry.Level > pList[i].Level ||
                    (pEntry.Level == pList[i].Level && pEntry.Score >= pList[i].Score))
                {
                    pList.Insert(i, pEntry);
                    return i;
                }
            }
        }
        return -1;
    }

    #region Load
    public void LoadData_Song_Global(JObject pData, int pMyScore)
    {
        // pData holds rank (the player's global rank), data_higher (players above) and data_lower
        // (players below). Each half is sorted by score on its own.
        int myRank = JsonHelper.GetInt(pData, "rank", 0);
        JObject dataHigherRaw = pData["data_higher"] as JObject;
        List<LeaderboardEntry> tempHigherList = new List<LeaderboardEntry>();
        foreach (KeyValuePair<string, JToken> item in dataHigherRaw)
        {
            LeaderboardEntry tempEntry = new LeaderboardEntry(item);
            AddEntryToList(tempHigherList, tempEntry);
        }
        JObject dataLowerRaw = pData["data_lower"] as JObject;
        List<LeaderboardEntry> tempLowerList = new List<LeaderboardEntry>();
        foreach (KeyValuePair<string, JToken> item in dataLowerRaw)
        {
            // The player's ID is skipped because a row for the player is inserted separately
            // below.
            if (FBProfileData.Instance.ID == item.Key)
                continue;
            LeaderboardEntry tempEntry = new LeaderboardEntry(item);
            AddEntryToList(tempLowerList, tempEntry);
        }

        m_userList.Clear();
        int higherStart, lowerCount;
        // The window gives each side up to half_entry rows, and a short side hands its spare room
        // to the other. For example, 15 higher and 8 lower (23 > 20) reach the third branch.
        // higherStart = 15 - (20 - 8) = 3, keeping 12 higher rows and all 8 lower.
        if (tempHigherList.Count + tempLowerList.Count <= full_entry)
        {
            higherStart = 0;
            lowerCount = tempLowerList.Count;
        }
        else if (tempHigherList.Count <= half_entry)
        {
            higherStart = 0;
            // For example, 6 higher and 30 lower keep all 6 higher and the first 14 lower.
            lowerCount = full_entry - tempHigherList.Count;
        }
        else if (tempLowerList.Count <= half_entry)
        {
            higherStart = tempHigherList.Count - (full_entry - tempLowerList.Count);
            lowerCount = tempLowerList.Count;
        }
        else
        {
            higherStart = tempHigherList.Count - half_entry;
            lowerCount = half_entry;
        }

        // Higher rows are taken from the end of the list, that is, those nearest the player.
        for (int i = higherStart; i < tempHigherList.Count; ++i )
        {
            GetProfilePicture(tempHigherList[i].ID);
            m_userList.Add(tempHigherList[i]);
        }
        // The player's row always sits between the two halves. CreateFromLocal keeps it non-null
        // even with no profile.
        m_userList.Add(LeaderboardEntry.CreateFromCurrentUser(pMyScore, true));

        for ( int i =0; i < lowerCount; ++i )
        {
            GetProfilePicture(tempLowerList[i].ID);
            m_userList.Add(tempLowerList[i]);
        }

        // For example, rank 50 with 12 higher rows kept gives a StartRank of 38.
        m_start_rank = myRank - (tempHigherList.Count - higherStart);
    }

    public void LoadData_General_Global_old(JObject pData)
    {
        // Sorted by score over all entries, with no trimming.
        m_start_rank = 1;

        m_userList.Clear();
        foreach (KeyValuePair<string, JToken> item in pData)
        {
            LeaderboardEntry tempEntry = new LeaderboardEntry(item);
            GetProfilePicture(tempEntry.ID);
            AddEntryToList(m_userList, tempEntry);
        }
    }

    public void LoadData_General_Global(JObject pData)
    {
        m_start_rank = 1;
        m_userList.Clear();

        // data_main is the top list. data_sub is a group at a single level, read from its first
        // entry.
        JObject dataMainRaw = pData["data_main"] as JObject;
        JObject dataSubRaw = pData["data_sub"] as JObject;

        int sub_level = 0;
        foreach (KeyValuePair<string, JToken> item in dataSubRaw)
        {
            sub_level = JsonHelper.GetInt(item.Value, "level", 0);
            break;
        }

        foreach (KeyValuePair<string, JToken> item in dataMainRaw)
        {
            LeaderboardEntry tempEntry = new LeaderboardEntry(item);
            // Main entries at the sub group's level are skipped, so that level's rows come only
            // from data_sub. If data_sub is empty, sub_level stays 0 and main entries at level 0
            // are skipped.
            if(tempEntry.Level != sub_level)
                AddEntryToList_Level(m_userList, tempEntry);
        }

        foreach (KeyValuePair<string, JToken> item in dataSubRaw)
        {
            LeaderboardEntry tempEntry = new LeaderboardEntry(item);
            AddEntryToList_Level(m_userList, tempEntry);
        }
        // This keeps the top full_entry rows after the merged sort. Pictures are then requested
        // only for those rows.
        if (m_userList.Count > full_entry)
        {
            m_userList.RemoveRange(full_entry, m_userList.Count - full_entry);
        }

        foreach (LeaderboardEntry entry in m_userList)
        {
            GetProfilePicture(entry.ID);
        }
    }

    public void LoadData_General_FB_old(JObject pData)
    {
        m_start_rank = 1;
        m_userList.Clear();
        foreach (KeyValuePair<string, JToken> item in pData)
        {
            LeaderboardEntry tempEntry = new LeaderboardEntry(item);
            GetProfilePicture(tempEntry.ID);
            AddEntryToList(m_userList, tempEntry);
        }

        // The player's row is merged in by score and can fall to the trim below. Pictures here
        // were requested before trimming.
        AddEntryToList(m_userList, LeaderboardEntry.CreateFromCurrentUser());
        if (m_userList.Count > full_entry)
        {
            m_userList.RemoveRange(full_entry, m_userList.Count - full_entry);
        }
    }
    
    public void LoadData_General_FB(JObject pData)
    {
        m_start_rank = 1;
        m_userList.Clear();
        // Ranks entries by level, then score, caps the list at full_entry rows and requests
        // pictures only for the rows kept.
        foreach (KeyValuePair<string, JToken> item in pData)
        {
            LeaderboardEntry tempEntry = new LeaderboardEntry(item);
            AddEntryToList_Level(m_userList, tempEntry);            
        }
        // Null when the profile is not loaded; the player's row is then left out.
        AddEntryToList_Level(m_userList, LeaderboardEntry.CreateFromCurrentUser());
        if (m_userList.Count > full_entry)
        {
            m_userList.RemoveRange(full_entry, m_userList.Count - full_entry);
        }

        foreach ( LeaderboardEntry entry  in m_userList)
        {
            GetProfilePicture(entry.ID);
        }
    }

    public void LoadData_Song_FB(JObject pData, int pMyScore)
    {
        // Keeps up to full_entry + 1 rows around the player's place in the score-sorted list.
        m_userList.Clear();
        foreach (KeyValuePair<string, JToken> item in pData)
        {
            LeaderboardEntry tempEntry = new LeaderboardEntry(item);
            AddEntryToList(m_userList, tempEntry);
        }

        // The returned index is the player's zero-based position in the full sorted list, or -1
        // when the profile is not loaded.
        int rank = AddEntryToList(m_userList, LeaderboardEntry.CreateFromCurrentUser(pMyScore));
        // With 21 rows or fewer, every row is shown from rank 1.
        if (m_userList.Count <= full_entry + 1)
        {
            m_start_rank = 1;
        }
        else if (rank <= half_entry)
        {
            // The player is in the top eleven (index 0 to 10), or absent with -1; the first 21
            // rows are shown.
            if (m_userList.Count > full_entry + 1)
            {
                m_userList.RemoveRange(full_entry + 1, m_userList.Count - (full_entry + 1));
            }
            m_start_rank = 1;
        }
        else
        {
            // For example, index 25 of 40 drops the first 15 rows, so the player lands at index 10
            // with 10 rows above. At most 21 rows remain, and StartRank = 25 - 9 = 16.
            m_userList.RemoveRange(0, rank - half_entry);
            if (m_userList.Count > full_entry + 1)
            {
                m_userList.RemoveRange(full_entry + 1, m_userList.Count - (full_entry + 1));
            }
            m_start_rank = rank - (half_entry - 1);
        }
        foreach (LeaderboardEntry entry in m_userList)
        {
            GetProfilePicture(entry.ID);
        }
    }

    #endregion

    private void GetProfilePicture(string pUserID)
    {
        // Cached IDs are skipped. Otherwise the picture is fetched through FBHelper, cached, and
        // reported through GetProfilePictureCallback.
        if (FBLeaderboardData.getPicture(pUserID) == null)
        {
            FBHelper.LoadFriendImgFromID(pUserID, (Texture pictureTexture) =>
            {
                if (pictureTexture != null)
                {
                    FBLeaderboardData.addPicture(pUserID, pictureTexture);
                    if (GetProfilePictureCallback != null)
                    {
                        GetProfilePictureCallback(pUserID, pictureTexture);
                    }
                }
            });
        }
    }
}
