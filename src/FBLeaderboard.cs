/*
 * Shows a leaderboard panel with a friends tab (index 0) and a global tab (index 1). Show resets
 * the loaded flags and opens the friends tab. Selecting a tab shows its scroll view and, if that
 * tab has not been drawn since Show, asks LeaderboardFunction for data and draws the entries when
 * the callback runs. The static IsSong, SongID and StartNumber, set before Show, choose between a
 * song board and the general one. Entries are kept by user id so profile pictures arriving later
 * through LeaderboardData land on the right row.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FBLeaderboard : MonoBehaviour
{
    [SerializeField]
    private GameObjectPool m_userEntryPools;
    [SerializeField]
    private UnityEngine.UI.Button[] m_buttonList;
    [SerializeField]
    private Transform[] m_entryHolder;

    /// <summary>
    /// Set only when a tab's draw callback has run, and cleared on each Show so that reopening
    /// loads fresh data.
    /// </summary>
    private bool isLoadFB = false;
    private bool isLoadGlobal = false;
    /// <summary>
    /// Shared by both tabs, so a user on both lists maps to the row drawn last.
    /// </summary>
    private Dictionary<string,FBLeaderboardEntry> m_entry_list = new Dictionary<string, FBLeaderboardEntry>();

    /// <summary>
    /// A separate pool for global rows, so clearing one tab does not remove the other tab's
    /// entries.
    /// </summary>
    private GameObjectPool m_userEntryPools_Global;

    public static bool IsSong = false;
    public static string SongID = string.Empty;
    public static int StartNumber = 0;

    // Start is called before the first frame update
    void Start()
    {
        //init button
        for (int i = 0; i < m_buttonList.Length; i++)
        {
            // Copied so each listener keeps its own index; capturing the loop variable would give
            // every button its final value.
            int index = i;
            m_buttonList[i].onClick.RemoveAllListeners();
            m_buttonList[i].onClick.AddListener(() =>
            {
                OnSelectedScrollView(index);
            });
        }
        if(m_userEntryPools_Global == null)
        {
            // Made once, by cloning the friend pool.
            m_userEntryPools_Global = Instantiate(m_userEntryPools);
        }
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    private void OnSelectedScrollView(int num)
    {
        // Loops over the holders but also indexes m_buttonList, so each holder needs a matching
        // button.
        for(int i = 0; i < m_entryHolder.Length; i++)
        {
            //button effect
            Image buttonImage = m_buttonList[i].transform.Find("Image").GetComponent<Image>();
            buttonImage.enabled = (i == num);

            //entry window
            Transform scrollview = m_entryHolder[i].parent.parent;
            // The scroll view is taken as the holder's grandparent.
            scrollview.gameObject.SetActive(i == num);
        }

        if (num == 0)//Friend
        {
            if (isLoadFB == false)
            {
                if (IsSong)
                {
                    // Friend boards pass the friend id list, and song boards also pass
                    // StartNumber.
                    LeaderboardFunction.GetFBLeaderboard_Song(SongID, StartNumber, FBFriendList.Instance.GetIDList(), () => { DrawUIFB(); });
                }
                else
                {
                    LeaderboardFunction.GetFBLeaderboard_General(FBFriendList.Instance.GetIDList(), () => { DrawUIFB(); });
                }
            }
        }
        else if (num == 1)//Global
        {
            if (isLoadGlobal == false)
            {
                if (IsSong)
                {
                    LeaderboardFunction.GetGlobalLeaderboard_Song(SongID, StartNumber, () => { DrawUIGlobal(); });
                }
                else
                {
                    // The general global board asks for 20 entries.
                    LeaderboardFunction.GetGlobalLeaderboard_General(20, () => { DrawUIGlobal(); });
                }
            }
        }
    }

    public void Hide()
    {
        // Unregisters the back key handler and both callbacks before deactivating.
        GameConfigManager.Instance.RemoveBackkeyEvent(Hide);
        FBHelper.GetLeaderboardCallback = null;
        LeaderboardData.Instance.GetProfilePictureCallback = null;
        gameObject.SetActive(false);
    }

    public void Show()
    {

        GameConfigManager.Instance.AddBackkeyEvent(Hide);
        isLoadFB = false;
        isLoadGlobal = false;
        gameObject.SetActive(true);
        m_entry_list.Clear();
        // Registered before the first request so that pictures can be matched to rows by user id.
        LeaderboardData.Instance.GetProfilePictureCallback = UpdateProfilePicture;
        OnSelectedScrollView(0);      

    }

    /// <summary>
    /// Draws FBLeaderboardData.UserList into the friends holder with ranks starting at 1, then
    /// clears FBHelper's leaderboard callback.
    /// </summary>
    private void drawUI()
    {
        m_userEntryPools.ClearAll();
        for(int i = 0; i < FBLeaderboardData.UserList.Count; ++i)
        {
            FBLeaderboardEntry userEntry = m_userEntryPools.New<FBLeaderboardEntry>(m_entryHolder[0]);
            userEntry.setInfo(i+1, FBLeaderboardData.UserList[i]);
        }
        FBHelper.GetLeaderboardCallback = null;
    }

    private void DrawUIGlobal()
    {
        m_userEntryPools_Global.ClearAll();  
        for (int i = 0; i < LeaderboardData.Instance.UserList.Count; ++i)
        {
            FBLeaderboardEntry userEntry = m_userEntryPools_Global.New<FBLeaderboardEntry>(m_entryHolder[1]);
            // Ranks continue from LeaderboardData.StartRank, so a StartRank of 21 numbers the rows
            // 21, 22 and so on.
            userEntry.setInfo(LeaderboardData.Instance.StartRank + i, LeaderboardData.Instance.UserList[i]);
            m_entry_list[LeaderboardData.Instance.UserList[i].ID] = userEntry;
        }
        isLoadGlobal = true;
    }

    private void DrawUIFB()
    {        
        // Both tabs draw from LeaderboardData.UserList, so it holds whichever board was requested
        // last.
        m_userEntryPools.ClearAll();

        for (int i = 0; i < LeaderboardData.Instance.UserList.Count; ++i)
        {
            FBLeaderboardEntry userEntry = m_userEntryPools.New<FBLeaderboardEntry>(m_entryHolder[0]);
            userEntry.setInfo(LeaderboardData.Instance.StartRank + i, LeaderboardData.Instance.UserList[i]);
            m_entry_list[LeaderboardData.Instance.UserList[i].ID] = userEntry;
        }
        isLoadFB = true;
    }
    /// <summary>
    /// Ids that are not on a drawn row are ignored.
    /// </summary>
    public void UpdateProfilePicture(string pUserID,Texture pTexture)
    {
        FBLeaderboardEntry t_entry;
        if (m_entry_list.TryGetValue(pUserID,out t_entry))
        {
            t_entry.UpdateProfilePicture(pTexture);
        }
    }
}
