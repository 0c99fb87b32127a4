/*
 * Top bar showing level, experience, coins and rubies from LocalPlayerProfile. Init snapshots the
 * profile values. Each Update regenerates coins toward a cap of 30, then either advances the
 * experience animation by one step or refreshes changed coin and ruby text. When the animated
 * experience fills a level, it opens the LevelUp popup, and Update does nothing while that popup
 * is active. Tap handlers create or find their popup once and reuse it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using Newtonsoft.Json.Linq;

public class TopbarController : MonoBehaviour
{
	[SerializeField] private TextMeshProUGUI m_levelText;
	[SerializeField] private Image m_expFillImage;
	[SerializeField] private TextMeshProUGUI m_rankText;
	[SerializeField] private TextMeshProUGUI m_coinText;
	[SerializeField] private TextMeshProUGUI m_coinCooldownText;
	[SerializeField] private TextMeshProUGUI m_rubyText;

	private NeedMoreLife m_cachedNeedMoreLife;
	private DiamondShop m_cachedDiamondShop;

	private FBLeaderboard m_cachedFBLeaderboard;
	private LevelUp m_cachedLevelUp;
	/// <summary>
	/// Displayed level and experience, which lag behind the profile while the bar animates.
	/// </summary>
	private int m_lastLevel = -1;
	private float m_lastExp = -1f;
	private int m_lastCoin = -1;
	private int m_lastRuby = -1;

	private void Start()
	{ }

	public void Init()
	{
		m_lastLevel = LocalPlayerProfile.Instance.level;
		m_lastExp = LocalPlayerProfile.Instance.exp;
		List<UserLevelConfig> userLevelConfigs = GameConfigManager.Instance.userLevelConfigs;

		// A level with no config entry shows an empty bar.
		if (m_lastLevel >= 0 && m_lastLevel < userLevelConfigs.Count) {
			UserLevelConfig userLevelConfig = userLevelConfigs[m_lastLevel];
			float factor = m_lastExp * 1f / userLevelConfig.ExpNeedtoNextLevel;

			// Stored experience that already fills the level is shown as the next level with an
			// empty bar.
			if (factor >= 1) {
				m_lastLevel++;
				m_lastExp = 0;
				m_expFillImage.fillAmount = 0;
			}
			else {
				m_expFillImage.fillAmount = factor;
			}
		}
		else {
			m_lastExp = 0;
			m_expFillImage.fillAmount = 0;
		}

		// Levels are zero-based, so index 0 is shown as 1.
		m_levelText.text = (m_lastLevel + 1).ToString();

		m_lastCoin = LocalPlayerProfile.Instance.coin;
		m_coinText.text = m_lastCoin.ToString();

		m_lastRuby = LocalPlayerProfile.Instance.ruby;
		m_rubyText.text = m_lastRuby.ToString();
	}

	private void Update()
	{
		// While the level-up popup is visible, coin regeneration, the experience animation and the
		// text refresh all pause.
		if (m_cachedLevelUp != null && m_cachedLevelUp.gameObject.activeSelf) {
			return;
		}

		// One coin regenerates every 180 seconds while the count is below 30.
		if (LocalPlayerProfile.Instance.coin < 30) {
			const long regenTime = 180;
			long timeNowServer = Utils.ToUnixTime(DateTime.UtcNow);
			long timeLast = timeNowServer - LocalPlayerProfile.Instance.lastRegenCoin;
			// A last-regen time in the future is reset to now.
			if (timeLast < 0) {
				LocalPlayerProfile.Instance.lastRegenCoin = timeNowServer;
				timeLast = 0;
			}

			// Example: 400 seconds since the last regen gives two coins with 40 seconds left over.
			// lastRegenCoin moves to now minus 40 so partial progress is kept, and the countdown
			// shows 02:20.
			int extraNumber = (int)timeLast / (int)regenTime;
			long lastTimeRegenCoin = timeLast % regenTime;

			if (extraNumber > 0) {
				// Capped at 30 however many intervals have passed.
				LocalPlayerProfile.Instance.coin = Mathf.Min(30, LocalPlayerProfile.Instance.coin + extraNumber);
				LocalPlayerProfile.Instance.lastRegenCoin = timeNowServer - lastTimeRegenCoin;
				LocalPlayerProfile.Instance.SaveProfile(false);
			}

			int remainSeconds = (int)(regenTime - lastTimeRegenCoin);
			string strTimeRegen = string.Format("{0:D2}:{1:D2}", remainSeconds / 60, remainSeconds % 60);
			m_coinCooldownText.text = strTimeRegen;
		}
		else {
			m_coinCooldownText.text = string.Empty;
		}

		int n = (int)(m_lastExp + 0.5f);
		// Experience animates toward the profile value at 60 per second. While it does, the coin
		// and ruby refresh below is skipped; past the last configured level nothing animates.
		if (m_lastLevel != LocalPlayerProfile.Instance.level || n != LocalPlayerProfile.Instance.exp) {
			List<UserLevelConfig> userLevelConfigs = GameConfigManager.Instance.userLevelConfigs;
			if (m_lastLevel >= 0 && m_lastLevel < userLevelConfigs.Count) {
				UserLevelConfig userLevelConfig = userLevelConfigs[m_lastLevel];
				int expNeedToNextlevel = userLevelConfig.ExpNeedtoNextLevel;
				// On the profile's current level, the target is the profile's experience. On an
				// earlier level, the target is the full requirement, so the bar fills and rolls
				// over.
				if (m_lastLevel == LocalPlayerProfile.Instance.level) {
					expNeedToNextlevel = LocalPlayerProfile.Instance.exp;
				}

				m_lastExp = Mathf.Clamp(m_lastExp + Time.deltaTime * 60, 0, expNeedToNextlevel);

				n = (int)(m_lastExp + 0.5f);

				// Fill is measured against the full requirement even on the current level.
				float factor = n * 1f / userLevelConfig.ExpNeedtoNextLevel;
				if (factor >= 1) {
					m_lastLevel++;
					m_lastExp = 0;
					m_expFillImage.fillAmount = 0;

					OnShowLevelUp();
				}
				else {
					m_expFillImage.fillAmount = factor;
				}

				m_levelText.text = (m_lastLevel + 1).ToString();
				return;
			}
		}

		if (m_lastCoin != LocalPlayerProfile.Instance.coin) {
			m_lastCoin = LocalPlayerProfile.Instance.coin;
			m_coinText.text = m_lastCoin.ToString();
		}

		if (m_lastRuby != LocalPlayerProfile.Instance.ruby) {
			m_lastRuby = LocalPlayerProfile.Instance.ruby;
			m_rubyText.text = m_lastRuby.ToString();
		}
	}

	/// <summary>
	/// Setting this updates the ruby text at once. Update overwrites it on a later frame if it
	/// differs from the profile's ruby.
	/// </summary>
	public int lastRuby { get { return m_lastRuby; } set { m_lastRuby = value; m_rubyText.text = m_lastRuby.ToString(); } }

	public void OnCoinTapped()
	{
		if (m_cachedNeedMoreLife == null) {
			m_cachedNeedMoreLife = UIHelper.Instance.New<NeedMoreLife>(this.transform.parent);
		}

		m_cachedNeedMoreLife.Show();
	}

	public void OnRubyTapped()
	{
		if (m_cachedDiamondShop == null) {
			m_cachedDiamondShop = UIHelper.Instance.New<DiamondShop>(this.transform.parent);
		}

		m_cachedDiamondShop.Show();
	}

	public void OnRankTapped()
	{
		if (this.m_cachedFBLeaderboard == null)
			this.m_cachedFBLeaderboard = this.transform.parent.Find("FBLeaderboard").GetComponent<FBLeaderboard>();

		this.m_cachedFBLeaderboard.Show();
	}

	public void OnLevelTappted()
	{
		// Only in development builds does tapping the level grant 99 experience.
		if (Debug.isDebugBuild) {
			LocalPlayerProfile.Instance.GainExp(99);
		}
	}

	private void OnShowLevelUp()
	{
		if (m_cachedLevelUp == null) {
			m_cachedLevelUp = UIHelper.Instance.New<LevelUp>(this.transform.parent);
		}

		// Passes the newly reached zero-based level.
		m_cachedLevelUp.Show(m_lastLevel);
	}
}
