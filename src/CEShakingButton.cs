using UnityEngine;

/**
 * Class to make a button scaling in and out.
 */
public class CEShakingButton : FlashReadyMonoBehaviour 
{
	/**
	 * Cached version of the transform component.
	 */
	private Transform m_transform;
	/**
	 * The maximum scale applied to the button.
	 */
	public Vector2 m_maxScale;
	/**
	 * The current scale.
	 */
	private float m_currentScale = 0.0f;
	/**
	 * The time the button must remain with the same scale.
	 */
	public float m_pauseTime = 2.0f;
	/**
	 * Speed of change between scales.
	 */
	public float m_scaleIncreaseSpeed = 1.0f;
	/**
	 * Internal variable to know if we must pause the effect.
	 */
	private float m_pauseBeginTime = -1;
	/**
	 * Determines if the scale is increasing.
	 */
	private bool m_isScaleIncreasing = true;
	/**
	 * Number of play during one sequence.
	 */
	public int m_playSuccessively = 2;
	/**
	 * Count play in sequence.
	 */
	private int m_currentPlayCnt = 0;

	/**
	 * Begin of Init.
	 */
	public override void InitializeComponent()
    {
		if (m_transform == null)
		{
			m_transform = transform;
		}
	}

	/**
	 * When the component is destroyed.
	 */
	private void OnDestroy()
	{
		m_transform = null;
	}

	/**
	 * Call every frame to update.
	 */ 
	private void Update()
	{
		// With m_pauseBeginTime at -1 the first pause has already expired, so the effect starts at
		// once.
		if (Time.time - m_pauseBeginTime > m_pauseTime)
		{
			if (m_isScaleIncreasing == true)
			{
				m_currentScale += m_scaleIncreaseSpeed * Time.smoothDeltaTime;
				// m_currentScale runs from 0 to 1 and blends the scale from 1 to m_maxScale. For
				// example, with m_maxScale.x of 1.2 and a value of 0.5, x becomes 1.1.
				if (m_currentScale >= 1.0f)
				{
					m_currentScale = 1.0f;
					m_isScaleIncreasing = false;
				}
				m_transform.localScale = new Vector3(
					1 + (m_maxScale.x - 1) * m_currentScale,
					1 + (m_maxScale.y - 1) * m_currentScale,
					1);
			}
			else 
			{
				m_currentScale -= m_scaleIncreaseSpeed * Time.smoothDeltaTime;
				if (m_currentScale <= 0.0f)
				{
					m_currentScale = 0.0f;
					m_isScaleIncreasing = true;
					m_currentPlayCnt++;
					// After m_playSuccessively full pulses, the button rests at scale 1 for
					// m_pauseTime seconds.
					if (m_currentPlayCnt >= m_playSuccessively)
					{
						m_currentPlayCnt = 0;
						m_pauseBeginTime = Time.time;
					}
				}
				m_transform.localScale = new Vector3(
					1 + (m_maxScale.x - 1) * m_currentScale,
					1 + (m_maxScale.y - 1) * m_currentScale,
					1);
			}
		}
	}
}
