/*
 * Popup that starts the remove-ads purchase through IAPManager and, on success, runs onRemoveAds
 * if it is set and then hides itself.
 */
using UnityEngine;

public class RemoveAdsPopup : MonoBehaviour
{
	public delegate void OnRemoveAds();

	public OnRemoveAds onRemoveAds;

	private void Start()
	{
	}

	public void Hide()
	{
		this.gameObject.SetActive(false);
	}

	public void Show()
	{
		this.gameObject.SetActive(true);
	}

	private void Update()
	{
	}

	public void OnRemoveAds_Click()
	{
		IAPManager.Instance.BuyNoAds(OnRemoveAdsSuccess);
	}

	private void OnRemoveAdsSuccess()
	{
		if (onRemoveAds != null)
			onRemoveAds();

		Hide();
	}
}
