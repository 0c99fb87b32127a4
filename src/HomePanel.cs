/*
 * Builds the home screen. On start it fills the current daily-quest entry and sorts the music
 * catalogue from GameConfigManager. It then spawns one pooled entry per song and picks a
 * quick-start song. Next it wires the Facebook login callbacks and shows the logged-in state if
 * the player is already signed in. Button handlers open cached daily quest and leaderboard panels,
 * offer a rewarded ad, or pass the quick-start song to MainmenuView. While enabled, LoadMusicList
 * is registered as the profile's premium callback, and OnDisable removes it.
 */
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class HomePanel : MonoBehaviour
{
    /// <summary>
    /// Created on the first OnOpenDailyQuest and reused after that.
    /// </summary>
    DailyQuest                      m_cachedDailyQuest;
    /// <summary>
    /// Looked up on the first OnOpenLeaderboard_Clicked and reused after that.
    /// </summary>
    FBLeaderboard                   m_cachedFBLeaderboard;
    [SerializeField]
    DailyQuestEntry         m_doingDailyQuest;

    [SerializeField]
    private GameObjectPool m_musicEntryPools;
    [SerializeField]
    private Transform m_musicEntryHolder;

    [SerializeField]
    private GameObject m_facebookObject;
    [SerializeField]
    private GameObject m_facebookLoggedIn;

    [SerializeField]
    private TextMeshProUGUI m_quickStartMusicNameText;
    /// <summary>
    /// Start sets m_jSortedMusics before LoadMusicList reads it; LoadMusicList chooses
    /// m_jQuickMusic, which OnQuickStart then hands on.
    /// </summary>
    JArray m_jSortedMusics;
    JObject m_jQuickMusic;
    
    // Use this for initialization
    void Start() {

        DailyQuestConfig dailyQuestConfig = LocalPlayerProfile.Instance.GetDoingDailyQuestConfig();
        if (dailyQuestConfig != null)
        {
            m_doingDailyQuest.SetDoingInfo(dailyQuestConfig);
        }

        JArray jMusics = GameConfigManager.Instance.jMusics;
        m_jSortedMusics = Utils.SortJMusics(jMusics);
        LoadMusicList();

        // Facebook
        FBHelper.LoginSuccessCallback = FBLoginSuccessCallback;
        FBHelper.LoadProfileSuccessCallback = drawFBLoggedUI;
        // The callbacks are set before this check, so a login or profile load that finishes later
        // still updates this panel. If the profile is already loaded it is drawn at once;
        // otherwise player info and friends are requested, and drawing is left to the
        // profile-loaded callback set above.
        if (FBHelper.IsLogin)
        {
            FBLoginSuccessCallback();

            if (FBProfileData.Instance.IsLoaded)
            {
                drawFBLoggedUI();
            }
            else
            {
                FBHelper.getPlayerInfo();
                FBHelper.getFriendList();
            }
        }

    }

    private void LoadMusicList()
    {
        // This also runs again from the premium callback, so the pool is cleared before entries
        // are spawned anew.
        m_musicEntryPools.ClearAll();
        
        // index always equals i here, so each entry gets its position in sorted order.
        int index = 0;
        int nFirstFreshMusicIndex = -1;
        int nFirstReplayMusicIndex = -1;
        for (int i = 0; i < m_jSortedMusics.Count; i++)
        {
            JObject jMusicConfig = m_jSortedMusics[i] as JObject;
            MusicInfoEntry musicInfoEntry = m_musicEntryPools.New<MusicInfoEntry>(m_musicEntryHolder);
            musicInfoEntry.SetInfo(index, jMusicConfig);
            index++;

            if (nFirstFreshMusicIndex == -1 && musicInfoEntry.IsFresh())
            {
                nFirstFreshMusicIndex = i;
            }

            if (nFirstReplayMusicIndex == -1 && musicInfoEntry.IsReplay())
            {
                nFirstReplayMusicIndex = i;
            }

        }
        // The quick-start choice is the first fresh song in sorted order, else the first replay
        // song, else the first song. For example, with entries [replay, fresh, fresh] it picks
        // index 1, because any fresh song beats an earlier replay.
        if (nFirstFreshMusicIndex != -1)
        {
            m_jQuickMusic = m_jSortedMusics[nFirstFreshMusicIndex] as JObject;
        }
        else if (nFirstReplayMusicIndex != -1)
        {
            m_jQuickMusic = m_jSortedMusics[nFirstReplayMusicIndex] as JObject;
        }
        else
        {
            m_jQuickMusic = m_jSortedMusics[0] as JObject;
        }
        // A song without a Name shows an empty label.
        m_quickStartMusicNameText.text = JsonHelper.GetString(m_jQuickMusic, "Name", string.Empty);
    }
    
    public void OnQuickStart()
    {
        // The chosen song goes to the first MainmenuView found; if none exists, the click does
        // nothing.
        var mainmenuView = FindObjectOfType<MainmenuView>();
        if (mainmenuView != null)
        {
            mainmenuView.OnSelectedMusic(m_jQuickMusic);
        }
    }
    
    public void OnPlayVideoAds()
    {
        AdsPopupShop adsPopup = UIHelper.Instance.New<AdsPopupShop>(transform);
        if (adsPopup != null)
        {
            // The confirm action sets reward type TYPE_1 before asking CoreManager for the
            // rewarded ad; cancel passes no action.
            adsPopup.ShowOkCancelPopup("GET FREE DIAMONDS", "Do you want to watch an Ads video to get 20 diamonds?",
                         () => {
                             CoreManager.Instance.setRewardType(AdsManager.AdsRewardType.TYPE_1);
                             CoreManager.Instance.showRewardedAds();
                         }, null);
        }
    }

    public void OnOpenDailyQuest()
    {
        if (m_cachedDailyQuest == null)
        {
            // Parented at the grandparent, so the panel lives beside this home panel rather than
            // inside it.
            m_cachedDailyQuest = UIHelper.Instance.New<DailyQuest>(transform.parent.parent);
        }

        m_cachedDailyQuest.Show();
    }

    public void OnLoginFacebook_Clicked()
    {
        FBHelper.Login();
    }
    /// <summary>
    /// Only swaps the login button for the logged-in view; the name and picture are filled by
    /// drawFBLoggedUI.
    /// </summary>
    void FBLoginSuccessCallback()
    {
        m_facebookObject.SetActive(false);
        m_facebookLoggedIn.SetActive(true);
    }

    public void drawFBLoggedUI()
    {
        m_facebookObject.SetActive(false);
        m_facebookLoggedIn.SetActive(true);
        // Uses the first Text and the first RawImage found under the logged-in object for the name
        // and picture.
        Text socialNameLabel = m_facebookLoggedIn.GetComponentInChildren<Text>();
        RawImage profileTex = m_facebookLoggedIn.GetComponentInChildren<RawImage>();
        socialNameLabel.text = FBProfileData.Instance.Name;
        profileTex.enabled = true;
        profileTex.texture = FBProfileData.Instance.ProfileTexture;
    }

    public void OnOpenLeaderboard_Clicked()
    {
        if (m_cachedFBLeaderboard == null)
        {
            // Unlike the daily quest, this panel is not created: it is found by the child name
            // FBLeaderboard under the grandparent, then cached.
            m_cachedFBLeaderboard = transform.parent.parent.Find("FBLeaderboard").GetComponent<FBLeaderboard>();
        }
        
        m_cachedFBLeaderboard.Show();
    }

    public void OnTestLeaderboardFuncion_Click()
    {
    }

    // Update is called once per frame
    void Update() {

    }

    void OnEnable()
    {
        // While the panel is enabled, a premium grant rebuilds the song entries; OnDisable clears
        // the hook so a hidden panel is not called.
        LocalPlayerProfile.Instance.GetPremium_Callback = LoadMusicList;
    }

    void OnDisable()
    {
        LocalPlayerProfile.Instance.GetPremium_Callback = null;
    }
}
