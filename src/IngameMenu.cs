/*
 * Pause menu that GameplayView.OnPause opens. Show stores a resume callback and reveals the menu.
 * Hide runs that callback before hiding. OnQuit asks for confirmation, then clears the ads-music
 * flag and loads the main menu.
 */
using UnityEngine;
using UnityEngine.UI;

public class IngameMenu : MonoBehaviour 
{
    [SerializeField] Button m_resumeButton;
    [SerializeField] Button m_quitButton;

    System.Action m_onResumeCB;

	// Use this for initialization
	void Start () 
	{
        
	}

    /// <summary>
    /// The callback runs while the menu is still active.
    /// </summary>
    public void Hide()
    {
        if(m_onResumeCB != null)
        {
            m_onResumeCB();
        }
        gameObject.SetActive(false);
    }

    public void Show(System.Action onResumeCB)
    {
        m_onResumeCB = onResumeCB;
        gameObject.SetActive(true);
    }

    public void OnQuit()
    {
        CommonPopup popup = UIHelper.Instance.New<CommonPopup>(transform);
        if(popup != null)
        {
            popup.ShowOkCancelPopup("Confirm", "Do you want to quit?", () => {
                LocalPlayerProfile.Instance.isPlayingAdsMusic = false;
                Main.Instance.LoadScene("MainMenu");
            }, null);
        }
    }

    // Update is called once per frame
    void Update () 
	{
	
	}
}
