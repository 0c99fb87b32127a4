/*
 * Results screen after a song. Start reads the just-played score and stars from LocalPlayerProfile
 * and compares them with the stored play history. It then grants experience, writes the new result
 * to history and sets up the Facebook panel. Update animates the displayed score and stars from
 * the previous values to the new ones. Buttons open the remove-ads popup, a rewarded-ad offer or
 * the song leaderboard, or load another scene.
 */
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ResultView : MonoBehaviour
{
	[SerializeField] private TextMeshProUGUI m_musicNameText;
	[SerializeField] private TextMeshProUGUI m_scoreText;
	[SerializeField] private TextMeshProUGUI m_noteText;
	[SerializeField] private StarsWidget m_starsWidget;

	private RemoveAdsPopup m_cachedRemoveAdsPopup;

	[SerializeField] private GameObject m_removeAds;
	[SerializeField] private GameObject m_loginFB;
	[SerializeField] private GameObject m_FBLoggedIn;

	/// <summary>
	/// cached varibles
	/// </summary>
	private FBLeaderboard m_cachedFBLeaderboard;
	/// <summary>
	/// Song key read from "LocaseName", used for the leaderboard score update and as the
	/// leaderboard song id.
	/// </summary>
	private string musicName_LowerCase;

	/// <summary>
	/// data/gameplay varibles
	/// </summary>
	private float m_gainFactor;
	private int m_lastScore;
	private int m_lastStar;
	private int m_newScore;
	private int m_newStar;

	private void Start()
	{
		var topBar = UIHelper.Instance.New<TopbarController>(this.transform);
		topBar.Init();
		JObject jMusic = LocalPlayerProfile.Instance.playingJMusic;

		m_gainFactor = 0f;

		string musicName = JsonHelper.GetString(jMusic, "Name");
		m_newScore = LocalPlayerProfile.Instance.lastScore;
		m_newStar = LocalPlayerProfile.Instance.lastStar;
		musicName_LowerCase = JsonHelper.GetString(jMusic, "LocaseName");

		LeaderboardFunction.UpdateUserScore(musicName_LowerCase, m_newScore);

		m_lastScore = 0;
		m_lastStar = 0;

		// History is read before UpdatePlayHistory below overwrites it, so these are the previous
		// values.
		PlayHistory playHistory = LocalPlayerProfile.Instance.GetPlayHistory(musicName);
		if (playHistory != null) {
			m_lastScore = playHistory.m_score;

			//star is stack
			if (playHistory.m_star > LocalPlayerProfile.Instance.lastStar) {
				m_lastStar = playHistory.m_star;
			}
		}

		m_musicNameText.text = musicName;

		m_scoreText.text = m_lastScore.ToString();

		m_starsWidget.SetStars(m_lastStar);

		// An improved score leaves the note empty until the animation ends and shows "Best New".
		if (m_newScore > m_lastScore) {
			m_noteText.text = string.Empty;
		}
		else {
			m_noteText.text = string.Format("Best: {0}", m_lastScore);
		}

		//	Gain Exp
		if (m_newStar > 0)
			LocalPlayerProfile.Instance.GainExp(m_newStar * 10);

		LocalPlayerProfile.Instance.UpdatePlayHistory(musicName, m_newScore, m_newStar);

		// The static callbacks are reassigned so that a later login or profile load updates this
		// screen's panel.
		FBHelper.LoginSuccessCallback = OnFBLogginSuccessCallback;
		FBHelper.LoadProfileSuccessCallback = OnFBLoadInfoSuccessCallback;

		if (FBHelper.IsLogin) {
			OnFBLogginSuccessCallback();
			if (FBProfileData.Instance.IsLoaded) {
				OnFBLoadInfoSuccessCallback();
			}
			else {
				FBHelper.getPlayerInfo();
				FBHelper.getFriendList();
			}
		}

		m_removeAds.SetActive(false);
		CoreManager.Instance.showInterstitial(false);
	}

	public void OnRemoveAds()
	{
		if (m_cachedRemoveAdsPopup == null) {
			m_cachedRemoveAdsPopup = UIHelper.Instance.New<RemoveAdsPopup>(this.transform.parent);
		}

		// Reassigned on every open, so a successful purchase hides this screen's remove-ads
		// button.
		m_cachedRemoveAdsPopup.onRemoveAds = () => {
			m_removeAds.SetActive(false);
		};

		m_cachedRemoveAdsPopup.Show();
	}
	
	public void OnGetFreeDiamonds_Clicked()
	{
		var popup = UIHelper.Instance.New<AdsPopupShop>(this.transform);
		if (popup != null) 
		{
			popup.ShowOkCancelPopup("GET FREE DIAMONDS", "Do you want to watch an Ads video to get 20 diamonds?", () => 
			{
				CoreManager.Instance.setRewardType(AdsManager.AdsRewardType.TYPE_1);
				CoreManager.Instance.showRewardedAds();
			});	
		}
	}

	public void OnBackButtonClicked()
	{
		Main.Instance.LoadScene("MainMenu");
	}

	public void OnRetryButtonClicked()
	{
		Main.Instance.LoadScene("Gameplay");
	}

	private void Update()
	{
		// Pressing L grants 30 experience whenever this screen is active.
		if (Input.GetKeyDown(KeyCode.L)) {
			LocalPlayerProfile.Instance.GainExp(30);
		}

		if (m_gainFactor < 1) {
			m_gainFactor += Time.deltaTime * 0.5f;
			// Counts up linearly when the new value is at least the old one; otherwise it jumps
			// straight to the new value. Example: old 1000, new 3000 and factor 0.5 show 2000.
			int lastScore = m_lastScore <= m_newScore ? (int)(m_lastScore + (m_newScore - m_lastScore) * m_gainFactor) : m_newScore;
			int lastStar = m_lastStar <= m_newStar ? (int)(m_lastStar + (m_newStar - m_lastStar) * m_gainFactor) : m_newStar;
			if (m_gainFactor >= 1) {
				lastScore = m_newScore;
				lastStar = m_newStar;

				if (m_newScore > m_lastScore) {
					m_noteText.text = "Best New";
				}
			}

			m_scoreText.text = lastScore.ToString();
			m_starsWidget.SetStars(lastStar);
		}
	}

	private void OnFBLogginSuccessCallback()
	{
		m_loginFB.SetActive(false);
		m_FBLoggedIn.SetActive(true);
	}

	private void OnFBLoadInfoSuccessCallback()
	{
		m_loginFB.SetActive(false);
		m_FBLoggedIn.SetActive(true);

		// Uses the first Text and the first RawImage under the logged-in panel.
		Text    nameText    = m_FBLoggedIn.GetComponentInChildren<Text>();
		RawImage profileImage = m_FBLoggedIn.GetComponentInChildren<RawImage>();

		nameText.text = FBProfileData.Instance.Name;
		profileImage.enabled = true;
		profileImage.texture = FBProfileData.Instance.ProfileTexture;
	}

	public void OnLogginFB_Clicked()
	{
		FBHelper.Login();
	}

	public void OnOpenLeaderboard_Clicked()
	{
		// The leaderboard's static settings are set only when it is first created, and later opens
		// reuse them.
		if (m_cachedFBLeaderboard == null) {
			m_cachedFBLeaderboard = UIHelper.Instance.New<FBLeaderboard>(this.transform.parent);
			FBLeaderboard.IsSong = true;
			FBLeaderboard.SongID = musicName_LowerCase;
			// The leaderboard starts from the better of the new and previous scores.
			FBLeaderboard.StartNumber = Mathf.Max(m_newScore, m_lastScore);
		}

		m_cachedFBLeaderboard.Show();
	}
}
