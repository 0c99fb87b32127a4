/*
 * Fills one daily quest row from its config and the profile's quest progress. SetInfo serves the
 * rows of the daily list and picks the active, locked, done or ready-to-claim look from the row
 * index and the lock flag. SetDoingInfo shows only the quest in progress, with its text, rewards
 * and progress bar.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DailyQuestEntry : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI m_indexText;
    [SerializeField]
    private TextMeshProUGUI m_requireText;
    [SerializeField]
    private TextMeshProUGUI m_processText;
    [SerializeField]
    private Image m_processFillImage;
    [SerializeField]
    private TextMeshProUGUI m_rewardExpText;
    [SerializeField]
    private TextMeshProUGUI m_rewardRubyText;
    [SerializeField]
    private GameObject m_activeGO;
    [SerializeField]
    private GameObject m_lockedGO;
    [SerializeField]
    private GameObject m_readyToClaimGO;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    /// <summary>
    /// Progress depends on the row's position relative to the profile's doing index. That row shows
    /// the stored progress, open rows before it show full, and locked rows show zero. The value is
    /// clamped to the target, so a target of 5 with stored progress 7 shows 5/5.
    /// </summary>
    public void SetInfo(DailyQuestConfig questConfig, int idx, bool bLocked)
    {
        m_activeGO.SetActive(!bLocked);
        m_lockedGO.SetActive(bLocked);
        m_readyToClaimGO.SetActive(false);
        // Shown one-based.
        m_indexText.text = (idx + 1).ToString();
        int iTimes = questConfig.ParamValue;
        // HEADPHONE ignores the count, and a key not listed here leaves the previous text in
        // place.
        if(questConfig.ParamKey == "HIT_PERFECT")
        {
            m_requireText.text = string.Format("Hit {0} perfect tile", iTimes);
        }
        else if(questConfig.ParamKey == "HEADPHONE")
        {
            m_requireText.text = string.Format("Connect to your headphone");
        }
        else if (questConfig.ParamKey == "SCORE")
        {
            m_requireText.text = string.Format("Reach {0} score in a song", iTimes);
        }
        else if (questConfig.ParamKey == "STAR_SONG")
        {
            m_requireText.text = string.Format("Reach {0} stars in a song", iTimes);
        }
        else if (questConfig.ParamKey == "BATTLE_WIN")
        {
            m_requireText.text = string.Format("Win {0} Battle Mode", iTimes);
        }        
        m_rewardExpText.text = string.Format("+{0} Exp", questConfig.EXPReward);
        m_rewardRubyText.text = string.Format("+{0} Ruby", questConfig.RubyReward);

        int progress = 0;
        if (idx == LocalPlayerProfile.Instance.dailyQuestProcess.m_doingQuestIndex)
            progress = LocalPlayerProfile.Instance.dailyQuestProcess.m_doingQuestProcess;
        else if (!bLocked)
            progress = iTimes;
        if (progress > iTimes)
            progress = iTimes;        
        
        // Only the in-progress row that has reached its target is ready to claim. Rows before it
        // hide the active view, and since they are not locked, neither view shows.
        if(idx == LocalPlayerProfile.Instance.dailyQuestProcess.m_doingQuestIndex && progress == iTimes)
        {
            m_readyToClaimGO.SetActive(true);
        }
        else if(idx < LocalPlayerProfile.Instance.dailyQuestProcess.m_doingQuestIndex)
        {
            m_activeGO.SetActive(false);
        }

        m_processText.text = string.Format("{0}/{1}", progress, iTimes);
        // Multiplying by 1.0f forces a float division, so 3 of 10 fills 0.3 rather than 0.
        float rate = progress * 1.0f / iTimes;
        m_processFillImage.fillAmount = rate;
    }

    /// <summary>
    /// Unlike SetInfo, this sets no view flags or index, and progress is always the profile's
    /// stored value.
    /// </summary>
    public void SetDoingInfo(DailyQuestConfig questConfig)
    {
        int iTimes = questConfig.ParamValue;
        if (questConfig.ParamKey == "HIT_PERFECT")
        {
            m_requireText.text = string.Format("Hit {0} perfect tile", iTimes);
        }
        else if (questConfig.ParamKey == "HEADPHONE")
        {
            m_requireText.text = string.Format("Connect to your headphone");
        }
        else if (questConfig.ParamKey == "SCORE")
        {
            m_requireText.text = string.Format("Reach {0} score in a song", iTimes);
        }
        else if (questConfig.ParamKey == "STAR_SONG")
        {
            // For STAR_SONG the target is half the configured value, integer-divided, so a value
            // of 7 shows and clamps against 3 stars.
            iTimes = questConfig.ParamValue/2;
            m_requireText.text = string.Format("Reach {0} stars in a song", iTimes);
        }
        else if (questConfig.ParamKey == "BATTLE_WIN")
        {
            m_requireText.text = string.Format("Win {0} Battle Mode", iTimes);
        }
        m_rewardExpText.text = string.Format("+{0} Exp", questConfig.EXPReward);
        m_rewardRubyText.text = string.Format("+{0} Ruby", questConfig.RubyReward);

        int progress = LocalPlayerProfile.Instance.dailyQuestProcess.m_doingQuestProcess;

        if (progress > iTimes)
            progress = iTimes;

        m_processText.text = string.Format("{0}/{1}", progress, iTimes);
        float rate = progress * 1.0f / iTimes;
        m_processFillImage.fillAmount = rate;        
    }
    
    // Update is called once per frame
    void Update()
    {
        
    }
}
