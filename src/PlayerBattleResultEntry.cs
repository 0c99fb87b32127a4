/*
 * Displays one player's row in the battle results. SetInfo fills the name and score from the
 * player's JSON, then SetRank sets the place, the reward marker and the score colour.
 */
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PlayerBattleResultEntry : MonoBehaviour
{
	[SerializeField] private TextMeshProUGUI m_nameText;
	[SerializeField] private TextMeshProUGUI m_scoreText;
	[SerializeField] private TextMeshProUGUI m_rankText;
	[SerializeField] private RawImage m_avatarText;
	[SerializeField] private GameObject m_rewardGO;

	private void Start()
	{
	}

	public void SetInfo(JObject jPlayer)
	{
		// Shows the raw player id, replaced by "You" when it matches the local online id.
		string displayName = JsonHelper.GetString(jPlayer, "id", string.Empty);
		if (displayName == OnlinePlayerProfile.Instance.dataInfo.m_onlineId)
			displayName = "You";

		m_nameText.text = displayName;

		int score = JsonHelper.GetInt(jPlayer, "score", 0);
		m_scoreText.text = score.ToString();
	}

	public void SetRank(int rank, bool bFinal)
	{
		// Rank is zero-based, so rank 0 is shown as 1.
		m_rankText.text = (rank + 1).ToString();
		m_rewardGO.SetActive(bFinal && rank == 0);
		// The score stays yellow until the rank is final, then takes the name text's colour.
		m_scoreText.color = bFinal ? m_nameText.color : Color.yellow;
	}

	private void Update()
	{
	}
}
