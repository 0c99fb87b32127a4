/*
 * Lists the quests whose Group matches today's UTC weekday in upper case, such as "MONDAY", and
 * grants the reward for the quest in progress. Show rebuilds the entries from the pool on every
 * call. OnClaimQuest calls Show again after advancing and saving the profile's progress, so the
 * list reflects the new state. Pressing A in Update calls the profile's CheatQuestProcess.
 */
using System.Collections.Generic;
using UnityEngine;

public class DailyQuest : MonoBehaviour
{
    [SerializeField]
    private GameObjectPool m_questEntryPools;
    [SerializeField]
    private Transform m_questEntryHolder;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    public void Show()
    {
        gameObject.SetActive(true);
        // Pooled entries are returned first so repeated calls do not add duplicates.
        m_questEntryPools.ClearAll();

        List<DailyQuestConfig> questConfigList = GameConfigManager.Instance.dailyQuestConfigs;
        DailyQuestConfig doingQuest = LocalPlayerProfile.Instance.GetDoingDailyQuestConfig();
        string currentWeekday = System.DateTime.UtcNow.DayOfWeek.ToString().ToUpperInvariant();
        // Counts only today's quests, so it is the position that DailyQuestEntry compares with the
        // profile's doing index.
        int index = 0;
        bool bLock = false;
        bool bAllOpen = true;
        foreach (DailyQuestConfig questConfig in questConfigList)
        {
            if (questConfig.Group != currentWeekday)
                continue;
            if(bAllOpen)
            {
                bAllOpen = (questConfig != doingQuest);
            }
            DailyQuestEntry quest = m_questEntryPools.New<DailyQuestEntry>(m_questEntryHolder);
            quest.SetInfo(questConfig, index, bLock);
            ++index;
            // The lock is set after the in-progress quest's entry is made, so that quest stays
            // open and every later one is locked. For example, with today's Q1, Q2 and Q3 and Q2
            // in progress, Q1 and Q2 are open and Q3 is locked.
            if (questConfig == doingQuest)
                bLock = true;
        }
    }

    public void OnClaimQuest()
    {
        List<DailyQuestConfig> questConfigList = GameConfigManager.Instance.dailyQuestConfigs;
        DailyQuestConfig doingQuest = LocalPlayerProfile.Instance.GetDoingDailyQuestConfig();
        string currentWeekday = System.DateTime.UtcNow.DayOfWeek.ToString().ToUpperInvariant();
        foreach (DailyQuestConfig questConfig in questConfigList)
        {
            if (questConfig.Group != currentWeekday)
                continue;
            // Only the quest in progress is rewarded; if it is not among today's quests, nothing
            // is granted.
            if (questConfig == doingQuest)
            {
                LocalPlayerProfile.Instance.GainExp(questConfig.EXPReward);
                LocalPlayerProfile.Instance.ruby += questConfig.RubyReward;
                LocalPlayerProfile.Instance.dailyQuestProcess.Next();

                // Saved before Show so the rebuilt list reads the advanced progress.
                LocalPlayerProfile.Instance.SaveProfile(false);
                Show();
                break;
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.A))
        {
            LocalPlayerProfile.Instance.CheatQuestProcess();
        }
    }
}
