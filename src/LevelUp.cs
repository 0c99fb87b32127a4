/*
 * Level-up popup. Show takes the player's new level as a zero-based value and displays it plus
 * one. It also finds the first configured song that unlocks at that level and the ruby reward from
 * the user-level configs. The matched song is kept in m_jNewMusic for OnPlayNewSong, which reloads
 * the main menu and hands the song to the profile for autoplay. Hide only deactivates the object,
 * so the same instance is reused.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Newtonsoft.Json.Linq;
using UnityEngine.Networking;

public class LevelUp : MonoBehaviour
{
    //===============================================================================
    [SerializeField]    private GameObject m_gemGO;
    [SerializeField]    private GameObject m_unlockedGO;
    [SerializeField]    private TextMeshProUGUI m_unlockedSongText;
    [SerializeField]    private TextMeshProUGUI m_levelText;
    [SerializeField]    private TextMeshProUGUI m_rewardRubyText;
    JObject m_jNewMusic;


    //===============================================================================
    void Start ()
    {
    }

    //===============================================================================
    public void Hide()
    {
        this.gameObject.SetActive(false);
    }
    
    //===============================================================================
    public void Show(int level)
    {
        this.gameObject.SetActive(true);
        m_unlockedGO.SetActive(false);
        JArray jMusics = GameConfigManager.Instance.jMusics;
        // Reset so that a song matched by an earlier Show is not carried over.
        m_jNewMusic = null;
        for (int i = 0; i < jMusics.Count; i++)
        {
            var jMusic = jMusics[i] as JObject;
            int levelUnlock = JsonHelper.GetInt(jMusic, "LevelUnlock", -1);
            // Matches songs whose LevelUnlock equals the displayed level: for level 4 the text
            // reads LEVEL 5 and LevelUnlock 5 matches. A missing key gives -1, which never matches
            // a non-negative level.
            if(levelUnlock - 1 == level)
            {
                m_jNewMusic = jMusic;
                m_unlockedGO.SetActive(true);
                m_unlockedSongText.text = JsonHelper.GetString(jMusic, "Name", string.Empty);
                break;
            }
        }
        
        m_gemGO.SetActive(false);
        var userLevelConfigs = GameConfigManager.Instance.userLevelConfigs;
        // The config index is level - 1, so level 4 reads entry 3; level 0 or a level past the end
        // of the list leaves the gem hidden.
        if(level >= 1 && level <= userLevelConfigs.Count)
        {
            var levelConfig = userLevelConfigs[level - 1];
            m_rewardRubyText.text = string.Format("+{0}", levelConfig.RewardRuby);
            m_gemGO.SetActive(levelConfig.RewardRuby > 0);
        }

        m_levelText.text = string.Format("YOU HAVE BEEN UP TO LEVEL {0}", level+1);
    }

    public void OnPlayNewSong()
    {
        Hide();
        // This can be null when no song unlocks at this level. Set once the new menu is loaded, so
        // the menu being left does not take it.
        Main.Instance.LoadScene("MainMenu", () => { LocalPlayerProfile.Instance.autoPlayJMusic = m_jNewMusic; });
    }

    public void OnCollect()
    {
        Hide();
    }
    
    //===============================================================================
    void Update ()
    {
    }
}
