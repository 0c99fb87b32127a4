/*
 * Popup with no content of its own. Show and Hide only toggle the GameObject's active state, so
 * the instance survives hiding and callers such as Ranking can cache and reuse it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using TMPro;
using Newtonsoft.Json.Linq;

public class ProfilePopup : MonoBehaviour
{
    //===============================================================================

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
    void Update ()
    {
    }
}
