/*
 * Panel for topping up lives, which are kept in the profile's coin field. Start binds each buy
 * button to OnBuy with its own index. Index 0 offers a rewarded ad, and every other index adds
 * coins directly and refreshes the count.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class NeedMoreLife : MonoBehaviour
{
    //===============================================================================
    [SerializeField]
    private Button[] m_buyButtons = null;

    [SerializeField]
    private TextMeshProUGUI m_currentLife = null;

    //===============================================================================
    void Start ()
    {
        int count = m_buyButtons.Length;
        for (int i = 0; i < count; i++)
        {
            // Copied on each iteration so every closure keeps its own index; capturing i would
            // give every button the loop's final value.
            int idx = i;

            m_buyButtons[i].onClick.RemoveAllListeners();

            m_buyButtons[i].onClick.AddListener(delegate {
                OnBuy(idx);
            });
        }

        
    }

    //===============================================================================
    public void Hide()
	{
		this.gameObject.SetActive(false);
	}

    public void Show()
    {
		m_currentLife.text = "x" + LocalPlayerProfile.Instance.coin.ToString();
        this.gameObject.SetActive(true);
    }

    private void OnBuy(int idx)
    {
        if(idx == 0) {
            //xem quang cao de lay lai lan tuong
            AdsPopupShop adsPopup = UIHelper.Instance.New<AdsPopupShop>(transform);
            if (adsPopup != null)
            {
                adsPopup.ShowOkCancelPopup("GET FREE LIVES", "Do you want to watch an Ads video to get 10 lives?", () =>
                {
                    CoreManager.Instance.setRewardAdsCallback(Instance_onRewardAds);
                    CoreManager.Instance.setRewardType(AdsManager.AdsRewardType.TYPE_2);
                    CoreManager.Instance.showRewardedAds();
                }, null);
            }
			return;
        }

		// Uses integer arithmetic: index 1 adds 4 + 1 = 5, index 2 adds 6 + 1 = 7, and index 3
		// adds 8 + 2 = 10.
		LocalPlayerProfile.Instance.coin += (1 + idx) * 2 + (idx + 1) / 2;

		m_currentLife.text = "x" + LocalPlayerProfile.Instance.coin.ToString();
    }

    /// <summary>
    /// Only redraws the count from coin on success, then unsubscribes from AdsManager.onRewardAds
    /// so that later rewards do not call into this panel.
    /// </summary>
    void Instance_onRewardAds(bool isSuccess = true)
    {
        if (isSuccess)
        {

            m_currentLife.text = "x" + LocalPlayerProfile.Instance.coin.ToString();
        }

        AdsManager.Instance.onRewardAds -= Instance_onRewardAds;
    }

    //===============================================================================
    void Update ()
    {
    }
}
