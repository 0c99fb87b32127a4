/*
 * Options tab: its buttons open the remove-ads, more-games and tutorial popups, start the premium
 * purchase, and in debug builds re-enable ads.
 */
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class OptionPanel : MonoBehaviour
{
	[SerializeField]
	private GameObject			 m_Premium = null;
	[SerializeField]
	private GameObject			m_RemoveAds = null;
	[SerializeField]
	private GameObject  m_ReshowAds = null;

	MoreGamePopup				m_cachedMoreGamePopup = null;
	RemoveAdsPopup				m_cachedRemoveAdsPopup = null;

	TutorialPopup				m_cachedTutorialPopup = null;

	void Start()
	{
		// The premium and remove-ads buttons start hidden, and the reshow-ads button appears only
		// in debug builds.
		m_RemoveAds.SetActive (false);
		m_ReshowAds.SetActive(Debug.isDebugBuild);
		m_Premium.SetActive (false);
	}
	
	public void OnGetPremium_Clicked()
    {
		IAPManager.Instance.BuyPremium (()=> {
			m_Premium.SetActive (false);
		});
    }

	public void OnRemoveAds()
	{
		// Each popup is created once under the panel's grandparent and then reused. onRemoveAds is
		// reassigned every time the popup opens.
		if (m_cachedRemoveAdsPopup == null)
		{
			m_cachedRemoveAdsPopup = UIHelper.Instance.New<RemoveAdsPopup>(transform.parent.parent);
		}
		m_cachedRemoveAdsPopup.onRemoveAds = () => {
			m_RemoveAds.SetActive (false);
		};
		m_cachedRemoveAdsPopup.Show();
	}

	public void OnMoreGame()
    {
		if (m_cachedMoreGamePopup == null)
		{
			m_cachedMoreGamePopup = UIHelper.Instance.New<MoreGamePopup>(transform.parent.parent);
		}
		m_cachedMoreGamePopup.Show();
	}

	public void OnTutorial()
    {
		if (m_cachedTutorialPopup == null)
		{
			m_cachedTutorialPopup = UIHelper.Instance.New<TutorialPopup>(transform.parent.parent);
		}
		m_cachedTutorialPopup.Show();
	}

    public void OnReshowAds_Clicked()
    {
		LocalPlayerProfile.Instance.ReshowAds ();
		// The remove-ads button is shown again once ads are back on.
		m_RemoveAds.SetActive(true);
    }

	void Update()
	{

	}
}
