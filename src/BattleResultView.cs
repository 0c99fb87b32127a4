/*
 * Shows up to four players' results for an online battle and keeps them current by polling the
 * server. Update posts to the battle score endpoint every three seconds. OnServerStatusCallback
 * stores the returned data in LocalPlayerProfile.lastBattleStatus, and OnBattleStatusChanged
 * rebuilds the entries from that stored status. Start runs the same rebuild once from whatever
 * status is already cached. The local player's win reward is granted at most once per view,
 * guarded by m_gotReward.
 */
using Newtonsoft.Json.Linq;
using UnityEngine;

public class BattleResultView : MonoBehaviour
{
	/// <summary>
	/// Entries are indexed like the server's players array, so there must be at least as many as
	/// the players shown, up to four.
	/// </summary>
	[SerializeField] private PlayerBattleResultEntry[] m_playerBattleResults;
	/// <summary>
	/// Stays empty until the first status arrives; once set, it is kept even if later statuses
	/// carry another id.
	/// </summary>
	private string m_battleId;
	private int m_mySlot;
	private bool m_gotReward;
	/// <summary>
	/// Seconds left until the next status poll, so the first poll goes out three seconds after the
	/// view starts.
	/// </summary>
	private float m_pingCountdown = 3f;

	private void Start()
	{
		this.m_battleId = string.Empty;
		this.m_mySlot = -1;
		this.m_gotReward = false;

		this.OnBattleStatusChanged();
	}

	public void Exit()
	{
		Main.Instance.LoadScene("MainMenu");
	}

	public void Show()
	{
		this.gameObject.SetActive(true);
	}

	private void OnBattleStatusChanged()
	{
		JObject jData = LocalPlayerProfile.Instance.lastBattleStatus;
		if (jData == null)
			return;

		if (string.IsNullOrEmpty(this.m_battleId))
			this.m_battleId = JsonHelper.GetString(jData, "battleId", string.Empty);

		JArray jPlayers = jData["players"] as JArray;
		if (jPlayers == null)
			return;

		//	reset
		int i;
		for (i = 0; i < this.m_playerBattleResults.Length; i++)
			this.m_playerBattleResults[i].gameObject.SetActive(false);

		this.m_mySlot = -1;

		//	active relevant entry slots
		int[] playerIndexes = new int[Mathf.Min(jPlayers.Count, 4)];
		int[] rankings = new int[playerIndexes.Length];
		int[] playerScores = new int[playerIndexes.Length];
		bool[] playerFinisheds = new bool[playerIndexes.Length];

		for (i = 0; i < jPlayers.Count; i++)
		{
			if (i >= 4)
				break;

			JObject jPlayer = jPlayers[i] as JObject;
			playerScores[i] = JsonHelper.GetInt(jPlayer, "score");
			playerFinisheds[i] = JsonHelper.GetBool(jPlayer, "finished");

			//	record the order
			playerIndexes[i] = i;

			//	active
			this.m_playerBattleResults[i].gameObject.SetActive(true);
			this.m_playerBattleResults[i].SetInfo(jPlayer);
		}

		//	sort by scores
		int x, y, tmp;
		// Orders player indexes by descending score. For example, scores 10, 30, 30, 5 end as
		// order 1, 2, 0, 3.
		if (playerIndexes.Length > 1)
		{
			for (x = 0; x < playerIndexes.Length - 1; x++)
			{
				for (y = x + 1; y < playerIndexes.Length; y++)
				{
					if (playerScores[playerIndexes[x]] < playerScores[playerIndexes[y]])
					{
						tmp = playerIndexes[x]; playerIndexes[x] = playerIndexes[y]; playerIndexes[y] = tmp;
					}
				}
			}
		}

		//	calc rankings
		rankings[0] = 0;
		// Tied scores share the higher place and the next distinct score skips places: sorted
		// scores 30, 30, 10, 5 get rankings 0, 0, 2, 3, shown as 1, 1, 3, 4.
		for (i = 1; i < playerIndexes.Length; i++)
		{
			if (playerScores[playerIndexes[i]] == playerScores[playerIndexes[i - 1]]) {
				rankings[i] = rankings[i - 1];
			}
			else {
				rankings[i] = i;
			}
		}

		//	show rankings
		bool bFinal = true;
		// Walks from the lowest place to the highest, so bFinal stays false once it turns false. A
		// rank is final only when that player and everyone ranked below them have finished.
		for (i = playerIndexes.Length - 1; i >= 0; i--)
		{
			if (!playerFinisheds[playerIndexes[i]])
				bFinal = false;

			//	display
			this.m_playerBattleResults[playerIndexes[i]].SetRank(rankings[i], bFinal);

			JObject jPlayer = jPlayers[playerIndexes[i]] as JObject;
			string id = JsonHelper.GetString(jPlayer, "id");

			//	reward the winner once every player has finished
			if (!this.m_gotReward && System.Array.TrueForAll(playerFinisheds, f => f) && id == OnlinePlayerProfile.Instance.dataInfo.m_onlineId && rankings[i] == 0) {
				this.m_gotReward = true;
				LocalPlayerProfile.Instance.ruby += 5;
				LocalPlayerProfile.Instance.IncDailyQuestProcess("BATTLE_WIN", 1);
			}
		}
	}

	public void OnServerStatusCallback(string retStr)
	{
		// The do/while(false) block lets each failed check break straight to the end.
		do {
			if (string.IsNullOrEmpty(retStr))
				break;

			JObject jObject = JObject.Parse(retStr);
			if (jObject == null)
				break;

			bool bSuccess = JsonHelper.GetBool(jObject, "success");
			if (bSuccess) {
				JObject jData = jObject["data"] as JObject;
				if (jData != null) {
					LocalPlayerProfile.Instance.lastBattleStatus = jData;
					OnBattleStatusChanged();
				}
			}
			else {
				string error = JsonHelper.GetString(jObject, "error", string.Empty);

				CommonPopup popup = UIHelper.Instance.New<CommonPopup>(this.transform.parent);
				if (popup != null)
				{
					popup.ShowOkPopup("ERROR", error, () =>
					{
						Destroy(popup.gameObject);
					});
				}
			}

		} while(false);
	}

	// Update is called once per frame
	void Update()
	{
		this.m_pingCountdown -= Time.deltaTime;
		if (this.m_pingCountdown <= 0) {
			WWWForm _params = new WWWForm();
			_params.AddField("playerId", OnlinePlayerProfile.Instance.dataInfo.m_onlineId);
			_params.AddField("battleId", this.m_battleId);
			_params.AddField("newScore", 0);
			_params.AddField("isFinish", 1);

			string url = string.Format("{0}/updateBattleScore", GameDefines.API_SERVER);
			// The err argument is ignored and only the result string reaches the callback.
			GameServerAPI.Instance.PostAPI(url, _params, (err, result) => { this.OnServerStatusCallback(result); });
			// Reset to three seconds rather than added to, so a long frame cannot trigger
			// back-to-back polls.
			this.m_pingCountdown = 3;
		}
	}
}
