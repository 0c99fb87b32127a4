/*
 * A rhythm-game tile in one lane. SetInfo sizes and places it from its start time and duration,
 * and Update slides it down each frame as GameplayView's music time advances. Tiles longer than
 * 0.5 are long notes that must be held. OnTapDown starts the tap, Update grows the hold fill while
 * the press lasts, and OnTapUp scores PERFECT or GREAT and fades the tile. If the tile's end time
 * passes while it is untapped, it reports MISS and ends the game.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TileEntry : MonoBehaviour
{
    [SerializeField]
    private Image m_image;

    [SerializeField]
    private Image m_longNodeImage;

    [SerializeField]
    private TextMeshProUGUI m_timeText;

    [SerializeField]
    private Mask m_tapMask;

    [SerializeField]
    private Image m_tapFillImage;

    [SerializeField]
    private Image m_tapTopImage;

    /// <summary>
    /// m_tapDuration is -1 until tapped. OnTapDown sets it to 0 or more, which also turns IsTapable
    /// off.
    /// </summary>
    private bool m_bIsPerfect = false;
    private float m_tapDuration = 0;
    private float m_beginOfTapTime = 0;
    private bool m_bTapping = false;

    [SerializeField]
    private GameObject m_holdLineGO;

    private float m_height;
    private float m_time;
    private float m_duration;
    private int m_lane;

    private bool m_bLongNode;

    public bool IsTapable
    {
        get { return !m_bTapping && m_tapDuration < 0f; }
    }

    public RectTransform rectTransform
    {
        get { return m_image.rectTransform; }
    }

    // Use this for initialization
    void Start()
    {

    }

    public float height
    {
        get { return this.m_height; }
    }

    public float time
    {
        get { return this.m_time; }
    }

    public int GetLane()
    {
        return m_lane;
    }

    public void Reset()
    {
        gameObject.SetActive(true);
        m_tapMask.gameObject.SetActive(false);

        m_tapDuration = -1f;
        m_bTapping = false;
        m_image.color = Color.black;
        this.m_bIsPerfect = false;
        // Recolors and repositions from the current music time, but keeps the duration, lane and
        // long-note state set by SetInfo.
        m_image.rectTransform.anchoredPosition = new Vector2(this.rectTransform.anchoredPosition.x, 150 * 6.4F * (this.m_time - GameplayView.Instance.musicTime));
    }

    public void HighLight()
    {
        this.m_image.color = Color.grey;
    }

    public void SetInfo(float duration, float time, int lane)
    {
        m_tapDuration = -1f;
        m_bTapping = false;

        this.m_time = time;
        this.m_lane = lane;

        this.m_duration = duration;
        this.m_height = duration;

        // Times are scaled by 150 * 6.4 = 960, so a tile lasting 0.5 is 480 tall and a tile at
        // time 2 is placed 1920 up.
        m_image.rectTransform.sizeDelta = new Vector2(m_image.rectTransform.sizeDelta.x, 150 * 6.4F * duration);

        this.rectTransform.anchoredPosition = new Vector2(this.rectTransform.anchoredPosition.x, 150 * 6.4F * this.time );

        // A zero or negative time or duration draws the tile at half alpha and makes the long-note
        // image transparent. Update returns early for such tiles, so they never move, fill or
        // miss.
        if (m_height <= 0 || m_time <= 0)
        {
            m_image.color = new Color(0f, 0f, 0f, 0.5f);
            m_longNodeImage.color = new Color(0f, 0f, 0f, 0f);
        }
        m_tapMask.gameObject.SetActive(false);

        // Only durations over 0.5 are long notes; exactly 0.5 counts as a plain tap.
        m_bLongNode = m_duration > 0.5f;
        m_longNodeImage.gameObject.SetActive(m_bLongNode);

        this.m_holdLineGO.SetActive(m_bLongNode);

        m_bIsPerfect = false;
    }

    public void OnTapDown(float tapTime)
    {
        // Any press after the first is ignored, because m_tapDuration is already 0 or more.
        if (m_tapDuration >= 0f)
        {
            return;
        }
        m_tapMask.gameObject.SetActive(true);
        m_tapDuration = 0f;
        m_bTapping = true;
        m_bIsPerfect = false;

        // A short tile completes at once, with its full duration counted as tapped. It is perfect
        // when music time lies within m_time to m_time + m_duration.
        if (!m_bLongNode)
        {
            m_tapDuration = m_duration;
            m_bTapping = false;

            if (GameplayView.Instance.musicTime >= m_time && GameplayView.Instance.musicTime <= m_time + m_duration)
            {
                m_bIsPerfect = true;
            }
        }
        else
        {
            // A press outside the tile counts its hold from the press.
            m_beginOfTapTime = GameplayView.Instance.musicTime;
            // Example: a tile at time 10 lasting 2, pressed at tapTime 10.5, gets m_tapDuration =
            // 0.508. The hold start is backdated by 0.508 so Update keeps counting from there. The
            // tap is perfect because 10.5 < 11, the tile's midpoint.
            if (tapTime > m_time && tapTime < m_time + m_duration)
            {
                m_tapDuration = (tapTime - m_time + 0.008f);
                m_beginOfTapTime = GameplayView.Instance.musicTime - (tapTime - m_time + 0.008f);
                m_bIsPerfect = tapTime < m_time + m_duration / 2f;
            }
        }

        SetTapImage();
    }

    private void SetTapImage()
    {
        // Fill height and top-marker position both track m_tapDuration with the same 960 factor.
        m_tapFillImage.rectTransform.sizeDelta = new Vector2(m_tapFillImage.rectTransform.sizeDelta.x, 150 * 6.4F * m_tapDuration);
        m_tapTopImage.rectTransform.anchoredPosition = new Vector2(m_tapTopImage.rectTransform.anchoredPosition.x, 150 * 6.4F * m_tapDuration);
    }

    public void OnTapUp()
    {
        this.m_bTapping = false;
        // The hint appears at the parent's x with y forced to 0.
        var vPos = (Vector2)this.transform.parent.localPosition;
        vPos.y = 0f;

        if (m_tapDuration >= 0f)
        {
            // Perfect needs a perfect press and, for a long note, a hold over 70% of its duration;
            // a tile lasting 2 needs more than 1.4. PERFECT adds 2 to the statistic, GREAT adds 1.
            if (m_bIsPerfect && (!m_bLongNode || m_tapDuration > m_duration * 0.7f))
            {
                GameplayView.Instance.IncStatictise(2);
                DamageHintMgr.Instance.AddDamageInfo("PERFECT", vPos, DamageInfo.DamageType.Crit);
            }
            else
            {
                DamageHintMgr.Instance.AddDamageInfo("GREAT", vPos, DamageInfo.DamageType.Normal);
                GameplayView.Instance.IncStatictise(1);
            }
        }

        // Halves the alpha of every child Image, then makes the main image fully transparent.
        List<Image> listImages = new List<Image>(gameObject.GetComponentsInChildren<Image>());
        foreach (var image in listImages)
        {
            Color c = image.color;
            c.a = c.a / 2;
            image.color = c;
        }
        m_image.color = new Color(0, 0, 0, 0);
    }

    // Update is called once per frame
    private void Update()
    {
        if (m_height <= 0 || m_time <= 0)
            return;

        if (m_bTapping)
        {
            // Hold length is measured from m_beginOfTapTime and capped at the tile's duration.
            m_tapDuration = GameplayView.Instance.musicTime - m_beginOfTapTime;
            if (m_tapDuration > m_duration)
            {
                m_tapDuration = m_duration;
            }
            SetTapImage();
        }

        // Once the tile's end has passed during play, there are three cases. Untapped means MISS
        // and Endgame. Still held means the hold is scored through OnTapUp and the tile is hidden.
        // Otherwise the tile is simply hidden.
        if (GameplayView.Instance.IsPlaying && m_time + m_duration < GameplayView.Instance.musicTime)
        {
            // check if missed
            var vPos = (Vector2)this.transform.parent.localPosition;
            vPos.y = 0f;

            if (this.m_tapDuration < 0)
            {
                DamageHintMgr.Instance.AddDamageInfo("MISS", vPos, DamageInfo.DamageType.Buff);
                GameplayView.Instance.Endgame(this);
            }
            else if (m_bTapping)
            {
                OnTapUp();
                gameObject.SetActive(false);
            }
            else
            {
                gameObject.SetActive(false);
            }
        }
        // Position is the time left until the tile's start times 960, so it reaches 0 when music
        // time equals m_time.
        m_image.rectTransform.anchoredPosition = new Vector2(this.rectTransform.anchoredPosition.x, 150 * 6.4F * (this.m_time - GameplayView.Instance.musicTime));
    }
}
