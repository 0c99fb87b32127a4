using UnityEngine;

/// <summary>
/// Holds the AudioSource that plays the song.
/// </summary>
public class AudioProcessor : MonoBehaviour
{
    [SerializeField]
    private AudioSource m_audioSource;

    public AudioSource audioSource
    {
        get { return m_audioSource; }
    }

    public void SetClip(AudioClip clip)
    {
        m_audioSource.clip = clip;
    }
}
