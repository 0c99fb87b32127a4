/*
 * Shows a rewarded-ad prompt with ok, cancel and buy buttons, and allows the ok path only after a
 * five-minute cooldown since the profile's last reward ad. ShowOkCancelPopup stores the callbacks
 * and wires the buttons. Update refreshes m_bCanPlay and the ok label every frame. Pressing ok
 * while an ad can play registers viewAdsSuccess with CoreManager and shows the ad. That handler
 * later runs the ok callback on success, unregisters itself and destroys the popup.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


public class AdsPopup : MonoBehaviour
{
    // UIs
    [SerializeField]
    private TextMeshProUGUI m_headerText;
    [SerializeField]
    private TextMeshProUGUI m_msgText;
    [SerializeField]
    private Button m_okButton;
    [SerializeField]
    private Image m_videoIcon;
    [SerializeField]
    private TextMeshProUGUI m_okText;
    [SerializeField]
    private Button m_cancelButton;
    [SerializeField]
    private Button m_buyButton;

    private bool m_bCanPlay = false;

    // Start is called before the first frame update
    void Start()
    {
       
    }

    // Update is called once per frame
    void Update()
    {
        // lastRewardAds is a Unix time. If the last reward came 3 minutes ago, the label shows the
        // remaining 02:00 and ok cannot start an ad.
        if (DateTime.UtcNow < Utils.FromUnixTime(LocalPlayerProfile.Instance.lastRewardAds).AddMinutes(5))
        {
            m_bCanPlay = false;
            m_okText.text = (Utils.FromUnixTime(LocalPlayerProfile.Instance.lastRewardAds).AddMinutes(5) - DateTime.UtcNow).ToString(@"mm\:ss");
        }
        else
        {
            m_bCanPlay = true;
            m_okText.text = "Try";
            
        }
    }

    System.Action f_okCallback = null;
    System.Action f_buyCallback = null;
    System.Action f_cancelCallback = null;

    public void ShowOkCancelPopup(string header, string msg, System.Action buyCB = null, System.Action cancelCB =null, System.Action okCB=null)
    {
        f_okCallback = okCB;
        f_buyCallback = buyCB;
        f_cancelCallback = cancelCB;

        m_cancelButton.gameObject.SetActive(true);
        m_okButton.gameObject.SetActive(true);

        m_headerText.text = header;
        m_msgText.text = msg;

        m_okButton.onClick.RemoveAllListeners();
        m_okButton.onClick.AddListener(() =>
        {
            
            // Without an ok callback, or during the cooldown, ok acts like cancel: it runs
            // cancelCB and closes the popup.
            if(okCB!=null && m_bCanPlay)
            {

                CoreManager.Instance.setRewardAdsCallback(viewAdsSuccess);
                CoreManager.Instance.showRewardedAds();

            }
            else
            {
                if (cancelCB != null)
                {
                    cancelCB();
                }
                DestroyObject(gameObject);
            }
         
        });
        m_cancelButton.onClick.RemoveAllListeners();
        m_cancelButton.onClick.AddListener(() =>
        {
            if (cancelCB != null)
            {
                cancelCB();
            }
            DestroyObject(gameObject);
        });
        m_buyButton.onClick.RemoveAllListeners();
        m_buyButton.onClick.AddListener(() =>
        {
            if (buyCB != null)
            {
                buyCB();
            }
            DestroyObject(gameObject);
        });
    }

    // 일부로 static function이 아니구 설정된 object를 넣어줬다.
    public void viewAdsSuccess(bool isSuccess)
    {
        // The handler is removed whether or not the ad succeeded, and the popup closes in both
        // cases.
        if (isSuccess)
        {
            f_okCallback();
        }
        CoreManager.Instance.removeRewardAdsCallback(viewAdsSuccess);
        DestroyObject(gameObject);
    }
}
