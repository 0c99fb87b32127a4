/*
 * Keeps one persistent player profile: settings stored directly as PlayerPrefs values, and the
 * JSON-serialized state (wallet, level, owned and liked music, best scores, daily quest progress).
 * The first Awake reads everything through LoadProfile. Settings setters write to PlayerPrefs at
 * once. Other changes only set m_bHasChanged, and Update calls SaveProfile(true) every frame to
 * write all JSON blobs whenever that flag is set. Purchases, likes, scores, experience and quest
 * progress all go through this object, and some of them also report level or ruby counts to
 * leaderboard and Facebook helpers.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class LocalPlayerProfile : MonoBehaviour {

	static LocalPlayerProfile _instance;
	public static LocalPlayerProfile Instance { get { return _instance; } }

	/// <summary>
	/// Static, so it survives scene changes: only the first instance to wake is kept and loaded,
	/// and each later copy destroys its own GameObject.
	/// </summary>
	static bool callOnce;
	void Awake()
	{
		if (!callOnce) {
			DontDestroyOnLoad (gameObject);
			_instance = this;
			callOnce = true;
			LoadProfile ();
		} else {
			Destroy (gameObject);
		}
	}

	//Profile

	List<string> m_ownedMusics = new List<string>();
	List<string> m_likedMusics = new List<string>();
	/// <summary>
	/// Keyed by music name; each entry holds the best score and best star count for that music.
	/// </summary>
	Dictionary<string, PlayHistory> m_playHistories = new Dictionary<string, PlayHistory>();

	public class DataInfo
	{
		public int m_coin;
		public long m_lastRegenCoin;
		public int m_ruby;
		public int m_level;
		public int m_exp;
		public long m_lastRewardAds;

		public DataInfo()
		{
			
		}
		/// <summary>
		/// Starting wallet for a new profile: 5 coins and 20 ruby, level 0 with no exp, and the
		/// coin regen clock set to the current time.
		/// </summary>
		public void Reset()
		{
			m_coin = 5;
			m_lastRegenCoin = Utils.ToUnixTime(DateTime.UtcNow);
			m_ruby = 20;
			m_level = 0;
			m_exp = 0;
			m_lastRewardAds = 0;
		}
	}
	DataInfo m_dataInfo;

	int m_lastScore = 0;
	int m_lastStar = 0;

	int m_isRemoveAds = 0;
	int m_isPremium = 0;
	/// <summary>
	/// Dirty flag shared by every setter and SaveProfile; while it is true, the next Update writes
	/// the whole profile.
	/// </summary>
	bool m_bHasChanged = false;
	DailyQuestProcess m_dailyQuestProcess;

	//Setting

	const string PLAY_COUNT = "PlayCount";
	const string NEXT_RATE = "NextRate";
	const string CAN_PUSH = "CanPush";
	const string DONE_TUTORIAL = "DoneTutorial";

    const string AD_INTER_LAST_SHOW = "AdInterLastShow";
    const string AD_INTER_INTERVAL = "AdInterInterval";
    const string AD_INTER_FREE = "AdInterFree";
    const string AD_PRIORITY = "AdPriority";
    const string AD_SHOW_BANNER = "AdShowBanner";
    const string AD_TOTAL_VIEW = "AdTotalView";


    int m_playCount;
	int m_nextRate;
	int m_canPush;
	int m_doneTutorial;

    /// <summary>
    /// Held as long, so it is saved as a string: PlayerPrefs has no long setter, and LoadProfile
    /// parses it back with long.Parse.
    /// </summary>
    long m_adInterLastShow;
    int m_adInterInterval;
    int m_adInterFree;
    int m_adPriority;
    int m_adShowBanner;
    int m_adTotalView;

    void LoadProfile()
	{
		m_playCount = PlayerPrefs.GetInt(PLAY_COUNT, 0);
		m_nextRate = PlayerPrefs.GetInt(NEXT_RATE, 5);
		m_canPush = PlayerPrefs.GetInt (CAN_PUSH, 0);
		m_doneTutorial = PlayerPrefs.GetInt(DONE_TUTORIAL, 0);

        m_adInterLastShow = long.Parse(PlayerPrefs.GetString(AD_INTER_LAST_SHOW, "0"));
        m_adInterInterval = PlayerPrefs.GetInt(AD_INTER_INTERVAL, AdsManager.AD_INTERSTITIAL_INTERVAL);
        m_adInterFree = PlayerPrefs.GetInt(AD_INTER_FREE, AdsManager.AD_INTERSTITIAL_FREE);
        m_adPriority = PlayerPrefs.GetInt(AD_PRIORITY, (int)AdsManager.AdsDisplayType.UNITY);
        m_adShowBanner = PlayerPrefs.GetInt(AD_SHOW_BANNER, AdsManager.AD_SHOW_BANNER ? 1 : 0);
        m_adTotalView = PlayerPrefs.GetInt(AD_TOTAL_VIEW, 0);

        // If deserialization throws, the field keeps the value it had before; a null result is
        // replaced just below by an empty collection.
        try
        {
            m_ownedMusics = JsonConvert.DeserializeObject<List<string>>(PlayerPrefs.GetString("OwnedMusics"));
        }
        catch (Exception ex)
        {

		}
		if (m_ownedMusics == null) {
			m_ownedMusics = new List<string> ();
		}

        try
        {
            m_likedMusics = JsonConvert.DeserializeObject<List<string>>(PlayerPrefs.GetString("LikedMusics"));
        }
        catch (Exception ex)
        {

		}
		if (m_likedMusics == null) {
			m_likedMusics = new List<string> ();
		}

        try
        {
            m_playHistories = JsonConvert.DeserializeObject<Dictionary<string, PlayHistory>>(PlayerPrefs.GetString("PlayHistories"));
        }
        catch (Exception ex)
        {

		}
		if (m_playHistories == null) {
			m_playHistories = new Dictionary<string, PlayHistory> ();
		}

        try
        {
            m_dataInfo = JsonConvert.DeserializeObject<DataInfo>(PlayerPrefs.GetString("DataInfo"));
        }
        catch (Exception ex)
        {

		}

        try
        {
            m_dailyQuestProcess = JsonConvert.DeserializeObject<DailyQuestProcess>(PlayerPrefs.GetString("DailyQuestProcess"));
        }
        catch (Exception ex)
        {

		}

		m_isRemoveAds = PlayerPrefs.GetInt ("IsRemoveAds", 0);
		m_isPremium = PlayerPrefs.GetInt ("IsPremium", 0);

		// No readable DataInfo means a new profile, so it starts from Reset's defaults.
		if (m_dataInfo == null) {
			m_dataInfo = new DataInfo ();
			m_dataInfo.Reset ();
			SaveProfile (false);
		}

		if (m_dailyQuestProcess == null) {
			m_dailyQuestProcess = new DailyQuestProcess ();
			m_dailyQuestProcess.Init ();
		} else {
			// Any change in day of year restarts the daily quest, e.g. saved day 45 and now day 46
			// gives diff 1 and calls Init.
			int diff = DateTime.UtcNow.DayOfYear - m_dailyQuestProcess.m_dayOfYear;
			if (diff != 0) {
				m_dailyQuestProcess.Init ();
			}
		} 

		// Clears the dirty flag, so the first Update does not rewrite what was just read.
		m_bHasChanged = false;
	}

	/// <summary>
	/// Settings setters write to PlayerPrefs only when the value actually changes, and they do not
	/// touch m_bHasChanged.
	/// </summary>
	public int PlayCount
	{
		get { return m_playCount; }
		set 
		{
			if (m_playCount != value)
			{
				m_playCount = value;
				PlayerPrefs.SetInt(PLAY_COUNT, m_playCount);
			}
		}
	}

	public int NextRate
	{
		get { return m_nextRate; }
		set 
		{
			if (m_nextRate != value)
			{
				m_nextRate = value;
				PlayerPrefs.SetInt(NEXT_RATE, m_nextRate);
			}
		}
	}

	public bool CanPush
	{
		// Bools are stored as 0/1, and only a stored 1 reads as true.
		get { return m_canPush==1 ? true : false;}
		set 
		{
			if (m_canPush != (value ? 1 : 0))
			{
				m_canPush = value ? 1 : 0;
				PlayerPrefs.SetInt(CAN_PUSH, m_canPush);
			}
		}
	}

	public bool DoneTutorial
	{
		get { return m_doneTutorial==1 ? true : false;}
		set 
		{
			if (m_doneTutorial != (value ? 1 : 0))
			{
				m_doneTutorial = value ? 1 : 0;
				PlayerPrefs.SetInt(DONE_TUTORIAL, m_doneTutorial);
			}
		}
	}


    public long AdInterLastShow
    {
        get
        {
            return m_adInterLastShow;
        }
        set
        {
            if (m_adInterLastShow != value)
            {
                m_adInterLastShow = value;
                PlayerPrefs.SetString(AD_INTER_LAST_SHOW, m_adInterLastShow.ToString());
            }
        }
    }

    public int AdInterInterval
    {
        get
        {
            return m_adInterInterval;
        }
        set
        {
            if (m_adInterInterval != value)
            {
                m_adInterInterval = value;
                PlayerPrefs.SetInt(AD_INTER_INTERVAL, m_adInterInterval);
            }
        }
    }

    public int AdInterFree
    {
        get
        {
            return m_adInterFree;
        }
        set
        {
            if (m_adInterFree != value)
            {
                m_adInterFree = value;
                PlayerPrefs.SetInt(AD_INTER_FREE, m_adInterFree);
            }
        }
    }

    public int AdPriority
    {
        get
        {
            return m_adPriority;
        }
        set
        {
            if (m_adPriority != value)
            {
                m_adPriority = value;
                PlayerPrefs.SetInt(AD_PRIORITY, m_adPriority);
            }
        }
    }

    public bool AdShowBanner
    {
        get
        {
            return m_adShowBanner == 1 ? true : false;
        }
        set
        {
            if (m_adShowBanner != (value ? 1 : 0))
            {
                m_adShowBanner = value ? 1 : 0;
                PlayerPrefs.SetInt(AD_SHOW_BANNER, m_adShowBanner);
            }
        }
    }

    public int AdTotalView
    {
        get
        {
            return m_adTotalView;
        }
        set
        {
            if (m_adTotalView != value)
            {
                m_adTotalView = value;
                PlayerPrefs.SetInt(AD_TOTAL_VIEW, m_adTotalView);
            }
        }
    }
    /// <summary>
    /// Rating can show once plays reach the threshold, e.g. PlayCount 5 with NextRate 5 gives true;
    /// a negative NextRate always gives false.
    /// </summary>
    public bool CheckCanShowRating()
    {
        return (PlayCount >= NextRate) && (NextRate >= 0);
    }
    /// <summary>
    /// Session-only state from here to the ruby field: these values are never written to
    /// PlayerPrefs.
    /// </summary>
    Newtonsoft.Json.Linq.JObject m_playingJMusic = null;
	Newtonsoft.Json.Linq.JObject m_autoPlayJMusic = null;
	public Newtonsoft.Json.Linq.JObject playingJMusic{
		get{ return m_playingJMusic;}
		set{
			m_playingJMusic = value;
		}
	}
	public Newtonsoft.Json.Linq.JObject autoPlayJMusic{
		get{ return m_autoPlayJMusic;}
		set{
			m_autoPlayJMusic = value;
		}
	}
    AudioClip m_playingClip = null;
    public AudioClip playingClip
    {
        get { return m_playingClip;}
        set { m_playingClip = value; }
    }
    bool m_bIsOnlineBattle = false;
    public bool isOnlineBattle
    {
        get { return m_bIsOnlineBattle;}
        set { m_bIsOnlineBattle = value; }
    }

	Newtonsoft.Json.Linq.JObject m_lastBattleStatus= null;
	public Newtonsoft.Json.Linq.JObject lastBattleStatus{
		get{ return m_lastBattleStatus;}
		set{ m_lastBattleStatus = value;}
	}

	bool m_isPlayingAdsMusic = false;
	public bool isPlayingAdsMusic{
		get{ return m_isPlayingAdsMusic;}
		set{m_isPlayingAdsMusic = value;}
	}

    /// <summary>
    /// DataInfo setters only mark the profile dirty, so Update saves them within a frame.
    /// </summary>
    public int coin
    {
        get{return m_dataInfo.m_coin;}
        set{
            m_dataInfo.m_coin = value;
            m_bHasChanged = true;
        }
	}

    public long lastRegenCoin
    {
        get{return m_dataInfo.m_lastRegenCoin;}
        set{
            m_dataInfo.m_lastRegenCoin = value;
            m_bHasChanged = true;
        }
    }

    public int ruby
    {
        get{return m_dataInfo.m_ruby;}
        set{
            m_dataInfo.m_ruby = value;
            m_bHasChanged = true;

            // Every ruby change through this property, including ruby += and ruby -=, also sends
            // the new total to the leaderboard.
            LeaderboardFunction.UpdateDiamond(value);
        }
    }

    /// <summary>
    /// Read-only here; GainExp and UpToLevel are the only paths that change level and exp.
    /// </summary>
    public int level
    {
        get{return m_dataInfo.m_level;}
    }

    public int exp
    {
        get{return m_dataInfo.m_exp;}
    }

    public long lastRewardAds
    {
        get{return m_dataInfo.m_lastRewardAds;}
        set{
            m_dataInfo.m_lastRewardAds = value;
            m_bHasChanged = true;

            // Unlike the other setters, this one forces an immediate write.
            SaveProfile(true);
        }
    }
	/// <summary>
	/// Not part of any saved blob; setting it only marks the profile dirty, which triggers a save
	/// of the other data.
	/// </summary>
	public int lastScore
	{
		get { return m_lastScore; }
		set
		{
			m_lastScore = value;
			m_bHasChanged = true;
		}
	}
	public int lastStar
	{
		get { return m_lastStar; }
		set
		{
			m_lastStar = value;
			m_bHasChanged = true;
		}
	}
	public bool IsRemoveAds
	{
		get { 
			return m_isRemoveAds == 1; 
		}
	}
    public bool IsPremium
    {
        get { 
            return m_isPremium == 1; 
        }
    }

    public static void ClearAll() {
    }

	/// <summary>
	/// Reloads all values from PlayerPrefs, replacing in-memory state with what is stored.
	/// </summary>
	public void Reset()
	{
		ClearAll ();

		LoadProfile ();
	}

	/// <summary>
	/// Deletes the JSON blobs and the remove-ads flag but leaves IsPremium and the settings keys.
	/// The in-memory copy is not cleared, so any later dirty save writes it back.
	/// </summary>
	public static void ClearPrefs()
	{
		PlayerPrefs.DeleteKey ("OwnedMusics");
		PlayerPrefs.DeleteKey ("LikedMusics");
		PlayerPrefs.DeleteKey ("PlayHistories");
		PlayerPrefs.DeleteKey ("DataInfo");
		PlayerPrefs.DeleteKey ("DailyQuestProcess");

		PlayerPrefs.DeleteKey ("IsRemoveAds");
	}

	/// <summary>
	/// With bForce false, nothing is written yet: the call only marks the profile dirty and defers
	/// the write to Update. With bForce true, all blobs and both flags are written if the profile
	/// is dirty.
	/// </summary>
	public void SaveProfile(bool bForce = false)
	{
		if (!bForce) {
			m_bHasChanged = true;
			return;
		}

		if (!m_bHasChanged) {
			return;
		}

		PlayerPrefs.SetString("DataInfo", JsonConvert.SerializeObject(m_dataInfo));
        PlayerPrefs.SetString("OwnedMusics", JsonConvert.SerializeObject(m_ownedMusics));
		PlayerPrefs.SetString("LikedMusics", JsonConvert.SerializeObject(m_likedMusics));
		PlayerPrefs.SetString("PlayHistories", JsonConvert.SerializeObject(m_playHistories));
		PlayerPrefs.SetString("DailyQuestProcess", JsonConvert.SerializeObject(m_dailyQuestProcess));
		PlayerPrefs.SetInt("IsRemoveAds", m_isRemoveAds);
		PlayerPrefs.SetInt("IsPremium", m_isPremium);

		m_bHasChanged = false;
	}

	// Writes what was marked changed, once a frame.
	void Update()
	{
		SaveProfile(true);
	}

	/// <summary>
	/// Costs one coin. At 30 or more coins the regen timestamp is first reset to now, e.g. 30 coins
	/// updates lastRegenCoin and leaves 29; 0 coins returns false and nothing changes.
	/// </summary>
	public bool PayCoinToPlayMusic()
	{
		if (coin >= 1)
		{
			if (coin >= 30)
			{
				lastRegenCoin = Utils.ToUnixTime(DateTime.UtcNow);
			}
			coin -= 1;
			SaveProfile ();
			return true;
		}
		return false;
	}

	public bool IsOwnedMusic(string name)
	{
		return m_ownedMusics.Contains (name);
	}

	public bool PayRubyToOwnMusic(string name, int cost)
	{
		// Music that is already owned returns true without charging.
		if (m_ownedMusics.Contains (name))
			return true;

		// Example: ruby 20, cost 15 leaves 5 ruby and adds the name; ruby 10, cost 15 returns
		// false.
		if (ruby >= cost) {
			ruby -= cost;
			m_ownedMusics.Add (name);
			SaveProfile ();
			return true;
		}

		return false;
	}

    public List<string> getAllOwnedMusic_Lowercase()
    {
        List<string> ret = new List<string>();
        foreach(var item in m_ownedMusics)
        {
            // Owned names that the config maps to an empty string are left out of the result.
            string name = GameConfigManager.Instance.GetLowerCaseName(item);
            if (name != string.Empty)
            {
                ret.Add(name);
            }
        }

        return ret;
    }

	public bool IsLikedMusic(string name)
	{
		return m_likedMusics.Contains (name);
	}

	//	 Return true is like, false is unlike
	public bool OnLikeMusic(string name)
	{
		if (m_likedMusics.Contains (name))
		{
			m_likedMusics.Remove (name);
			SaveProfile ();
			return false;
		}
		
		m_likedMusics.Add (name);
		SaveProfile ();

		return true;
	}

	/// <summary>
	/// Returns null for music never played.
	/// </summary>
	public PlayHistory GetPlayHistory(string name)
	{
		if (m_playHistories.ContainsKey (name))
			return m_playHistories [name];

		return null;
	}

	/// <summary>
	/// Keeps the best score and the best star count independently, e.g. stored 800/2 with a new
	/// 900/1 becomes 900/2.
	/// </summary>
	public void UpdatePlayHistory(string name, int score, int star)
	{
		PlayHistory history = null;
		if (m_playHistories.ContainsKey (name)) {
			history = m_playHistories [name];
		} else {
			history = new PlayHistory ();
			history.m_score = score;
			history.m_star = star;
			m_playHistories.Add (name, history);
		}

        if (history.m_score < score)
            history.m_score = score;

        if (history.m_star < star)
            history.m_star = star;

		SaveProfile ();
	}

	/// <summary>
	/// Sum of best scores across all played music.
	/// </summary>
	public int GetTotalScore()
	{
		int total = 0;
		foreach (var kv in m_playHistories) {
			total += kv.Value.m_score;
		}
		return total;
	}

	/// <summary>
	/// Takes the lowercase names from the config's music list and includes only entries that have
	/// both names and a play history. Dictionary.Add throws if two entries share a lowercase name.
	/// </summary>
	public Dictionary<string, int> GetAllHistoryScore()
	{
		var ret = new Dictionary<string, int>();
		var jArr = GameConfigManager.Instance.jMusics;
		foreach (var one in jArr) {
			string name = JsonHelper.GetString (one, "Name", string.Empty);
			string lowCaseName = JsonHelper.GetString (one, "LocaseName", string.Empty);
			if (name != string.Empty && lowCaseName != string.Empty) {

				PlayHistory history = null;
				if (m_playHistories.TryGetValue (name, out history)) {
					ret.Add (lowCaseName, history.m_score);
				}
			}
		}

		return ret;
	}

    /// <summary>
    /// Adds exp and levels up at most once per call, using configs[level].ExpNeedtoNextLevel.
    /// Leftover exp is dropped: level 2, exp 90, need 100, gain 30 gives level 3 and exp 0, plus
    /// that level's ruby reward. At or past the last config, exp only accumulates.
    /// </summary>
    public void GainExp(int exp)
    {
        m_dataInfo.m_exp += exp;

        List<UserLevelConfig> configs = GameConfigManager.Instance.userLevelConfigs;
        if(m_dataInfo.m_level >= configs.Count)
        {
            SaveProfile();
            return;
        }

        UserLevelConfig config = configs[m_dataInfo.m_level];
        if (m_dataInfo.m_exp >= config.ExpNeedtoNextLevel)
        {
            // Goes through the ruby property, so the leaderboard total is updated too.
            LocalPlayerProfile.Instance.ruby += config.RewardRuby;
            Debug.LogFormat("Level {0} get {1} ruby", m_dataInfo.m_level, config.RewardRuby);

            m_dataInfo.m_level += 1;
            m_dataInfo.m_exp = 0;


        }

        SaveProfile();

        // The stored level is zero-based, so online services receive level + 1.
        UpdateLevelOnline();
    }

    /// <summary>
    /// Sets the level directly, with no reward and no change to exp.
    /// </summary>
    public void UpToLevel(int level)
    {
        m_dataInfo.m_level = level;
        SaveProfile();
    }

    /// <summary>
    /// Posts level + 1 only when logged in, the loaded score is non-negative and the new value is
    /// higher.
    /// </summary>
    private void postScoreLvToFB()
    {
        if(FBHelper.IsLogin && FBProfileData.Instance.Score >= 0)
        {
            if((m_dataInfo.m_level+1) > FBProfileData.Instance.Score)
            {
                FBHelper.PostScore(m_dataInfo.m_level+1, null);
            }
        }
    }

    private void UpdateLevelOnline()
    {
        if(FBProfileData.Instance.IsLoaded && (m_dataInfo.m_level+1) > FBProfileData.Instance.Level)
        {
            LeaderboardFunction.UpdateLevel(m_dataInfo.m_level+1);
        }
    }

    public DailyQuestProcess dailyQuestProcess
    {
        get
        {
            return m_dailyQuestProcess;
        }
    }

	/// <summary>
	/// Filters configs whose Group equals today's UTC day name in upper case, e.g. "MONDAY", and
	/// returns the one at m_doingQuestIndex among those matches. With 3 matches, index 1 gives the
	/// second and index 5 falls back to the last; no matches gives null.
	/// </summary>
	public DailyQuestConfig GetDoingDailyQuestConfig()
	{
		var configs = GameConfigManager.Instance.dailyQuestConfigs;

        string curDayOfWeek = DateTime.UtcNow.DayOfWeek.ToString().ToUpperInvariant();

		int curIdx = 0;
		DailyQuestConfig first = null;
		foreach (var conf in configs) {
			
			if (conf.Group != curDayOfWeek)
				continue;
			
			first = conf;

			if (curIdx == m_dailyQuestProcess.m_doingQuestIndex) {
				return conf;
			}
			++curIdx;
		}

		return first;
	}

	public void IncDailyQuestProcess(string questKind, int val = 1)
	{
		var curQuestConfig = GetDoingDailyQuestConfig ();
		if (curQuestConfig != null && curQuestConfig.ParamKey == questKind) {
			// ADD counts one per call whatever val is passed.
			if (curQuestConfig.TypeValue == "ADD") {
				++m_dailyQuestProcess.m_doingQuestProcess;
				SaveProfile ();
				return;
			}
			// COMPARE keeps the highest value seen, e.g. progress 40 with val 35 stays 40.
			if (curQuestConfig.TypeValue == "COMPARE") {
				if (val > m_dailyQuestProcess.m_doingQuestProcess) {
					m_dailyQuestProcess.m_doingQuestProcess = val;
					SaveProfile ();
				}
				return;
			}
		}
	}

	/// <summary>
	/// Increments progress without checking the quest kind or type.
	/// </summary>
	public void CheatQuestProcess()
	{
		++m_dailyQuestProcess.m_doingQuestProcess;
		SaveProfile ();
	}

    //Reward: Ruby / Premium
    public void GetRewardAd_Diamond() {
        ruby += 20;
        SaveProfile();
    }

    public void GetRewardAd_Life() {
        coin += 10;
        SaveProfile();
    }

    public void RemoveAds()
    {
        m_isRemoveAds = 1;
        SaveProfile();
    }

    public void ReshowAds()
    {
        m_isRemoveAds = 0;
        SaveProfile();
    }
    /// <summary>
    /// One-shot listener: GetPremium invokes it once and then clears it.
    /// </summary>
    public Action GetPremium_Callback;

    public void GetPremium()
    {
        m_isPremium = 1;
        SaveProfile();

        if(GetPremium_Callback != null)
        {
            GetPremium_Callback();
        }
        GetPremium_Callback = null;
    }

    /// <summary>
    /// Changes the field directly, so unlike the ruby setter it skips the leaderboard update.
    /// </summary>
    public void AddDiamond(int value)
    {
        m_dataInfo.m_ruby += value;
        SaveProfile();
    }
}
