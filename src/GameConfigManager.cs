/*
 * Lazily loads game configuration from Unity Resources and caches each part on first access: a
 * JSON music list, plus CSV sheets for user levels and daily quests. Access goes through a
 * singleton component that creates itself and survives scene loads. The music getter fills two
 * parallel name lists whose indexes line up, so the lookup methods translate between the two kinds
 * of name by position. Each frame it also checks Escape and runs only the most recently registered
 * back-key action, so callers add and remove handlers in stack order.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using UnityEngine;

public class GameConfigManager : MonoBehaviour
{
    static GameConfigManager s_instance;
    public static GameConfigManager Instance
    {
        get
        {
            // Unity's overloaded equality also reports a destroyed component as null, so a fresh
            // object would be created in that case.
            if (s_instance == null)
            {
                GameObject gObj = new GameObject("GameConfigManage");
                DontDestroyOnLoad(gObj);

                s_instance = gObj.AddComponent<GameConfigManager>();
            }

            return s_instance;
        }
    }
    /// <summary>
    /// The two lists below stay null until jMusics is first read, then get one entry per array
    /// item, so index n in both refers to the same music.
    /// </summary>
    JArray m_jMusics = null;
    List<string> m_listMusicName = null;
    List<string> m_listLowerCaseName = null;
    public JArray jMusics
    {
        get
        {
            if (m_jMusics == null)
            {
                TextAsset ta = Resources.Load<TextAsset>("all_musics");
                m_jMusics = JArray.Parse(ta.text);

                m_listMusicName = new List<string>();
                m_listLowerCaseName = new List<string>();

                foreach(JToken jItem in m_jMusics)
                {
                    m_listMusicName.Add(JsonHelper.GetString(jItem, "Name", string.Empty));
                    // Both lists receive an entry for every item, even when a key is absent and
                    // the default is used, which keeps their indexes aligned.
                    m_listLowerCaseName.Add(JsonHelper.GetString(jItem, "LocaseName", string.Empty));
                }
            }
            return m_jMusics;
        }
    }
    public string GetMusicName(string pLowerCaseName)
    {
        // Reading jMusics forces the lazy load so the name lists exist before IndexOf; the local
        // itself is otherwise unused.
        JArray _jMusics = jMusics;
        // IndexOf returns the first match, so with duplicate lower-case names the earliest entry
        // wins; no match gives -1 and an empty string.
        int nIndex = m_listLowerCaseName.IndexOf(pLowerCaseName);
        if(nIndex >= 0)
        {
            return m_listMusicName[nIndex];
        }
        return string.Empty;
    }
    public string GetLowerCaseName(string pMusicName)
    {
        JArray _jMusics = jMusics;
        // Same lookup in reverse; the first matching display name decides the result.
        int nIndex = m_listMusicName.IndexOf(pMusicName);
        if(nIndex >= 0)
        {
            return m_listLowerCaseName[nIndex];
        }
        return string.Empty;
    }
    List<UserLevelConfig> m_userLevelConfigs = null;

    public List<UserLevelConfig> userLevelConfigs
    {
        get
        {
            if( m_userLevelConfigs == null)
            {
                LoadUserLevels();
            }
            return m_userLevelConfigs;
        }
    }

    void LoadUserLevels()
    {
        m_userLevelConfigs = new List<UserLevelConfig>();

        CSVSheet csv = new CSVSheet();

        csv.LoadResource("user_levels");

        // Row 0 is skipped as the header; data row i must hold level i, so the row at index 3 must
        // contain Level 3.
        for( int i = 1; i < csv.NumberRow; ++i)
        {
            int nLevel = -1;
            int nEXPInTotal = -1;
            int nNextEXP = -1;
            int nRewardCoin = -1;
            int nRewardRuby = -1;
            
            int.TryParse(csv.GetValue(i, "Level"), out nLevel);
            if (!int.TryParse(csv.GetValue(i, "EXPInTotal"), out nEXPInTotal)) nEXPInTotal = -1;
            if (!int.TryParse(csv.GetValue(i, "ExpNeedtoNextLevel"), out nNextEXP)) nNextEXP = -1;
            if (!int.TryParse(csv.GetValue(i, "RewardCoin"), out nRewardCoin)) nRewardCoin = -1;
            if (!int.TryParse(csv.GetValue(i, "RewardRuby"), out nRewardRuby)) nRewardRuby = -1;

            // The first row with an unparsable field or an out-of-sequence level stops loading,
            // and every later row is dropped even if valid. A literal -1 in the sheet is treated
            // like a missing value.
            if( nLevel == -1 || nLevel != i || nEXPInTotal == -1 || nNextEXP == -1 || nRewardCoin == -1 || nRewardRuby == -1)
            {
                break;
            }

            UserLevelConfig userLevelConfig = new UserLevelConfig();
            userLevelConfig.Level = nLevel;
            userLevelConfig.EXPInTotal = nEXPInTotal;
            userLevelConfig.ExpNeedtoNextLevel = nNextEXP;
            userLevelConfig.RewardCoin = nRewardCoin;
            userLevelConfig.RewardRuby = nRewardRuby;

            m_userLevelConfigs.Add(userLevelConfig);
        }

        Debug.Log("Total level " + m_userLevelConfigs.Count.ToString());
    }

    List<DailyQuestConfig> m_dailyQuestConfigs = null;

    public List<DailyQuestConfig> dailyQuestConfigs
    {
        get
        {
            if( m_dailyQuestConfigs == null)
            {
                LoadDailyQuests();
            }
            return m_dailyQuestConfigs;
        }
    }

    void LoadDailyQuests()
    {
        m_dailyQuestConfigs = new List<DailyQuestConfig>();

        CSVSheet csv = new CSVSheet();

        csv.LoadResource("daily_quests");

        // Reads 7 groups of 5 quests each, with every group spanning 6 rows, so one row per group
        // is never read.
        for(int nGroup = 0; nGroup < 7; ++nGroup )
        {
            for( int j = 0; j < 5; ++j )
            {
                // Group 0 reads rows 2 to 6 and group 1 reads rows 8 to 12; for example, nGroup 2
                // with j 4 gives 1+12+4+1 = 18.
                int i = 1 + nGroup * 6 + j + 1;
                int nID = -1;
                int nDescription = -1;
                int nParamValue = -1;
                int nRubyReward = -1;
                int nEXPReward = -1;
                int nLevelUnlock = -1;

                // TryParse sets the out value to 0 on failure, so unparsable fields here become 0
                // rather than keeping the -1 start value.
                int.TryParse(csv.GetValue(i, "ID"), out nID);
                int.TryParse(csv.GetValue(i, "Description"), out nDescription);
                int.TryParse(csv.GetValue(i, "ParamValue"), out nParamValue);
                int.TryParse(csv.GetValue(i, "RubyReward"), out nRubyReward);
                int.TryParse(csv.GetValue(i, "EXPReward"), out nEXPReward);
                int.TryParse(csv.GetValue(i, "levelUnlock"), out nLevelUnlock);

                string sParamKey = csv.GetValue(i, "ParamKey");
                // Quests with the HEADPHONE key are skipped, so the list may hold fewer than 35
                // entries.
                if(sParamKey == "HEADPHONE")
                {
                    continue;
                }

                DailyQuestConfig dailyQuestConfig = new DailyQuestConfig();
                dailyQuestConfig.Group = csv.GetValue(i, "Group");
                dailyQuestConfig.Id = nID;
                dailyQuestConfig.Description = nDescription;
                dailyQuestConfig.ParamKey = sParamKey;
                dailyQuestConfig.ParamValue = nParamValue;
                dailyQuestConfig.TypeValue = csv.GetValue(i, "TypeValue");
                dailyQuestConfig.ShowType = csv.GetValue(i, "ShowType");
                dailyQuestConfig.RubyReward = nRubyReward;
                dailyQuestConfig.EXPReward = nEXPReward;
                dailyQuestConfig.levelUnlock = nLevelUnlock;

                m_dailyQuestConfigs.Add(dailyQuestConfig);
            }
        }
        Debug.Log("Total quest " + m_dailyQuestConfigs.Count.ToString());
    }

    /// <summary>
    /// Used as a stack: the last action added is the one Escape triggers.
    /// </summary>
    List<System.Action> back_key_action_list = new List<Action>();

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (back_key_action_list.Count > 0)
            {
                // Only the top action runs; a null top entry does nothing and does not fall
                // through to earlier handlers.
                back_key_action_list[back_key_action_list.Count - 1]?.Invoke();
            }
        }
    }

    public void AddBackkeyEvent(Action pAction)
    {
        back_key_action_list.Add(pAction);
    }

    public void RemoveBackkeyEvent(Action pAction)
    {
        // List.Remove deletes only the first equal delegate, so an action registered twice needs
        // two removals.
        back_key_action_list.Remove(pAction);
    }
}
