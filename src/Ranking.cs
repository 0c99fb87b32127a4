/*
 * Ranking panel that opens a profile popup when a user entry is chosen, creating the popup once
 * under its own transform and keeping the reference.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using TMPro;
using Newtonsoft.Json.Linq;

public class Ranking : MonoBehaviour
{
    //===============================================================================
    ProfilePopup m_cachedProfilePopup;

    //===============================================================================
    void Start ()
    {
    }

    //===============================================================================
    public void Hide()
    {
        this.gameObject.SetActive(false);
    }
    
    //===============================================================================
    public void Show()
    {
        this.gameObject.SetActive(true);
    }

    //===============================================================================
    public void OnShowUser(int idx)
    {
        // idx is not used, so every entry opens the same popup. The cached reference stays valid
        // because ProfilePopup.Hide deactivates the popup rather than destroying it.
        if(m_cachedProfilePopup == null)
        {
            m_cachedProfilePopup = UIHelper.Instance.New<ProfilePopup>(transform);
        }
        m_cachedProfilePopup.Show();
    }
    //===============================================================================
    void Update ()
    {
    }
}
