/*
 * Popup that shows and hides by toggling its own GameObject.
 */
using UnityEngine;

public class MoreGamePopup : MonoBehaviour
{
    void Start()
    {
		
	}

    public void Hide()
    {
		gameObject.SetActive(false);
	}

	public void Show()
    {
		gameObject.SetActive(true);
    }

	void Update()
	{
		
	}
}
