/*
 * Shows a two-button confirmation popup whose ok and cancel buttons each run their optional
 * callback and then destroy the popup. ShowOkCancelPopup must be called to wire the buttons. Each
 * call clears earlier listeners first, so repeated calls replace the handlers rather than stacking
 * them. viewAdsSuccess runs the stored ok callback when an ad reports success, removes itself from
 * CoreManager and closes the popup.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


public class AdsPopupShop : MonoBehaviour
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

    private bool m_bCanPlay = false;

    // Start is called before the first frame update
    void Start()
    {
       
    }

    // Update is called once per frame
    void Update()
    {

    }

    System.Action f_okCallback = null;

    System.Action f_cancelCallback = null;

    public void ShowOkCancelPopup(string header, string msg, System.Action okCB = null, System.Action cancelCB =null)
    {
        f_okCallback = okCB;
        f_cancelCallback = cancelCB;

        m_cancelButton.gameObject.SetActive(true);
        m_okButton.gameObject.SetActive(true);

        m_headerText.text = header;
        m_msgText.text = msg;

        m_okButton.onClick.RemoveAllListeners();
        m_okButton.onClick.AddListener(() =>
        {
            if (okCB != null)
            {
                okCB();
            }
            DestroyObject(gameObject);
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
    }

    // 일부로 static function이 아니구 설정된 object를 넣어줬다.
    public void viewAdsSuccess(bool isSuccess)
    {
        // The stored ok callback runs only on success; the popup is unregistered and destroyed in
        // both outcomes.
        if (isSuccess)
        {
            f_okCallback();
        }
        CoreManager.Instance.removeRewardAdsCallback(viewAdsSuccess);
        DestroyObject(gameObject);
    }
}
