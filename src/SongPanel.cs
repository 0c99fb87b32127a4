/*
 * Lists songs by category tab. Start sorts the configured songs once and selects tab 0. Each tab
 * switch recycles all pooled rows, then creates a MusicInfoEntry for each song that belongs to
 * that tab. The favorites tab lists liked songs of any category instead.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TMPro;

public class SongPanel : MonoBehaviour
{
	[SerializeField]
	private GameObjectPool			m_musicEntryPools = null;
	[SerializeField]
	private Transform				m_musicEntryHolder = null;
	[SerializeField]
	private Button[]				m_tabButtons = null;
    [SerializeField]
    private TextMeshProUGUI[]       m_tabTexts = null;
    private JArray					m_jSortedMusics = null;

    void Start()
	{			
		// Clears any pending song so that MainmenuView.Update has nothing to start when this panel
		// comes up.
		LocalPlayerProfile.Instance.playingJMusic = null;
		// Asign callbacks
		JArray jMusics = GameConfigManager.Instance.jMusics;
		m_jSortedMusics = Utils.SortJMusics(jMusics);
		for (int i = 0; i < m_tabButtons.Length; ++i)
		{
			int tab = i;
			m_tabButtons[i].onClick.AddListener(() => { OnSelectTab(tab); } );
		}
		OnSelectTab(0);
	}

	private void OnSelectTab(int tab)
	{
		// Re recycle
		m_musicEntryPools.ClearAll();

		for (int i = 0; i < m_tabButtons.Length; i++)
		{
			m_tabButtons[i].interactable = (i != tab);
            m_tabTexts[i].color = i == tab ? Color.white : Color.black;
		}

		// Create new
		int idx = 0;
		for (int i = 0; i < m_jSortedMusics.Count; i++)
		{
			JObject jMusic = m_jSortedMusics[i] as JObject;
			// Category in the data is 1-based while tabs are 0-based, so Category 2 shows under
			// tab 1. A missing Category gives -1, which matches no tab.
			int category = JsonHelper.GetInt(jMusic, "Category", 0) - 1;
			// favorites
			if (tab == (int)TypeMusicEntry.FAVORITES)
			{
				string name = JsonHelper.GetString(jMusic, "Name", String.Empty);
				if (!LocalPlayerProfile.Instance.IsLikedMusic(name))
				{
					continue;
				}
			}
			// other
			else if (category != tab)
			{
				continue;
			}

			MusicInfoEntry musicEntry = m_musicEntryPools.New<MusicInfoEntry>(m_musicEntryHolder);
			musicEntry.SetInfo(idx, jMusic);
			// idx counts only the rows shown, so numbering runs 1, 2, 3 within each tab.
			++idx;
		}
	}

	void Update()
	{
	}
}
