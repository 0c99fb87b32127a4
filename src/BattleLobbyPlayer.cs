using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BattleLobbyPlayer : MonoBehaviour
{
    [SerializeField]
    private Image m_frameImage;
    [SerializeField]
    private TextMeshProUGUI m_nameText;
    [SerializeField]
    private Image m_readyImage;
    [SerializeField]
    private RawImage m_avatarImage;

    private string m_avatarUrl = string.Empty;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    /// <summary>
    /// Resetting the stored URL makes the next SetInfo download the picture again, even for the
    /// same URL. The frame image is left as it was.
    /// </summary>
    public void Clear()
    {
        m_avatarUrl = string.Empty;
        m_nameText.enabled = false;
        m_readyImage.enabled = false;
        m_avatarImage.enabled = false;
    }

    /// <summary>
    /// An empty name marks an empty slot, which shows only the frame.
    /// </summary>
    public void SetInfo(string name = "", string avatar = "")
    {
        if (string.IsNullOrEmpty(name))
        {
            m_avatarUrl = string.Empty;
            m_frameImage.enabled = true;
            m_nameText.enabled = false;
            m_readyImage.enabled = false;
            m_avatarImage.enabled = false;
        }
        else
        {
            m_frameImage.enabled = true;
            m_nameText.enabled = true;
            m_readyImage.enabled = false;
            m_avatarImage.enabled = true;

            m_nameText.text = name;
            // The default avatar is set when the URL changes or is empty, so a pending or failed
            // download still shows a picture and a finished one stays.
            if (m_avatarUrl != avatar || string.IsNullOrEmpty(avatar))
                m_avatarImage.texture = Resources.Load<Sprite>("sprites/battle-mode/avatar").texture;
            // A download starts only when the URL differs from the last one passed in.
            if (m_avatarUrl != avatar)
            {
                m_avatarUrl = avatar;
                if (!string.IsNullOrEmpty(avatar))
                {
                    FBHelper.LoadImgFromURL(avatar, (Texture pictureTexture) =>
                    {
                        // A null texture from a failed load leaves the default avatar in place.
                        if (pictureTexture != null)
                            m_avatarImage.texture = pictureTexture;
                    });
                }                
            }            
        }
    }

    /// <summary>
    /// The frame is hidden for good here. The ready marker shows only for players whose data is
    /// ready.
    /// </summary>
    public void SetWating(bool bReady)
    {
        m_frameImage.enabled = false;
        m_readyImage.enabled = bReady;
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
