/*
 * Mode tab panel: a button offers a rewarded ad for free diamonds after a confirmation, and
 * OnBattle opens the battle lobby popup.
 */
using UnityEngine;
using UnityEngine.UI;

public class ModePanel : MonoBehaviour
{
	BattleLobbyPopup	m_cachedBattleLobbyPopup = null;

	[SerializeField]
	Button m_freeDiamondAds = null;

	void Start()
	{
		m_freeDiamondAds.onClick.RemoveAllListeners ();
		m_freeDiamondAds.onClick.AddListener (() => {
            AdsPopupShop popup = UIHelper.Instance.New<AdsPopupShop>(transform);
            if (popup != null)
            {
                popup.ShowOkCancelPopup("GET FREE DIAMONDS", "Do you want to watch an Ads video to get 20 diamonds?",
                    () =>
                    {
						// The reward type is set before the ad is requested.
						CoreManager.Instance.setRewardType(AdsManager.AdsRewardType.TYPE_1);
						CoreManager.Instance.showRewardedAds();
                    });
            }
		});		
	}

	public void OnBattle(int mode)
	{
		// The lobby popup is created once under the panel's grandparent, so it sits outside the
		// tab body, and is then reused.
		if (m_cachedBattleLobbyPopup == null)
		{
			m_cachedBattleLobbyPopup = UIHelper.Instance.New<BattleLobbyPopup>(transform.parent.parent);
		}
		m_cachedBattleLobbyPopup.Show();
	}

	void Update()
	{
		
	}
}
