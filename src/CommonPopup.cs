/*
 * Each Show call sets both texts and clears the listeners an earlier call added from code before
 * adding new ones, so a reused popup never runs old callbacks. ShowOkPopup builds the full
 * two-button popup and then hides cancel, which is why ShowOkCancelPopup first turns both buttons
 * on. Null callbacks are allowed, and a button with none only closes the popup.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A message with an ok button (and a cancel button); either button runs its callback, if any,
/// and destroys the popup.
/// </summary>
public class CommonPopup : MonoBehaviour
{
    // UIs
    [SerializeField]
    private TextMeshProUGUI m_headerText;
    [SerializeField]
    private TextMeshProUGUI m_msgText;
    [SerializeField]
    private Button m_okButton;
    [SerializeField]
    private Button m_cancelButton;

    public void ShowOkPopup(string header, string msg, System.Action okCB)
    {
        // Must run before the hide below, because it turns the cancel button back on.
        ShowOkCancelPopup(header, msg, okCB);
        m_cancelButton.gameObject.SetActive(false);
    }

    public void ShowOkCancelPopup(string header, string msg, System.Action okCB, System.Action cancelCB = null)
    {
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
}
