/*
 * Drives the main menu. Start creates the home, song, mode and option panels, the top bar and a
 * hidden leaderboard, wires the tab buttons, signs in, and starts background music: it reuses
 * LocalPlayerProfile.playingClip if one is set, otherwise it picks a playable song to load. Song
 * choice flows through shared profile state. OnSelectedMusic (called by song rows) or
 * autoPlayJMusic leads to playingJMusic being set, and Update polls that field each frame to load
 * the song's audio and switch to the Gameplay scene. m_bPreparingToPlay keeps that load from
 * starting twice, and the back key toggles a quit prompt while the view is enabled.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class MainmenuView : MonoBehaviour
{
	[SerializeField]
	private GameObject	m_bodyContainer = null;

	/// <summary>
	/// Indexed by PanelTabs. OnSelectTab uses the same index for m_tabButtons, so the order of the
	/// buttons in the inspector must match the enum order.
	/// </summary>
	private RectTransform[]	m_panels = new RectTransform[(int)PanelTabs.MAX];

	[SerializeField]
	private Button[]	m_tabButtons = null;

	[SerializeField]
	private AudioSource m_audioSource = null;

	private TopbarController	m_topbarController = null;
	private CommonPopup			m_commonPopup = null;

	/// <summary>
	/// Set when Update starts loading a song so that later frames don't start a second load. Only
	/// the download-failure path clears it again.
	/// </summary>
	private bool				m_bPreparingToPlay = false;

	private void Start()
	{
		Application.targetFrameRate = 60;
		// Add panels
		m_panels[(int)PanelTabs.HOME] = UIHelper.Instance.New<HomePanel>(m_bodyContainer.transform).gameObject.GetComponent<RectTransform>();
		m_panels[(int)PanelTabs.SONG] = UIHelper.Instance.New<SongPanel>(m_bodyContainer.transform).gameObject.GetComponent<RectTransform>();
		m_panels[(int)PanelTabs.MODE] = UIHelper.Instance.New<ModePanel>(m_bodyContainer.transform).gameObject.GetComponent<RectTransform>();
		m_panels[(int)PanelTabs.OPTION] = UIHelper.Instance.New<OptionPanel>(m_bodyContainer.transform).gameObject.GetComponent<RectTransform>();

		// Top bar
		m_topbarController = UIHelper.Instance.New<TopbarController>(transform);
		m_topbarController.Init();
		var leaderboard = UIHelper.Instance.New<FBLeaderboard>(transform);
		leaderboard.gameObject.name = "FBLeaderboard";
		leaderboard.Hide();

		// Tabs
		for (int i = 0; i < m_tabButtons.Length; ++i)
		{
			// Copy of i for the closure. Capturing i directly would make every listener see the
			// loop's final value.
			int tab = i;
			m_tabButtons[i].onClick.AddListener(() => { OnSelectTab(tab); } );
		}

		// Show
		Show();

		// Login FB
		OnlinePlayerProfile.Instance.SigninAnonymous();

        // load music
        if(LocalPlayerProfile.Instance.playingClip == null)
        {
			// load music for demo
            List<int> selecting = new List<int>();
            // The demo pick walks the sorted list from the end. It keeps songs that are within the
            // level limit, owned if priced, and already played, plus the first song even if it was
            // never played. selecting therefore holds indices in descending order.
            JArray jMusics = GameConfigManager.Instance.jMusics;
            JArray jSortedMusics = Utils.SortJMusics(jMusics);
            // Add all correct fresh
            for(int i = jSortedMusics.Count - 1; i >= 0; i--)
            {
                JObject jMusic = jSortedMusics[i] as JObject;
                int levelUnlock = JsonHelper.GetInt(jMusic, "LevelUnlock", -1);
                int priceRuby = JsonHelper.GetInt(jMusic, "PriceRuby", -1);
                string name = JsonHelper.GetString(jMusic, "Name", String.Empty);
                PlayHistory ph = LocalPlayerProfile.Instance.GetPlayHistory(name);
                // A song is level-locked when its unlock level is above the player's level plus
                // one. At level 3, LevelUnlock 4 passes and 5 is skipped. Values of 0 or below
                // mean no lock.
                if (levelUnlock > 0 && levelUnlock > LocalPlayerProfile.Instance.level + 1)
                {
                    continue;
                }
                // In this pass a priced song must already be owned; premium status is not checked
                // here.
                if (priceRuby > 0 && !LocalPlayerProfile.Instance.IsOwnedMusic(name))
                {
                    continue;
                }
                if (ph == null)
                {
                        if (i == 0)
                        {
                            selecting.Add(i);
                        }
                }
                else
                {
                    selecting.Add(i);
                }
            }
            // Load
            if (selecting.Count > 0)
            {
                // One loading layer covers the whole search. It is parented to this view's parent
                // so it sits over the menu.
                LoadingLayer loadingLayer = UIHelper.Instance.New<LoadingLayer>(transform.parent);
                loadingLayer.Show();
                // Tries candidates in order and stops at the first that can load: a bundled song
                // (IsLocal nonzero) from initpack, or else one whose ogg is already downloaded.
                // Songs that would need a download are passed over.
                for (int i = 0; i < selecting.Count; i++)
                {
                    JObject jMusic = jSortedMusics[selecting[i]] as JObject;
                    string localeName = JsonHelper.GetString(jMusic, "LocaseName", String.Empty);
                    int isLocal = JsonHelper.GetInt(jMusic, "IsLocal", 0);
                    if (isLocal != 0)
                    {
                        loadingLayer.UpdateProcessStep(0, 1);
                        AssetBundleManager.Instance.LoadMusicFromAssets("initpack/" + localeName, (clip) =>
                        {
                            LocalPlayerProfile.Instance.playingClip = clip;
                            loadingLayer.UpdateProcessStep(1, 1);
                            // The loading layer is destroyed inside these callbacks, or below when no
                            // candidate can load.
                            GameObject.DestroyObject(loadingLayer.gameObject);
                            // The clip is kept in the profile, so a later Start of this view takes
                            // the else branch and reuses it instead of searching again.
                            m_audioSource.clip = LocalPlayerProfile.Instance.playingClip;
                            m_audioSource.Play();
                        });
                        break;
                    }
                    string mp3Url = String.Format("{0}/{1}.ogg", GameDefines.DATA_SERVER, localeName);
                    if (AssetBundleManager.Instance.IsDownloadedFile(mp3Url))
                    {
                        AssetBundleManager.Instance.LoadMusicFromFile(mp3Url, (clip) =>
                        {
                            loadingLayer.UpdateProcessStep(1, 1);
                            LocalPlayerProfile.Instance.playingClip = clip;
                            GameObject.DestroyObject(loadingLayer.gameObject);
                            m_audioSource.clip = LocalPlayerProfile.Instance.playingClip;
                            m_audioSource.Play();
                        });
                        break;
                    }
                    // Reaching the last candidate without a break means nothing was loadable, so
                    // no music starts.
                    if (i == selecting.Count - 1)
                    {
                        GameObject.DestroyObject(loadingLayer.gameObject);
                    }
                }
            }
        }
		else
        {
            // Replays the clip kept from an earlier visit without loading it again.
            m_audioSource.clip = LocalPlayerProfile.Instance.playingClip;
            m_audioSource.Play();
        }
		// Init
		FBLeaderboard.IsSong = false;
		IAPManager.Instance.Init();
	}
	
	void Awake()
	{
	}

	public void Show()
	{
		gameObject.SetActive(true);
		// Clearing playingJMusic keeps Update from at once starting a song left over from before.
		LocalPlayerProfile.Instance.playingJMusic = null;
		OnSelectTab((int)PanelTabs.HOME);
	}

	/// <summary>
	/// Shows a panel by moving the other panels 1000 units to the right instead of deactivating
	/// them, so their objects stay active. The chosen tab's button becomes non-interactable. With
	/// tab 1 chosen, panel 1 sits at (0,0) and panels 0, 2 and 3 sit at x=1000.
	/// </summary>
	public void OnSelectTab(int tab)
	{
		for (int i = 0; i < m_tabButtons.Length; ++i)
		{
			m_tabButtons[i].interactable = (i != tab);
			// Select tab
			if (m_panels[i])
			{
				if (i == tab)
				{
					m_panels[i].anchoredPosition = Vector3.zero;
				}
				else
				{
					m_panels[i].anchoredPosition = new Vector3(1000.0f, 0.0f, 0.0f);
				}       
			}
		}
	}

	/// <summary>
	/// Rules in order: level lock, then gem price for unowned songs unless premium, then a coin charge. Setting
	/// playingJMusic is what makes Update start the play.
	/// </summary>
	public void OnSelectedMusic(JObject jMusic)
	{
		int levelUnlock = JsonHelper.GetInt(jMusic, "LevelUnlock", -1);
		int priceRuby = JsonHelper.GetInt(jMusic, "PriceRuby", -1);
		string name = JsonHelper.GetString(jMusic, "Name", String.Empty);
		if (levelUnlock > 0 && levelUnlock > LocalPlayerProfile.Instance.level + 1)
        {
			CommonPopup popup = UIHelper.Instance.New<CommonPopup>(transform);
            if(popup != null)
            {
				popup.ShowOkPopup(String.Empty, String.Format("Not reach level {0} yet!", levelUnlock), null);
            }
        }
		else if (!LocalPlayerProfile.Instance.IsPremium && priceRuby > 0 && !LocalPlayerProfile.Instance.IsOwnedMusic(name))
		{
			// A successful gem payment starts the song at once and skips the coin charge below.
			if (LocalPlayerProfile.Instance.PayRubyToOwnMusic(name, priceRuby))
			{
				LocalPlayerProfile.Instance.playingJMusic = jMusic;
				return;
			}

			AdsPopup popup = UIHelper.Instance.New<AdsPopup>(transform);
			if (popup != null)
			{
				// The first callback leads to the top bar's gem purchase. The last one sets
				// isPlayingAdsMusic, stores the current Unix time in lastRewardAds and queues the
				// song, and charges neither gems nor coins.
				popup.ShowOkCancelPopup("NEED MORE DIAMOND", "Buy now or watch an Ads video to try this song",
					() => {
						m_topbarController.OnRubyTapped();
					},
					null,
					() => {
						LocalPlayerProfile.Instance.isPlayingAdsMusic = true;
						LocalPlayerProfile.Instance.lastRewardAds = Utils.ToUnixTime(DateTime.UtcNow);
						LocalPlayerProfile.Instance.playingJMusic = jMusic;
						Debug.Log("MARLO - TRY A SONG 1");
					});
			}
		}
		else if (LocalPlayerProfile.Instance.PayCoinToPlayMusic())
        {
			LocalPlayerProfile.Instance.playingJMusic = jMusic;
		}
		else
		{
			// The coin charge failed. The player gets the same choice as for gems, but the
			// purchase path goes to the top bar's coin purchase.
			AdsPopup popup = UIHelper.Instance.New<AdsPopup>(transform);
			if (popup != null)
			{ 
				popup.ShowOkCancelPopup("NEED MORE LIFE", "Buy now or watch an Ads video to try this song",
					() => {
						m_topbarController.OnCoinTapped();
					},
					null,
					() => {
						LocalPlayerProfile.Instance.isPlayingAdsMusic = true;
						LocalPlayerProfile.Instance.lastRewardAds = Utils.ToUnixTime(DateTime.UtcNow);
						LocalPlayerProfile.Instance.playingJMusic = jMusic;
						Debug.Log("MARLO - TRY A SONG 2");
					});
			}
		}
	}

	/// <summary>
	/// The back key toggles the quit prompt: the first press creates it and a second press destroys
	/// it. Once the popup is destroyed, Unity's overloaded == null reports true, so the next press
	/// builds a new prompt.
	/// </summary>
	void BackkeyEvent()
	{
		if (m_commonPopup == null)
		{
			m_commonPopup = UIHelper.Instance.New<CommonPopup>(transform);
			m_commonPopup.ShowOkCancelPopup("Confirm", "Do you want to quit?",
				() => {
					Application.Quit();
				});
		}
		else
		{
			// Remove
			GameObject.DestroyObject(m_commonPopup.gameObject);
		}
	}

	/// <summary>
	/// Polls shared profile state each frame. autoPlayJMusic, set elsewhere, goes through the same
	/// rules as a tap and is then cleared. If it set playingJMusic, the load starts in this same
	/// frame.
	/// </summary>
	void Update()
	{
		if (!m_bPreparingToPlay)
		{
			if(LocalPlayerProfile.Instance.autoPlayJMusic != null)
			{
				OnSelectedMusic(LocalPlayerProfile.Instance.autoPlayJMusic);
				LocalPlayerProfile.Instance.autoPlayJMusic = null;
			}
			
			if (LocalPlayerProfile.Instance.playingJMusic != null)
			{
				// bundle music
				m_bPreparingToPlay = true;
				// On success m_bPreparingToPlay stays set; only the download-failure path below
				// clears it.
				LoadingLayer loadingLayer = UIHelper.Instance.New<LoadingLayer>(transform.parent);
				loadingLayer.Show();
				LocalPlayerProfile.Instance.isOnlineBattle = false;

				JObject jMusic = LocalPlayerProfile.Instance.playingJMusic;
				string localeName = JsonHelper.GetString(jMusic, "LocaseName", String.Empty);
				int isLocal = JsonHelper.GetInt(jMusic, "IsLocal", 0);
				// A bundled song needs only its audio clip, so progress goes from 0/1 to 1/1
				// before Gameplay loads.
				if (isLocal != 0)
				{
					loadingLayer.UpdateProcessStep(0, 1);
					AssetBundleManager.Instance.LoadMusicFromAssets("initpack/" + localeName, (clip) =>
					{
						LocalPlayerProfile.Instance.playingClip = clip;
						loadingLayer.UpdateProcessStep(1, 1);
						Main.Instance.LoadScene("Gameplay", null);
					});
				}
				else
				{
					// A downloaded song needs both the ogg and the mid file. Progress counts in
					// thirds: one third per finished download, and the last third once the clip is
					// loaded.
					loadingLayer.UpdateProcessStep(0, 3);
					int numDownloaded = 0;
					string mp3Url = String.Format("{0}/{1}.ogg", GameDefines.DATA_SERVER, localeName);
					string midUrl = String.Format("{0}/{1}.mid", GameDefines.DATA_SERVER, localeName);
					// Both CRC values default to 0 when the field is absent and are passed to
					// DownloadFile with their URLs.
					long crcOgg = JsonHelper.GetLong(jMusic, "CrcOgg", 0);

					long crcMid = JsonHelper.GetLong(jMusic, "CrcMid", 0);
					// Both downloads share this callback. numDownloaded is captured by the
					// closure, so the second call (count 2) checks that both files exist and goes
					// on; success is judged by IsDownloadedFile, not by the callback.
					Action callback = delegate ()
					{
						numDownloaded++;
						loadingLayer.UpdateProcessStep(numDownloaded, 3);
						if (numDownloaded == 2)
						{
							if (AssetBundleManager.Instance.IsDownloadedFile(midUrl)
								&& AssetBundleManager.Instance.IsDownloadedFile(mp3Url))
							{
								AssetBundleManager.Instance.LoadMusicFromFile(mp3Url, (clip) =>
								{
									loadingLayer.UpdateProcessStep(3, 3);
									LocalPlayerProfile.Instance.playingClip = clip;
									Main.Instance.LoadScene("Gameplay", null);
								});
							}
							else
							{
								// Stop play
								LocalPlayerProfile.Instance.playingJMusic = null;
								// Clearing both flags lets a later selection start a fresh load.
								m_bPreparingToPlay = false;
								loadingLayer.Hide();

								// Show Popup
								CommonPopup popupConfirm = UIHelper.Instance.New<CommonPopup>(transform);
								if (popupConfirm != null)
								{
									popupConfirm.ShowOkPopup("ERROR", "Cannot download music!", null);
								}
							}
						}
					};
					AssetBundleManager.Instance.DownloadFile(mp3Url, crcOgg, callback, false);
					AssetBundleManager.Instance.DownloadFile(midUrl, crcMid, callback, false);
				}
			}
        }
	}

	void OnEnable()
	{
		// The handler is registered only while the view is enabled. OnDisable removes it, so a
		// hidden menu does not react to the back key.
		GameConfigManager.Instance.AddBackkeyEvent(BackkeyEvent);
	}

	void OnDisable()
	{
		GameConfigManager.Instance.RemoveBackkeyEvent(BackkeyEvent);
	}
}
