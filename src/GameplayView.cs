/*
 * Runs one play session of a four-lane tap game. Start reads the selected song's JSON and MIDI,
 * builds one pooled tile per usable note through LevelGenerate, and derives six star thresholds
 * from the tile count. Update then advances a music clock, routes touches to OnTapDown and
 * OnTapUp, and restarts the song at a higher pitch once no tile is left active. Hit results enter
 * through IncStatictise. Endgame stops the run and arms a rollback that Update plays before it
 * loads a result scene or offers a respawn. m_bPausing, m_bEnded and m_bCountdownStart together
 * decide whether time advances and whether input is read.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine.Networking;
using System;

public class GameplayView : MonoBehaviour
{
    /// <summary>
    /// Cached by Instance on first access; Instance searches the scene again only while this is
    /// still null.
    /// </summary>
    static GameplayView s_instance;

    [SerializeField] Canvas m_mainCanvas;
    /// <summary>
    /// One zero-size tile per lane, created in Start. OnTapDown gives the tapped lane's tile the
    /// size and time of the tile that was due, and Update zeroes all four again when the end delay
    /// finishes.
    /// </summary>
    [SerializeField] TileEntry[] m_ghostTiles = new TileEntry[4];
    [SerializeField] RectTransform[] m_tileHolders;
    [SerializeField] GameObjectPool m_tilePools;
    [SerializeField] AudioProcessor m_audioProcessor;
    [SerializeField] TextMeshProUGUI m_timeText;
    [SerializeField] TextMeshProUGUI m_scoreText;
    [SerializeField] GameObject m_homeButton;
    [SerializeField] Button m_playButton;
    [SerializeField] GameObject m_startInfoGO;
    [SerializeField] GameObject m_warningGO;
    [SerializeField] TextMeshProUGUI m_bestScoreText;
    [SerializeField] Text m_comboText;
    [SerializeField] TextMeshProUGUI m_nameText;
    /// <summary>
    /// Indices 0, 1 and 2 show missed, great and perfect counts, so the array needs at least three
    /// entries.
    /// </summary>
    [SerializeField] TextMeshProUGUI[] m_statictiseTexts;
    [SerializeField] StarsWidget m_unlockedStar;
    [SerializeField] TextMeshProUGUI m_battleCountdownText;
    [SerializeField] BattleGameplayComponent m_battleGameplayComponent;

    IngameMenu m_ingameMenu;
    string m_musicName = "Love And Inspiration";
    /// <summary>
    /// Starts true, so neither time nor input advances until the play button is pressed or a
    /// countdown ends.
    /// </summary>
    bool m_bPausing = true;
    /// <summary>
    /// Start times in seconds of the song's three sections, read from SongTrackClip.
    /// </summary>
    float[] m_songTrackClip = new float[3];
    /// <summary>
    /// Six ascending score thresholds; m_star is the index of the next one to pass.
    /// </summary>
    List<int> m_scoreGainStars = new List<int>();
    int m_score;
    int m_star;
    /// <summary>
    /// Pitch added for each completed loop: 0.25 gives pitch 1.25 on the second loop and 1.5 on the
    /// third.
    /// </summary>
    float m_speedIncreaseAfterOneLoop;
    int m_playCount;
    bool m_bEnded;
    /// <summary>
    /// Counts of misses, greats and perfects, indexed the same way as m_statictiseTexts.
    /// </summary>
    int[] m_statictises = new int[3];
    float m_tapTime = -1f;
    /// <summary>
    /// m_endDelay, m_rollbackTime and m_rollbackSpeed drive the slide-back of the clock after
    /// Endgame.
    /// </summary>
    float m_endDelay;
    float m_rollbackTime;
    float m_rollbackSpeed;
    /// <summary>
    /// Starts at 2 and doubles after each respawn offer, so offers cost 2, 4, 8 and 16; once the
    /// cost is 32, a run end goes straight to a result scene.
    /// </summary>
    int m_respawnCost;
    float m_battleStartCountdown;
    bool m_bCountdownStart;
    LevelGenerate m_levelGenerate;
    /// <summary>
    /// Finger id to the tile that finger pressed, so a release reaches the same tile.
    /// </summary>
    Dictionary<int, TileEntry> m_holdingTiles = new Dictionary<int, TileEntry>();
    /// <summary>
    /// Game clock in song seconds. It runs from frame time and pitch and is only nudged toward the
    /// audio position, so it can differ from audioSource.time.
    /// </summary>
    float m_musicTime;
    /// <summary>
    /// Every tile built in Start, kept for the whole session; hidden tiles stay in the list and are
    /// reset on each loop.
    /// </summary>
    List<TileEntry> m_activeTiles = new List<TileEntry>();
    int m_perfectCombo;

    public static GameplayView Instance
    {
        get
        {
            if(s_instance == null)
            {
                s_instance = GameObject.FindObjectOfType<GameplayView>();
            }
            return s_instance;
        }
    }

    bool IsGodMode
    {
        get
        {
            return false;
        }
    }

    // Use this for initialization
    void Start()
    {
        // A new session always starts with the cheapest respawn.
        m_respawnCost = 2;

        JObject jMusic = LocalPlayerProfile.Instance.playingJMusic;
        // With no song selected, a built-in song description is parsed and its clip loaded from
        // Resources, and both are stored back on the profile so later reads see the same song.
        if(jMusic == null)
        {
            jMusic = JObject.Parse(@"{
    ""Category"": ""1"",
    ""Name"": ""First Snow"",
    ""IsLocal"": ""1"",
    ""SongTrackSpeed"": [
        1.0,
        1.05263158,
        1.111111111111
    ],
    ""LocaseName"": ""first_snow"",
    ""CrcMid"": 1996432484,
    ""Mid"": ""http://cdn.example/Song/Firstsnow.mid"",
    ""LevelUnlock"": ""1"",
    ""TypeSong"": ""HOT"",
    ""SpeedIncreaseAfterOneLoop"": ""0.25"",
    ""PriceCoin"": ""0"",
    ""CrcMp3"": 1705460275,
    ""BeginDistanceBySecond"": ""1650"",
    ""SongTrackClip"": [
        0.0,
        35.0,
        70.0
    ],
    ""Id"": ""35"",
    ""PriceRuby"": ""0"",
    ""Mp3"": ""http://cdn.example/Song/Firstsnow.mp3""
}");
            LocalPlayerProfile.Instance.playingClip = Resources.Load<AudioClip>("initpack/" + JsonHelper.GetString(jMusic, "LocaseName", string.Empty));
            LocalPlayerProfile.Instance.playingJMusic = jMusic;
        }

        JArray jSongTrackClips = jMusic["SongTrackClip"] as JArray;
        JArray jSongTrackSpeeds = jMusic["SongTrackSpeed"] as JArray;
        // A missing or unreadable value falls back to 0.25.
        m_speedIncreaseAfterOneLoop = JsonHelper.GetFloat(jMusic, "SpeedIncreaseAfterOneLoop", 0.25f);//0.25f

        m_levelGenerate = new LevelGenerate();
        float[] songTrackSpeed = new float[3];
        // Exactly three entries are read from each array, so both JSON arrays need at least three
        // elements.
        for(int i = 0; i < 3; ++i)
        {
            m_songTrackClip[i] = (float)jSongTrackClips[i];
            songTrackSpeed[i] = (float)jSongTrackSpeeds[i];
        }

        m_musicName = JsonHelper.GetString(jMusic, "Name", string.Empty);
        string localName = JsonHelper.GetString(jMusic, "LocaseName", string.Empty);
        m_nameText.text = m_musicName;

        // The path is used only in the non-local branch, where AssetBundleManager maps it to a
        // local file path.
        string midiFilePath = string.Format("{0}/{1}.mid", GameDefines.DATA_SERVER, localName);
        csmidi.MidiFile midiFile = new csmidi.MidiFile();
        int isLocal = JsonHelper.GetInt(jMusic, "IsLocal", 0);
        if(isLocal != 0)
        {
            midiFile.loadMidiFromAssets("initpack/" + localName + "_mid");
        }
        else
        {
            midiFile.loadMidiFromFile(AssetBundleManager.GetLocalFilePath(midiFilePath));
        }
        // Load fills m_midiNodes with times and durations already converted to seconds.
        m_levelGenerate.Load(midiFile, m_songTrackClip, songTrackSpeed);

        m_musicTime = 0;
        m_perfectCombo = 0;
        m_comboText.text = string.Empty;
        m_activeTiles.Clear();

        int bestScore = 0;
        // Best score comes from the history stored under the song's display name, or 0 when there
        // is none.
        PlayHistory history = LocalPlayerProfile.Instance.GetPlayHistory(m_musicName);
        if(history != null)
        {
            bestScore = history.m_score;
        }
        m_bestScoreText.text = bestScore.ToString();

        m_bEnded = false;
        m_score = 0;
        m_star = 0;
        m_unlockedStar.gameObject.SetActive(false);


        int lastLane = 0;
        // Ghost tiles are placed one per lane holder so they line up with that lane's real tiles.
        for(int i = 0; i < 4; ++i)
        {
            TileEntry entry = m_tilePools.New<TileEntry>(m_tileHolders[i]);
            entry.name = "GhostTile_" + i;
            entry.SetInfo(0, 0, i);
            m_ghostTiles[i] = entry;
        }

        // Each count says for how many more notes a lane stays blocked. All counts drop by one per
        // note, and a chosen lane is set to 2, so the same lane can't serve two notes in a row.
        int[] laneIdleCounts = new int[4];
        for(int i = 0; i < 4; i++)
        {
            laneIdleCounts[i] = 0;
        }
        for(int i = 0; i < m_levelGenerate.m_midiNodes.Count; i++)
        {
            LevelGenerate.MidiNode node = m_levelGenerate.m_midiNodes[i];
            for(int lane = 0; lane < 4; lane++)
            {
                if(laneIdleCounts[lane] > 0)
                    laneIdleCounts[lane]--;
            }
            // The scan starts from a random lane and takes the first free one going round. If all
            // four are blocked, the random lane is kept.
            int thisLane = UnityEngine.Random.Range(0, 4);
            for(int lane = 0; lane < 4; lane++)
            {
                if(laneIdleCounts[(thisLane + lane) % 4] == 0)
                {
                    thisLane = (thisLane + lane) % 4;
                    break;
                }
            }
            laneIdleCounts[thisLane] = 2;
            float dur = node.duration;
            float nextDur = dur;
            if(i + 1 < m_levelGenerate.m_midiNodes.Count)
            {
                // For a note sharing its start with the next one, the previous note's lane is
                // blocked again. With A on lane 1 and B on lane 3, and C starting with B, both
                // lanes still count 1 when C is placed, so C avoids them.
                nextDur = m_levelGenerate.m_midiNodes[i + 1].time - node.time;
                if(nextDur < 0.0001f)
                {
                    laneIdleCounts[lastLane] = 2;
                }
            }
            else
            {
                nextDur = 0.5f;
            }
            lastLane = thisLane;

            float time = node.time;

            // Short notes are stretched to 0.5 s or to the gap before the next note, whichever is
            // smaller: a 0.2 s note followed 0.3 s later becomes 0.3 s.
            if(dur < 0.5f)
            {
                dur = Mathf.Min(0.5f, nextDur);
            }
            // Notes still shorter than 0.1 s, or starting within the first 0.19 s, get no tile.
            if(dur < 0.1f || time <= 0.19f)
            {
                continue;
            }

            TileEntry tile = m_tilePools.New<TileEntry>(m_tileHolders[thisLane]);
            tile.SetInfo(dur, time, thisLane);
            m_activeTiles.Add(tile);
        }

        // A perfect hit scores 2, so one clean loop earns twice the tile count. With 100 tiles the
        // thresholds are 60, 120, 180, 280, 380 and 480, so the last three need points from later
        // loops.
        int maxScoreGain = m_activeTiles.Count * 2;
        m_scoreGainStars.Clear();
        m_scoreGainStars.Add((int)(maxScoreGain * 0.3f));
        m_scoreGainStars.Add((int)(maxScoreGain * 0.6f));
        m_scoreGainStars.Add((int)(maxScoreGain * 0.9f));
        m_scoreGainStars.Add((int)(maxScoreGain * 1.4f));
        m_scoreGainStars.Add((int)(maxScoreGain * 1.9f));
        m_scoreGainStars.Add((int)(maxScoreGain * 2.4f));

        for(int i = 0; i < 3; ++i)
            m_statictises[i] = 0;
        UpdateStatictiseTexts();

        m_audioProcessor.SetClip(LocalPlayerProfile.Instance.playingClip);
        m_playCount = 0;

        m_warningGO.SetActive(false);
        // Shows the play button and leaves the session paused.
        RandomPlayPosition();

        // An online battle starts on a 3 second countdown with no play button, home button or
        // score panel.
        if(LocalPlayerProfile.Instance.isOnlineBattle)
        {
            m_homeButton.SetActive(false);

            m_bCountdownStart = true;
            m_battleCountdownText.gameObject.SetActive(true);
            m_startInfoGO.SetActive(false);
            m_scoreText.transform.parent.gameObject.SetActive(false);
            m_battleGameplayComponent.gameObject.SetActive(true);
            m_battleStartCountdown = 3f;
            m_battleCountdownText.text = "3";
            
            m_playButton.gameObject.SetActive(false);
        }
        else
        {
            m_homeButton.SetActive(true);

            m_battleCountdownText.gameObject.SetActive(false);
            m_bCountdownStart = false;
            m_battleGameplayComponent.gameObject.SetActive(false);
        }
    }

    void RandomPlayPosition()
    {
        m_playButton.gameObject.SetActive(true);
        m_bPausing = true;
        // The button takes one of the first three quarter-width columns: pos 2 anchors it from 0.5
        // to 0.75 of the width.
        int pos = UnityEngine.Random.Range(0, 3);
        RectTransform playButtonTransform = m_playButton.GetComponent<RectTransform>();
        playButtonTransform.anchorMin = new Vector2(0.25f * pos, 0.5f);
        playButtonTransform.anchorMax = new Vector2(0.25f * (1 + pos), 0.5f);
    }

    /// <summary>
    /// Starts audio from its current time; used both for the first start and for resuming after a
    /// respawn.
    /// </summary>
    public void OnPlayButtonClicked()
    {
        m_startInfoGO.SetActive(false);
        m_playButton.gameObject.SetActive(false);
        m_warningGO.SetActive(false);
        m_bPausing = false;
        m_audioProcessor.audioSource.Play();
    }

    /// <summary>
    /// Called from Update once no tile is active. The score and star index carry over, while the
    /// clock, audio time and every tile start again from zero at a higher pitch.
    /// </summary>
    private void NextLoop()
    {
        m_playCount++;
        m_musicTime = 0;
        m_audioProcessor.audioSource.time = 0;
        for(int i = 0; i < m_activeTiles.Count; i++)
        {
            m_activeTiles[i].Reset();
        }

        m_audioProcessor.audioSource.pitch = 1f + m_speedIncreaseAfterOneLoop * m_playCount;

        // Only the first repeat outside a battle pauses for a warning and a 3 second countdown,
        // and the countdown in Update then starts audio.
        if(m_playCount == 1 && !LocalPlayerProfile.Instance.isOnlineBattle)
        {
            m_warningGO.SetActive(true);

            m_bPausing = true;

            m_bCountdownStart = true;
            m_battleCountdownText.gameObject.SetActive(true);
            m_battleStartCountdown = 3f;
            m_battleCountdownText.text = "3";
        }
        else
        {
            m_audioProcessor.audioSource.Play();
            // The clock advances by pitch per real second, so starting at minus pitch keeps it one
            // real second behind the restarted audio.
            m_musicTime = -1f * m_audioProcessor.audioSource.pitch;
        }
    }

    public int perfectCombo
    {
        get
        {
            return m_perfectCombo;
        }
    }

    void UpdateStatictiseTexts()
    {
        m_statictiseTexts[0].text = string.Format("Missed: {0}", m_statictises[0]);
        m_statictiseTexts[1].text = string.Format("Great: {0}", m_statictises[1]);
        m_statictiseTexts[2].text = string.Format("Perfect: {0}", m_statictises[2]);
            
        m_scoreText.text = m_score.ToString();
    }

    /// <summary>
    /// idx is 2 for perfect, 1 for great and anything else for a miss, but it also indexes
    /// m_statictises, so only 0, 1 and 2 are valid. A miss costs a point but never takes the score
    /// below 0.
    /// </summary>
    public void IncStatictise(int idx)
    {
        if(idx == 2)
        {
            if(!LocalPlayerProfile.Instance.isPlayingAdsMusic)
            {
                LocalPlayerProfile.Instance.IncDailyQuestProcess("HIT_PERFECT", 1);
            }
            m_score += 2;
            m_perfectCombo++;
        }
        else if(idx == 1)
        {
            m_score += 1;
            m_perfectCombo = 0;
        }
        else
        {
            m_score = Mathf.Max(0, m_score - 1);
            m_perfectCombo = 0;
        }

        // At most one star is gained per call, and the score must go strictly above the threshold:
        // with a threshold of 60, reaching 60 is not enough but 61 is.
        if(m_star < 6)
        {
            if(m_score > m_scoreGainStars[m_star])
            {
                m_star++;
                m_unlockedStar.SetStars(m_star);
                m_unlockedStar.gameObject.SetActive(true);
                // Cancelling first lets a quick second unlock restart the fade from the start. The
                // ping-pong runs the alpha 0 to 1 and back over about 2 seconds, then hides the
                // widget.
                LeanTween.cancel(m_unlockedStar.gameObject);
                LeanTween.value(m_unlockedStar.gameObject, 0.0f, 1f, 1f)
                    .setLoopPingPong(1)
                    .setOnUpdate((float v) => {
                        m_unlockedStar.SetAlpha(v);
                    })
                    .setOnComplete(() => {
                        m_unlockedStar.gameObject.SetActive(false);
                    });
            }
        }
        // The combo label appears from the second perfect in a row, and its animation restarts on
        // each one.
        if(m_perfectCombo > 1)
        {
            m_comboText.gameObject.GetComponent<Animation>().Stop();
            m_comboText.text = string.Format("COMBO x{0}", m_perfectCombo);
            m_comboText.gameObject.GetComponent<Animation>().Play();
        }

        m_statictises[idx]++;

        m_battleGameplayComponent.UpdateMyScore(m_score, false);
        UpdateStatictiseTexts();
    }

    public float musicTime
    {
        get
        {
            return m_musicTime;
        }
    }

    /// <summary>
    /// Once the run has ended this does nothing. Going to the background pauses through OnPause. On
    /// return only a battle resumes audio by itself; otherwise the player resumes from the menu.
    /// </summary>
    void OnApplicationPause(bool pauseStatus)
    {
        if(m_bEnded)
            return;
        if(pauseStatus)
        {
            OnPause();
        }
        else
        {
            if(LocalPlayerProfile.Instance.isOnlineBattle)
            {
                m_audioProcessor.audioSource.Play();
            }
        }
    }

    /// <summary>
    /// Returns the latest-starting active tile that is already over, meaning its end (time +
    /// height) is not after the clock or it is no longer tappable. Returns null when there is none.
    /// </summary>
    TileEntry GetLastTile()
    {
        int lastIdx = -1;
        for(int i = 0; i < m_activeTiles.Count; i++)
        {
            if(!m_activeTiles[i].gameObject.activeSelf)
                continue;
            if(m_activeTiles[i].time + m_activeTiles[i].height > m_musicTime && m_activeTiles[i].IsTapable)
                continue;
            if(lastIdx == -1 || m_activeTiles[lastIdx].time < m_activeTiles[i].time)
            {
                lastIdx = i;
            }
        }
        if(lastIdx == -1)
            return null;
        return m_activeTiles[lastIdx];
    }

    /// <summary>
    /// Considers only active, tappable tiles whose end has not passed. With lane -1 it returns the
    /// earliest of them.
    /// </summary>
    TileEntry GetNextTile(int lane)
    {
        int firstIdx = -1;
        int laneIdx = -1;
        for(int i = 0; i < m_activeTiles.Count; i++)
        {
            if(!m_activeTiles[i].gameObject.activeSelf)
                continue;
            if(!m_activeTiles[i].IsTapable)
                continue;
            if(m_activeTiles[i].time + m_activeTiles[i].height < m_musicTime)
                continue;

            if(firstIdx == -1 || m_activeTiles[firstIdx].time > m_activeTiles[i].time)
            {
                firstIdx = i;
            }
            if(m_activeTiles[i].GetLane() == lane)
            {
                if(laneIdx == -1 || m_activeTiles[laneIdx].time > m_activeTiles[i].time)
                {
                    laneIdx = i;
                }
            }
        }
        if(lane == -1)
        {
            if(firstIdx == -1)
                return null;
            return m_activeTiles[firstIdx];
        }

        if(laneIdx == -1)
            return null;
        // A lane's tile counts only if it is the earliest overall or starts within 0.01 s of it,
        // so chord tiles can be hit in any order but a later tile can't be hit before an earlier
        // one.
        if(laneIdx != firstIdx)
        {
            if(Mathf.Abs(m_activeTiles[laneIdx].time - m_activeTiles[firstIdx].time) < 0.01f)
                return m_activeTiles[laneIdx];
            return null;
        }
        else
        {
            return m_activeTiles[firstIdx];
        }
    }

    /// <summary>
    /// Entry point for each touch start; Update calls it while playing.
    /// </summary>
    public void OnTapDown(int touchId, Vector2 touchPos)
    {
        RectTransform rectTransform = m_mainCanvas.transform as RectTransform;
        Vector2 localPos;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, touchPos, m_mainCanvas.worldCamera, out localPos);
        // Lanes are quarters of the canvas width measured from its left edge: on a 1080-wide
        // canvas, x = -100 gives 440 / 270 = 1.63, so lane 1.
        int lane = (int)((localPos.x + rectTransform.rect.width / 2) / (rectTransform.rect.width / 4));
        TileEntry tile = GetNextTile(lane);
        // With nothing hittable in the tapped lane, a tap on the lane of a tile that just finished
        // is ignored.
        if(tile == null)
        {
            TileEntry lastTile = GetLastTile();
            if(lastTile != null && lastTile.GetLane() == lane)
            {
                return;
            }

            // After the first second, tapping an empty lane while the next tile is due within 0.01
            // s, or is already late, marks that lane with a ghost tile and ends the run.
            if(m_musicTime > 1f)
            {
                TileEntry nextTile = GetNextTile(-1);
                if(nextTile != null && nextTile.time - m_musicTime < 0.01f)
                {
                    m_ghostTiles[lane].SetInfo(nextTile.height, nextTile.time, lane);
                    Endgame(nextTile);
                }
            }
            return;
        }
        // Tiles more than 0.5 s ahead ignore the tap.
        if(tile.time - m_musicTime > 0.5f)
         return;

        // A finger id reused before its release replaces the old entry instead of making Add
        // throw.
        if(m_holdingTiles.ContainsKey(touchId))
        {
            m_holdingTiles.Remove(touchId);
        }
        m_holdingTiles.Add(touchId, tile);

        // The tap's vertical position on the canvas is turned into a time offset added to the
        // audio position passed to the tile.
        float offset = (localPos.y + (rectTransform.rect.height / 2f - 250f)) / 960f;
        tile.OnTapDown(m_audioProcessor.audioSource.time + offset);
    }

    void Finish()
    {
        Main.Instance.LoadScene("Result");
    }

    /// <summary>
    /// The first call records the score and star for the result scene and for daily quests (skipped
    /// for ads music), sets m_bEnded and pauses audio. Later calls change nothing but the combo.
    /// lastTile may be null.
    /// </summary>
    public void Endgame(TileEntry lastTile)
    {
        m_perfectCombo = 0;
        if(IsGodMode)
        {
            m_score++;
            UpdateStatictiseTexts();
            m_battleGameplayComponent.UpdateMyScore(m_score, false);
            lastTile.gameObject.SetActive(false);

            LocalPlayerProfile.Instance.isPlayingAdsMusic = false;
            return;
        }
        if(m_bEnded)
            return;
        if(!LocalPlayerProfile.Instance.isPlayingAdsMusic)
        {
            LocalPlayerProfile.Instance.lastScore = m_score;
            LocalPlayerProfile.Instance.lastStar = m_star;

            LocalPlayerProfile.Instance.IncDailyQuestProcess("SCORE", m_score);
            LocalPlayerProfile.Instance.IncDailyQuestProcess("STAR_SONG", m_star);
        }

        m_bEnded = true;
        m_endDelay = 0;
        m_battleGameplayComponent.UpdateMyScore(m_score, true);

        // The clock slides back to the given tile's start. Tiles under 0.5 s count as 0.5, so a
        // 0.3 s tile gives speed 2.
        m_rollbackTime = m_musicTime;
        if(lastTile != null)
        {
            m_rollbackTime = lastTile.time;
            m_rollbackSpeed = (lastTile.height < 0.5f ? 0.5f : lastTile.height) * 4;
        }
        m_audioProcessor.audioSource.Pause();
    }

    public void OnTapUp(int touchId)
    {
        if(m_holdingTiles.ContainsKey(touchId))
        {
            if(m_holdingTiles[touchId].gameObject.activeSelf)
            {
                m_holdingTiles[touchId].OnTapUp();
            }

            m_holdingTiles.Remove(touchId);
        }
    }

    public bool IsPlaying
    {
        get
        {
            return (!m_bEnded && !m_bPausing);
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Nothing runs until the audio processor has a clip.
        if(m_audioProcessor.audioSource.clip == null)
            return;
        // The countdown waits while the pause menu is open.
        if(m_bCountdownStart && m_bPausing && (m_ingameMenu == null || !m_ingameMenu.gameObject.activeSelf))
        {
            m_battleStartCountdown -= Time.deltaTime;
            if(m_battleStartCountdown <= 0)
            {
                m_battleStartCountdown = 0;
                OnPlayButtonClicked();
                m_battleCountdownText.gameObject.SetActive(false);
                m_bCountdownStart = false;
            }
            // Shown digits round up: 2.15 seconds left shows 3.
            m_battleCountdownText.text = ((int)(m_battleStartCountdown + 0.9f)).ToString();
        }
        //Delay effect
        if(m_bEnded && m_endDelay < 1f)
        {
            // The delay grows at half real time, so it lasts 2 real seconds. After 0.6 s the clock
            // eases toward the rollback time: at 60 fps with speed 2, each frame covers about 8%
            // of the remaining gap.
            float deltaDelay = Time.deltaTime * 0.5f;
            m_endDelay += deltaDelay;
            if(m_endDelay > 0.3f)
            {
                m_musicTime = Mathf.Lerp(m_musicTime, m_rollbackTime, deltaDelay * m_rollbackSpeed * 5f);
            }
            if(m_endDelay >= 1f)
            {
                // Ghost tiles are cleared before any scene change or respawn offer.
                for(int j = 0; j < 4; j++)
                {
                    m_ghostTiles[j].SetInfo(0, 0, j);
                }

                // Battles never offer a respawn; ads music always returns to the main menu.
                if(LocalPlayerProfile.Instance.isOnlineBattle)
                {
                    if(LocalPlayerProfile.Instance.isPlayingAdsMusic)
                    {
                        LocalPlayerProfile.Instance.isPlayingAdsMusic = false;
                        Main.Instance.LoadScene("MainMenu");
                    }
                    else
                    {
                        Main.Instance.LoadScene("ResultBattle");
                    }

                    return;
                }
                else if(m_respawnCost > 16)
                {

                    if(LocalPlayerProfile.Instance.isPlayingAdsMusic)
                    {
                        LocalPlayerProfile.Instance.isPlayingAdsMusic = false;
                        Main.Instance.LoadScene("MainMenu");
                    }
                    else
                    {
                        Main.Instance.LoadScene("Result");
                    }
                    return;
                }
                // The popup is shown with the current cost, and the cost is then doubled for the
                // next offer.
                RespawnPopup respawnPopup = UIHelper.Instance.New<RespawnPopup>(transform);
                if(respawnPopup != null)
                {
                    // Finds the first threshold not yet reached and how many points it needs. With
                    // every threshold passed, star stays 6 and nextStars 0.
                    int nextStars = 0;
                    int star = 6;
                    for(int i = 0; i < m_scoreGainStars.Count; i++)
                    {
                        if(m_score < m_scoreGainStars[i])
                        {
                            star = i;
                            nextStars = m_scoreGainStars[i] - m_score;
                            break;
                        }
                    }
                    respawnPopup.Show(star, nextStars, m_respawnCost, () => {

                        m_bEnded = false;
                        // Continuing rewinds clock and audio by 2 seconds (never below 0) and
                        // clears m_bEnded, but play waits for the play button because
                        // RandomPlayPosition sets m_bPausing.
                        m_musicTime = Mathf.Max(0, m_musicTime - 2f);
                        m_audioProcessor.audioSource.time = m_musicTime;

                        RandomPlayPosition();
                    }, () => {
                        if(LocalPlayerProfile.Instance.isPlayingAdsMusic)
                        {
                            LocalPlayerProfile.Instance.isPlayingAdsMusic = false;
                            Main.Instance.LoadScene("MainMenu");
                        }
                        else
                        {
                            Main.Instance.LoadScene("Result");
                        }
                    });
                    m_respawnCost *= 2;
                }
            }
        }
        if(!IsPlaying)
            return;

        // Only touch starts and ends are handled, and both go through the public tap methods.
        int count = Input.touchCount;
        if(count > 0)
        {
            for(int i = 0; i < count; i++)
            {
                Touch touch = Input.GetTouch(i);
                if(touch.phase == TouchPhase.Began)
                {
                    OnTapDown(touch.fingerId, touch.position);
                }
                else if(touch.phase == TouchPhase.Ended)
                {
                    OnTapUp(touch.fingerId);
                }
            }
        }

        float pitch = m_audioProcessor.audioSource.pitch;
        // Once the clip has stopped while play goes on, the clock keeps running so the last tiles
        // can pass, and the next loop starts when no tile is still active.
        if(!m_audioProcessor.audioSource.isPlaying)
        {
            m_musicTime += Time.deltaTime * pitch;
            bool bFinishMajor = true;
            for(int i = 0; i < m_activeTiles.Count; i++)
            {
                if(m_activeTiles[i].gameObject.activeSelf)
                {
                    bFinishMajor = false;
                    break;
                }
            }
            if(bFinishMajor)
            {
                NextLoop();
            }
        }
        else
        {
            float deltaTime = Time.deltaTime * pitch;
            m_musicTime += deltaTime;

            // The clock never jumps to the audio time. When it lags by more than 0.1 s it gets an
            // extra step of at most 10% of the frame's step, and a clock that runs ahead is left
            // alone.
            if(m_musicTime + 0.1f < m_audioProcessor.audioSource.time)
            {
                m_musicTime += Mathf.Min(0.1f, deltaTime * 0.1f);
            }
        }

        // Shown as minutes, seconds and hundredths: 75.37 shows 01:15.37.
        m_timeText.text = string.Format("{0:D2}:{1:D2}.{2:D2}",
            (int)m_musicTime / 60, (int)m_musicTime % 60, (int)(m_musicTime * 100f) % 100);
    }

    /// <summary>
    /// Toggles audio only; m_bPausing and the clock are left unchanged.
    /// </summary>
    public void OnPlay()
    {
        if(m_audioProcessor.audioSource.isPlaying)
        {
            m_audioProcessor.audioSource.Pause();
        }
        else
        {
            m_audioProcessor.audioSource.Play();
        }
    }

    /// <summary>
    /// Rewinds clock and audio to 0 and resets only hidden tiles. Hit counts are cleared but the
    /// score is kept.
    /// </summary>
    public void OnReplay()
    {
        m_audioProcessor.audioSource.time = 0;
        m_musicTime = m_audioProcessor.audioSource.time;
        m_audioProcessor.audioSource.Play();
        for(int i = 0; i < m_activeTiles.Count; i++)
        {
            if(!m_activeTiles[i].gameObject.activeSelf)
            {
                m_activeTiles[i].Reset();
            }
        }
        for(int i = 0; i < 3; ++i)
            m_statictises[i] = 0;
        UpdateStatictiseTexts();
    }

    public void OnMid()
    {
        // Jumps halfway from the current position to the clip's end: at 20 s of a 100 s clip it
        // goes to 60 s. Tiles up to that point are hidden and later hidden ones are reset.
        float mid = (m_audioProcessor.audioSource.time + m_audioProcessor.audioSource.clip.length) / 2;
        m_audioProcessor.audioSource.time = mid;
        m_musicTime = m_audioProcessor.audioSource.time;
        m_audioProcessor.audioSource.Play();

        for(int i = 0; i < m_activeTiles.Count; i++)
        {
            if(m_activeTiles[i].time > mid)
            {
                if(!m_activeTiles[i].gameObject.activeSelf)
                {
                    m_activeTiles[i].Reset();
                }
            }
            else
            {
                m_activeTiles[i].gameObject.SetActive(false);
            }
        }
        for(int i = 0; i < 3; ++i)
            m_statictises[i] = 0;
        UpdateStatictiseTexts();
    }

    /// <summary>
    /// The menu's resume callback. In a battle it leaves for the battle results. Otherwise it
    /// restarts audio only if the run is still going, is paused, and no countdown is pending.
    /// </summary>
    public void OnResume()
    {
        if(LocalPlayerProfile.Instance.isOnlineBattle)
        {
            Main.Instance.LoadScene("ResultBattle");
            return;
        }
        // During a countdown play starts when the countdown ends.
        if(!m_bEnded && m_bPausing && !m_bCountdownStart)
        {
            m_bPausing = false;
            m_audioProcessor.audioSource.Play();
        }
    }

    /// <summary>
    /// In a battle only the audio pauses and no menu opens. Otherwise the menu is created on first
    /// use under this view's parent and reused, with OnResume as its callback.
    /// </summary>
    public void OnPause()
    {
        if(LocalPlayerProfile.Instance.isOnlineBattle)
        {
            m_audioProcessor.audioSource.Pause();
            return;
        }

        m_bPausing = true;
        m_audioProcessor.audioSource.Pause();

        if(m_ingameMenu == null)
        {
            m_ingameMenu = UIHelper.Instance.New<IngameMenu>(transform.parent);
        }
        m_ingameMenu.Show(()=> {
            OnResume();
        });
    }

    private void OnEnable()
    {

    }

    private void OnDisable()
    {
        
    }
}
