/*
 * Progress overlay: Show and Hide toggle its GameObject, and both UpdateProcessStep overloads set
 * the fill image's fillAmount, either directly or as step over max.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoadingLayer : MonoBehaviour {

    [SerializeField]
    private Image m_loadingFillImage;
    // Use this for initialization
    void Start()
    {
    }

    public void Show()
    {
        gameObject.SetActive(true);
    }

    public void UpdateProcessStep(float process)
    {
        m_loadingFillImage.fillAmount = process;
    }

    public void UpdateProcessStep(int step, int max)
    {
        // Multiplying by 1f forces float division, so step 3 of max 4 gives 0.75 rather than
        // integer 0.
        m_loadingFillImage.fillAmount = step * 1f / max;
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    // Update is called once per frame
    void Update()
    {
    }
}
