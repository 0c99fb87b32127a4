/*
 * Runs the diamond shop panel. Start wires three buttons: one offers a rewarded ad behind a
 * confirm popup, and two start in-app purchases whose labels show store prices. Show and the ad
 * reward callback refresh the balance, which is read from the profile's ruby field.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DiamondShop : MonoBehaviour
{
    [SerializeField]
    private Button m_Button5;
    [SerializeField]
    private Button m_Button200;
    [SerializeField]
    private Button m_Button400;
    [SerializeField]
    private TextMeshProUGUI m_currentDiamond;

    // Start is called before the first frame update
    void Start()
    {
        // Listeners are cleared before adding, so running this again does not stack handlers.
        m_Button5.onClick.RemoveAllListeners();
        m_Button5.onClick.AddListener(() =>
        {
            AdsPopupShop pop = UIHelper.Instance.New<AdsPopupShop>(transform);
            if (pop != null)
            {
                pop.ShowOkCancelPopup("GET FREE DIAMONDS", "Do you want to watch an Ads video to get 20 diamonds?", () =>
                {
                    // Registered just before the ad is shown; UpdateDiamondText removes itself
                    // from AdsManager.onRewardAds when it runs.
                    CoreManager.Instance.setRewardAdsCallback(UpdateDiamondText);
                    CoreManager.Instance.setRewardType(AdsManager.AdsRewardType.TYPE_1);
                    CoreManager.Instance.showRewardedAds();
                }, null);
            }
        });

        m_Button200.onClick.RemoveAllListeners();
        m_Button200.onClick.AddListener(IAPManager.Instance.BuyDiamond200);
        m_Button200.GetComponentInChildren<TextMeshProUGUI>().text = IAPManager.Instance.GetPriceAsText(IAPManager.PRODUCT_DIAMOND_200);

        m_Button400.onClick.RemoveAllListeners();
        m_Button400.onClick.AddListener(IAPManager.Instance.BuyDiamond400);
        m_Button400.GetComponentInChildren<TextMeshProUGUI>().text = IAPManager.Instance.GetPriceAsText(IAPManager.PRODUCT_DIAMOND_400);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    public void Show()
    {
        m_currentDiamond.text = "x" + LocalPlayerProfile.Instance.ruby;
        gameObject.SetActive(true);
    }

    private void OnBuy(int idx)
    {
        // Adds 2 × (idx + 1) plus (idx + 1) / 2, integer-divided: idx 0 gives 2, idx 1 gives 5,
        // and idx 2 gives 7.
        LocalPlayerProfile.Instance.ruby += (1 + idx) * 2 + ((idx + 1) / 2);
        m_currentDiamond.text = "x" + LocalPlayerProfile.Instance.ruby;
    }

    private void UpdateDiamondText(bool isSuccess = true)
    {
        // On failure the text is left as it was, but the handler is still removed.
        if(isSuccess)
        {
            m_currentDiamond.text = "x" + LocalPlayerProfile.Instance.ruby;
        }
        AdsManager.Instance.onRewardAds -= UpdateDiamondText;
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
