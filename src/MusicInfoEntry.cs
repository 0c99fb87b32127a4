/*
 * Fills one row of the song list from a song's JSON: index, name, HOT/NEW tag, lock or price
 * state, stars and like state. It also routes the play button to MainmenuView.OnSelectedMusic.
 * Rows come from a pool in SongPanel, so SetInfo resets every toggled element and listener before
 * it applies the new song. IsFresh and IsReplay report which play marker SetInfo turned on.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class MusicInfoEntry : MonoBehaviour
{
	[SerializeField]
	private TextMeshProUGUI	m_indexText;
	[SerializeField]
	private TextMeshProUGUI	m_nameText;
	[SerializeField]
	private TextMeshProUGUI	m_typeText;
	[SerializeField]
	private TextMeshProUGUI	m_unlockText;
	[SerializeField]
	private TextMeshProUGUI	m_rubyPriceText;
	public Button			playButton { get { return m_playButton; } }
	[SerializeField]
	private Button			m_playButton;
	[SerializeField]
	private GameObject		m_likeOn;

	[SerializeField]
	private GameObject		m_playGO;
	[SerializeField]
	private GameObject		m_replayGO;
	[SerializeField]
	private GameObject		m_adsplayGO;
    [SerializeField]
	private GameObject		m_lvLockedGO;

	/// <summary>
	/// Holds the song last given to SetInfo, which is the one the play listener passes on.
	/// </summary>
	private JObject			m_jMusic = null;

    [SerializeField]
    private StarsWidget     m_starsWidget = null;
   
    void Start()
	{

	}

	public void SetInfo(int idx, JObject jMusic)
	{
		// Reset first, because a reused row may still show the previous song's lock, price or play
		// marker.
		m_playGO.SetActive(false);
		m_replayGO.SetActive(false);
		m_adsplayGO.SetActive(false);
		m_lvLockedGO.SetActive(false);
		m_rubyPriceText.transform.parent.gameObject.SetActive(false);
		m_jMusic = jMusic;

		// The shown number is 1-based: idx 0 displays as 1.
		m_indexText.text = (idx + 1).ToString();
		string name = JsonHelper.GetString(jMusic, "Name", String.Empty);
		m_nameText.text = name;
		string typeSong = JsonHelper.GetString(jMusic, "TypeSong", String.Empty);
		if (typeSong == "HOT")
		{
			m_typeText.text = typeSong;
			m_typeText.color = Color.red;
		}
		else if (typeSong == "NEW")
		{
			m_typeText.text = typeSong;
			m_typeText.color = Color.green;
		}
		else
		{
			m_typeText.text = String.Empty;
		}
		int levelUnlock = JsonHelper.GetInt(jMusic, "LevelUnlock", -1);
		int priceRuby = JsonHelper.GetInt(jMusic, "PriceRuby", -1);
        
		int stars = 0;
        PlayHistory ph = LocalPlayerProfile.Instance.GetPlayHistory(name);
        if(ph != null)
        {
            stars = ph.m_star;
        }

		// Uses the same lock and price rules as MainmenuView.OnSelectedMusic, so the row shows
		// what a tap will do. The row is greyed with "Unlock at level N", greyed with the gem
		// price, or playable with Play or Replay depending on play history.
		if (levelUnlock > 0 && levelUnlock > LocalPlayerProfile.Instance.level + 1)
		{
			m_unlockText.text = String.Format("Unlock at level {0}", levelUnlock);
			m_lvLockedGO.SetActive(true);
			m_playButton.image.color = new Color(0.8f, 0.8f, 0.8f);
			m_playButton.transition = Selectable.Transition.None;
		}
		else if (!LocalPlayerProfile.Instance.IsPremium && priceRuby > 0 && !LocalPlayerProfile.Instance.IsOwnedMusic(name))
		{
			m_rubyPriceText.text = String.Format("x{0}", priceRuby);
			m_rubyPriceText.transform.parent.gameObject.SetActive(true);
			m_unlockText.text = String.Empty;
			m_lvLockedGO.SetActive(true);
			m_playButton.image.color = new Color(0.8f, 0.8f, 0.8f);
			m_playButton.transition = Selectable.Transition.None;
		}
		else
		{
			m_playButton.image.color = Color.white;
			m_playButton.transition = Selectable.Transition.ColorTint;
			m_unlockText.text = "Play";
			if (ph == null)
			{
				m_playGO.SetActive(true);
			}
			else
			{
			    m_replayGO.SetActive(true);
			}
		}

        m_starsWidget.SetStars(stars);

		// Old listeners are removed so a reused row does not also fire for its previous song.
		m_playButton.onClick.RemoveAllListeners();
		m_playButton.onClick.AddListener(delegate() {
			// The menu is looked up when the button is clicked rather than held by the row.
			MainmenuView mainMenu = GameObject.FindObjectOfType<MainmenuView>();
			if (mainMenu != null)
			{
				mainMenu.OnSelectedMusic(this.m_jMusic);
			}
		});
		m_likeOn.SetActive(LocalPlayerProfile.Instance.IsLikedMusic(name));
	}

	public bool IsFresh()
    {
		return m_playGO.activeSelf;
	}

	public bool IsReplay()
    {
		return m_replayGO.activeSelf;
	}

	public void OnLikeButtonClicked()
	{
		// Toggles the like by the displayed name, which SetInfo took from the song's Name field,
		// and shows the state that OnLikeMusic returns.
		m_likeOn.SetActive(LocalPlayerProfile.Instance.OnLikeMusic(m_nameText.text));
	}

	void Update()
	{

	}
}
