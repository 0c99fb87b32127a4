/*
 * Timed offer to continue for a ruby cost. Show fills in the message, cost and stars, wires the OK
 * and Cancel buttons, and starts an 8.99-second countdown that Update runs down. OK pays the cost
 * and calls okCB, while Cancel or the timeout calls cancelCB. Each closing path destroys the
 * popup, so each instance is used once.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using TMPro;
using System;

public class RespawnPopup : MonoBehaviour {
	//===============================================================================
	[SerializeField]    private GameObject m_popup;
	[SerializeField]    private TextMeshProUGUI m_msgText;
	[SerializeField]    private Button m_okButton;
	[SerializeField]    private TextMeshProUGUI m_costText;
	[SerializeField]    private TextMeshProUGUI m_cooldownText;
	[SerializeField]    private Image m_cooldownFillImage;
	[SerializeField]    private Button m_cancelButton;


	[SerializeField]    private StarsWidget m_starsWidget;

	private float m_countDown = 0;
	public const float COUNT_DOWN = 8.99f;

	private System.Action m_cancelCB;
	//===============================================================================
	void Start () {
	}

	//===============================================================================
	public void Hide() {
		UnityEngine.Object.DestroyObject(this.gameObject);
	}

	//===============================================================================
	public void Show(int star, int remain, int cost, Action okCB, Action cancelCB) {
		m_cancelCB = cancelCB;
		m_msgText.text = string.Format("Only <color=red>{0}</color> for", remain);
		m_msgText.enabled = remain > 0;
		m_cancelButton.gameObject.SetActive(true);
		m_okButton.gameObject.SetActive(true);
		//show popup with text Msg and cost
		m_costText.text = string.Format("x {0}", cost);

		m_popup.SetActive(true);

		

		// A remain of 0 shows six stars, the full second row; otherwise the widget gets star + 1.
		if (remain == 0)
			m_starsWidget.SetStars(6);
		else
			m_starsWidget.SetStars(star+1);

		//neu du money thi remove money, neu khong du thi mo shop !
		m_okButton.onClick.RemoveAllListeners();
		m_okButton.onClick.AddListener(()=>{
			//if don't have enoungth Ruby
			if(LocalPlayerProfile.Instance.ruby < cost) {
				// When rubies are short, the popup stays open and the countdown keeps running. The
				// shop is parented to transform.parent so it outlives the destruction of this
				// popup.
				CommonPopup cp = UIHelper.Instance.New<CommonPopup>(transform);
				if (cp != null)
				{
					cp.ShowOkCancelPopup("NEED MORE DIAMOND",
						"BUY NOW",
						() =>
						{
							DiamondShop shop = UIHelper.Instance.New<DiamondShop>(transform.parent);
							shop.Show();
						}
						, null);
				}
			}
			else {
				LocalPlayerProfile.Instance.ruby -= cost;
				if (okCB != null)
					okCB();
				Hide();
			}
		});

		m_cancelButton.onClick.RemoveAllListeners();
		m_cancelButton.onClick.AddListener(()=>{
			if (cancelCB != null)
				cancelCB();
			Hide();
		});

		// Show must run before the first Update, because m_countDown starts at 0 and an Update
		// before Show would cancel and destroy the popup at once.
		m_countDown = COUNT_DOWN;
		m_cooldownFillImage.fillAmount = 1.0f;
	}

	//===============================================================================
	void Update () {
		m_countDown -= Time.deltaTime;

		if (m_countDown < 0.0f) {
			if (m_cancelCB != null) {
				m_cancelCB();
			}
			Hide();
		} else {
			m_cooldownFillImage.fillAmount = m_countDown / COUNT_DOWN;
			// The cast truncates, so the label starts at 8 and reads 0 during the final second.
			m_cooldownText.text = string.Format("{0}", (int)m_countDown);
		}
	}
}
