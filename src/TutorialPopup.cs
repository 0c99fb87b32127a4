/*
 * Teaches tap timing with one falling tile. Update lowers the tile as a countdown runs from 2 to
 * -0.5 and then restarts it, while two hint images sway from side to side. A tap inside the hit
 * window shows a sliding "perfect" image and freezes the tile. Any tap lights the fill image and
 * blocks further taps until a tap during the perfect state restarts the run.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class TutorialPopup : MonoBehaviour
{
	private const int		TILE_UNIT_NUM = 20;
	private const float		SCREEN_WIDTH = 720.0f;
	private const float		SCREEN_HEIGHT = 960.0f;

	[SerializeField]
	private Image			m_tapImage;
	[SerializeField]
	private Image			m_tapFillImage;
	[SerializeField]
	private Image			m_dummyImage;
	[SerializeField]
	private Image			m_tapHereImage;
	[SerializeField]
	private Image			m_moreScoreImage;
	[SerializeField]
	private Image			m_perfectImage;
	[SerializeField]
	private EventTrigger	m_trigger;

	private float			m_tileCountdown = 0;
	private float			m_tileHeight = 0;

	void Start()
	{
		// The hit window in countdown units is 20 * 20 / 1536 ≈ 0.26, about 250 units of y at 960
		// per unit.
		m_tileHeight = TILE_UNIT_NUM * 20.0f / 1536.0f;
		ResetTile();
		EventTrigger.Entry entry = new EventTrigger.Entry();
		entry.eventID = EventTriggerType.PointerDown;
		entry.callback.AddListener((data) => { OnPointerDownDelegate((PointerEventData)data); });
		m_trigger.triggers.Add(entry);
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}

	public void Show()
	{
		gameObject.SetActive(true);
	}

	public void ResetTile()
    {
		m_tapFillImage.enabled = false;
		m_tileCountdown = 2.0f;
		// y is 960 per countdown unit, so a countdown of 2 places the tile at y 1920.
		Vector2 position = new Vector2(m_tapImage.rectTransform.anchoredPosition.x, SCREEN_HEIGHT * m_tileCountdown);
		m_tapImage.rectTransform.anchoredPosition = position;
		float dummyWidth = m_dummyImage.rectTransform.rect.width;
		float tapHereWidth = m_tapHereImage.rectTransform.rect.width;
		float moreScoreWidth = m_moreScoreImage.rectTransform.rect.width;
		m_tapHereImage.enabled = true;
		m_moreScoreImage.enabled = true;
		m_perfectImage.enabled = false;
		// Each reset replaces the looping tween on this object; a perfect tap cancels it.
		LeanTween.cancel(gameObject);
		// Ping-pongs from -0.45 to 0.45 over 3 s. The two hints move in opposite directions, each
		// by the share of free width beside it; at 0.45 the tap-here image sits at 0.45 *
		// (dummyWidth - its width).
		LeanTween.value(gameObject, -0.45f, 0.45f, 3.0f).setLoopPingPong().setOnUpdate((float val) => {
			m_tapHereImage.rectTransform.anchoredPosition = new Vector2(val * (dummyWidth - tapHereWidth), m_tapHereImage.rectTransform.anchoredPosition.y);
			m_moreScoreImage.rectTransform.anchoredPosition = new Vector2(-val * (dummyWidth - moreScoreWidth), m_moreScoreImage.rectTransform.anchoredPosition.y);
		});
    }

	private void Update()
	{
		if (m_perfectImage.enabled)
		{
			return;
		}

		// The tile falls until the countdown reaches -0.5 (y = -480), and then a new run begins.
		if (m_tileCountdown > -0.5f)
		{
			m_tileCountdown -= Time.deltaTime;
			Vector2 position = new Vector2(m_tapImage.rectTransform.anchoredPosition.x, SCREEN_HEIGHT * m_tileCountdown);
			m_tapImage.rectTransform.anchoredPosition = position;
		}
        else
        {
			ResetTile();
        }
	}

	public void OnPointerDownDelegate(PointerEventData data)
	{
		// After the first tap, further taps only restart the run, and only while the perfect image
		// is showing.
		if (m_tapFillImage.enabled)
		{
			if (m_perfectImage.enabled)
			{
				ResetTile();
			}
			return;
		}
		Debug.Log("OnPointerDownDelegate called.");

		// A tap is perfect when the countdown is between -0.26 and 0, that is y between about -250
		// and 0. For example, countdown -0.1 gives y -96 and counts.
		if (m_tileCountdown < 0.0f && m_tileCountdown + m_tileHeight > 0.0f)
		{
			Debug.Log("perfect.");
			LeanTween.cancel(gameObject);
			m_tapHereImage.enabled = false;
			m_moreScoreImage.enabled = false;
			m_perfectImage.enabled = true;
			// The perfect image slides in from x = -720 to 0 over 0.5 s.
			LeanTween.value(gameObject, -1.0f, 0.0f, 0.5f).setOnUpdate((float val) => {
				m_perfectImage.rectTransform.anchoredPosition = new Vector2(val * SCREEN_WIDTH, m_perfectImage.rectTransform.anchoredPosition.y);
			});
		}

		// Set even on a miss, so only one tap counts per run. After a miss, the player waits for
		// ResetTile to clear this.
		m_tapFillImage.enabled = true;
	}
}
