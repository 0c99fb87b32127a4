/*
 * Runs the online battle lobby from matchmaking to the gameplay scene. Show resets every field and
 * posts findBattle, and each server answer goes through OnServerStatusCallback, which keeps the
 * battle id, fills up to four player slots, rearms the three-second poll and recomputes the start
 * delay. While a battle id is known, Update posts getBattleStatus every three seconds and counts
 * the delay down. At zero it switches to the waiting view and loads music, and the m_bDataReady
 * flag that loading sets is sent on the following polls. Once a status answer received after that
 * marks every checked player dataReady, the Gameplay scene loads.
 */
using Newtonsoft.Json.Linq;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;

public class BattleLobbyPopup : MonoBehaviour
{
    [SerializeField]
    private BattleLobbyPlayer[] m_lobbyPlayers;
    [SerializeField]
    private TextMeshProUGUI m_countdownText;
    [SerializeField]
    private GameObject m_initGO;
    [SerializeField]
    private GameObject m_waitingGO;

    /// <summary>
    /// Seconds left before the lobby stops waiting for players. It is recomputed from the server's
    /// last join time on each answer and reduced every frame in Update.
    /// </summary>
    float m_startDelay = 30f;
    /// <summary>
    /// Set once the countdown reaches zero. From then on, status answers are checked for each
    /// player's dataReady flag.
    /// </summary>
    bool m_bStarted = false;
    int m_numPlayersJoined = 0;
    string m_battleId = string.Empty;
    /// <summary>
    /// Seconds until the next status poll. It only counts down while m_battleId is set, so the -1
    /// from Show has no effect until the first answer arrives.
    /// </summary>
    float m_pingCountdown = -1;
    /// <summary>
    /// Sent as the dataReady field of every poll. It goes straight into the form and becomes 1 in
    /// LoadMusic's clip callback.
    /// </summary>
    int m_bDataReady = 0;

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
        m_initGO.SetActive(true);
        m_waitingGO.SetActive(false);
        // Clears four slots by index, so m_lobbyPlayers must hold at least four entries.
        m_lobbyPlayers[0].SetInfo(string.Empty, string.Empty);
        m_lobbyPlayers[1].SetInfo(string.Empty, string.Empty);
        m_lobbyPlayers[2].SetInfo(string.Empty, string.Empty);
        m_lobbyPlayers[3].SetInfo(string.Empty, string.Empty);
        m_startDelay = 30;
        m_bStarted = false;
        m_battleId = string.Empty;
        m_pingCountdown = -1;
        m_numPlayersJoined = 0;
        m_countdownText.text = string.Empty;
        m_bDataReady = 0;
        // Cleared so that a status from an earlier battle is not kept; the callback stores the new
        // one.
        LocalPlayerProfile.Instance.lastBattleStatus = null;

        // Without an online id no request is sent, so the lobby stays empty and Update never
        // polls.
        if (!string.IsNullOrEmpty(OnlinePlayerProfile.Instance.dataInfo.m_onlineId))
        {
            WWWForm form = new WWWForm();
            form.AddField("playerId", OnlinePlayerProfile.Instance.dataInfo.m_onlineId);
            string fullName = FBProfileData.Instance.Name;
            string imgUrl = FBProfileData.Instance.ImgUrl;
            if(string.IsNullOrEmpty(fullName))
            {
                // With no profile name, the player is sent as "User_" plus the last four
                // characters of the local id, and no picture is sent.
                fullName = string.Format("User_{0}", OnlinePlayerProfile.Instance.dataInfo.m_localId.Substring(OnlinePlayerProfile.Instance.dataInfo.m_localId.Length - 4));
                imgUrl = string.Empty;
            }
            form.AddField("fullName", fullName);
            form.AddField("imgUrl", imgUrl);
            string servAddress = string.Format("{0}/findBattle", GameDefines.API_SERVER);
            GameServerAPI.Instance.PostAPI(servAddress, form, (err, result) =>
            {                
                // A failed request closes the lobby with its error, as an unsuccessful answer does.
                OnServerStatusCallback(string.IsNullOrEmpty(err) ? result : new JObject { { "success", false }, { "error", err } }.ToString());
            });
        }
    }

    /// <summary>
    /// Handles both findBattle and getBattleStatus answers. An empty string is ignored. A success
    /// with a data object updates the lobby. A failure hides the popup and shows the error text in
    /// an OK popup.
    /// </summary>
    public void OnServerStatusCallback(string retStr)
    {
        if (string.IsNullOrEmpty(retStr))
            return;
        JObject json = JObject.Parse(retStr);
        if (json != null)
        {
            bool bSuccess = JsonHelper.GetBool(json, "success", false);
            if (bSuccess)
            {
                JObject jData = json["data"] as JObject;
                if (jData != null)
                {
                    LocalPlayerProfile.Instance.lastBattleStatus = jData;

                    // The id is taken only from the first answer that has one, so later answers
                    // cannot move the lobby to another battle.
                    if (string.IsNullOrEmpty(m_battleId))
                    {
                        m_battleId = JsonHelper.GetString(jData, "battleId", string.Empty);
                    }
                        
                    // wait 3 seconds, query status again
                    m_pingCountdown = 3;

                    JArray jPlayers = jData["players"] as JArray;
                    // The joined count drives the start delay, and Update's countdown only runs
                    // once at least one player is listed.
                    m_numPlayersJoined = jPlayers.Count;
                    
                    // The local flag starts as the lobby state and is cleared by any checked
                    // player who is not dataReady. The scene therefore loads only when the
                    // countdown has finished and all checked players report ready.
                    bool bStarted = m_bStarted;
                    for (int i = 0; i < jPlayers.Count; ++i)
                    {
                        // Only four slots exist, so players beyond the fourth are neither shown
                        // nor checked for readiness.
                        if (i >= 4)
                            break;
                        JObject jPlayerInfo = jPlayers[i] as JObject;
                        string playerId = JsonHelper.GetString(jPlayerInfo, "id", string.Empty);
                        string fullName = JsonHelper.GetString(jPlayerInfo, "fullName", string.Empty);
                        string imageUrl = JsonHelper.GetString(jPlayerInfo, "imgUrl", string.Empty);
                        if (playerId == OnlinePlayerProfile.Instance.dataInfo.m_onlineId)
                            fullName = "You";
                        m_lobbyPlayers[i].SetInfo(fullName, imageUrl);
                        if (m_bStarted)
                        {
                            bool bReady = JsonHelper.GetBool(jPlayerInfo, "dataReady", false);
                            if(!bReady)
                                bStarted = false;
                            m_lobbyPlayers[i].SetWating(bReady);
                        }
                    }

                    // The wait shrinks as the lobby fills: 30 s for one player, 15 s for two, 10 s
                    // for three, and 5 s for four or more.
                    int delayStart = 30;
                    if(m_numPlayersJoined == 2)
                        delayStart = 15;
                    else if(m_numPlayersJoined == 3)
                        delayStart = 10;
                    else if(m_numPlayersJoined >= 4)
                        delayStart = 5;
                    // The server's join time is divided by 1000 so it is compared in the same unit
                    // as the local timestamp.
                    long lastPlayerJoinTime = JsonHelper.GetLong(jData, "lastPlayerJoinTime", 0)/1000;
                    
                    long localTimestamp = Utils.ToUnixTime(System.DateTime.UtcNow);
                    // The delay is measured from the last join, not from this answer. With three
                    // players and the last join 4 s ago, it becomes 10 - 4 = 6 s; a negative
                    // result ends the countdown on the next Update.
                    m_startDelay = delayStart - (localTimestamp - lastPlayerJoinTime);
                    
                    if (bStarted)
                    {
                        //START GAME
                        Main.Instance.LoadScene("Gameplay", null);
                    }
                }
            }
            else
            {
                // The lobby closes first, and the error popup is created under this popup's
                // parent.
                Hide();
                string errMsg = JsonHelper.GetString(json, "error", string.Empty);
                CommonPopup popup = UIHelper.Instance.New<CommonPopup>(transform.parent);
                if (popup != null)
                {
                    popup.ShowOkPopup("ERROR", errMsg, null);
                }
            }
        }        
    }

    // Update is called once per frame
    void Update()
    {
        // Polling starts only after an answer has supplied a battle id.
        if(!string.IsNullOrEmpty(m_battleId))
        {
            m_pingCountdown -= Time.deltaTime;
            if (m_pingCountdown <= 0)
            {
                WWWForm form = new WWWForm();
                form.AddField("playerId", OnlinePlayerProfile.Instance.dataInfo.m_onlineId);
                form.AddField("battleId", m_battleId);
                form.AddField("dataReady", m_bDataReady);
                string servAddress = string.Format("{0}/getBattleStatus", GameDefines.API_SERVER);
                GameServerAPI.Instance.PostAPI(servAddress, form, (err, result) =>
                {                    
                    // Only the result is passed on here; unlike in Show, an error string is not
                    // turned into an error answer.
                    OnServerStatusCallback(result);
                });
                // The next poll is timed from when this one is sent, and each successful answer
                // also resets the wait to three seconds.
                m_pingCountdown = 3;
            }
        }

        // The countdown runs only before the lobby starts and only when someone has joined.
        if(!m_bStarted && m_numPlayersJoined > 0)
        {
            m_startDelay -= Time.deltaTime;
            if(m_startDelay <= 0)
            {
                // Clamped so the countdown text ends on 0.
                m_startDelay = 0;

                m_bStarted = true;
                m_initGO.SetActive(false);
                m_waitingGO.SetActive(true);

                // Reached once, because m_bStarted blocks this branch afterwards.
                LoadMusic();
            }
            
            // Text appears only in the last seconds. Adding 0.9 before truncating rounds most
            // fractions up: 5.3 shows 6 and 6.85 shows 7, while 0 shows only below 0.1 or at the
            // clamped end.
            if (m_startDelay < 6.9f)
            {
                m_countdownText.text = string.Format("Battle will start in {0}", (int)(m_startDelay + 0.9f));
            }   
        }
    }

    /// <summary>
    /// Uses the selected song, or a built-in default song when none is selected, and marks the
    /// session as an online battle. For a local song it loads the clip from the initpack assets,
    /// and only that load's callback sets m_bDataReady to 1.
    /// </summary>
    private void LoadMusic()
    {
        JObject jMusic = LocalPlayerProfile.Instance.playingJMusic;
        if (jMusic == null)
        {
            jMusic = JObject.Parse("{\n        \"Category\": \"1\", \n        \"Name\": \"First Snow\", \n        \"IsLocal\": \"1\", \n        \"SongTrackSpeed\": [\n            1.0, \n            1.05263158, \n            1.111111111111\n        ], \n        \"LocaseName\": \"first_snow\", \n        \"CrcMid\": 1996432484, \n        \"Mid\": \"http://cdn.example/Song/Firstsnow.mid\", \n        \"LevelUnlock\": \"1\", \n        \"TypeSong\": \"HOT\", \n        \"SpeedIncreaseAfterOneLoop\": \"0.25\", \n        \"PriceCoin\": \"0\", \n        \"CrcMp3\": 1705460275, \n        \"BeginDistanceBySecond\": \"1650\", \n        \"SongTrackClip\": [\n            0.0, \n            35.0, \n            70.0\n        ], \n        \"Id\": \"35\", \n        \"PriceRuby\": \"0\", \n        \"Mp3\": \"http://cdn.example/Song/Firstsnow.mp3\"\n    }");
        }

        LocalPlayerProfile.Instance.isOnlineBattle = true;
        string locaseName = JsonHelper.GetString(jMusic, "LocaseName", string.Empty);
        // IsLocal is read as an int, and the default song stores it as the string "1".
        int isLocal = JsonHelper.GetInt(jMusic, "IsLocal", 0);
        if (isLocal != 0)
        {
            AssetBundleManager.Instance.LoadMusicFromAssets("initpack/" + locaseName, (clip) =>
            {
                LocalPlayerProfile.Instance.playingClip = clip;
                m_bDataReady = 1;
            });
        }
    }
}
