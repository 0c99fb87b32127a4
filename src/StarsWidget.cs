/*
 * Shows up to three stars in one of two rows of three images in m_stars. Values 0 to 3 use row A
 * (indices 0 to 2), and values 4 to 7 use row B (indices 3 to 5).
 */
using UnityEngine;
using UnityEngine.UI;

public class StarsWidget : MonoBehaviour
{
    [SerializeField] private GameObject m_layerA;
    [SerializeField] private GameObject m_layerB;
    [SerializeField] private Image[] m_stars;


    void Start()
    {
        
    }

    public void SetAlpha(float a){
        for(int i=0; i < m_stars.Length; i++)
            m_stars[i].color = new Color(a, a,a, a);
    }

    public void SetStars(int num){
        m_layerA.SetActive(num <= 3);
        m_layerB.SetActive(num > 3);

        // For 6, the offset is 3 and 6 % 4 + 1 = 3, so all of row B lights.
        int curNumStars = num % 4;
        int offsetInd = (num / 4) * 3;
        if(offsetInd == 3)
            curNumStars += 1;

        for(int i=0; i < 3; i++)
            m_stars[offsetInd + i].enabled = (i+1 <= curNumStars);
    }

    // Update is called once per frame
    void Update()
    {

    }
}
