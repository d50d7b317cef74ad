using UnityEngine;

/**
 * Class to display the needle of the speedometer.
 */
public class CESpeedNeedle : Singleton<CESpeedNeedle>
{
	/**
	 * Angle of the needle when immobile.
	 */
	[SerializeField]
	private float m_immobileAngle = -60.0f;
	/**
	 * Maximum speed angle.
	 */
	[SerializeField]
	private float m_maxSpeedAngle = 60.0f;
	/**
	 * Maximum displayed speed.
	 */
	[SerializeField]
	private float m_maxDisplayedSpeed = 160.0f;
	/**
	 * Speed coef.
	 */
	private float m_speedCoef;
	/**
	 * Cached version of the needle's transform.
	 */
	private Transform m_transform;

	/**
	 * Init.
	 */
	public override void InitializeComponent ()
	{
		m_transform = transform;
	}
	
	/**
	 * When the component is destroyed.
	 */
	private void OnDestroy()
	{
		m_transform = null;
	}

	/**
	 * Display the speed.
	 */
	public void DisplaySpeed(float speed)
	{
		Vector3 euler = m_transform.eulerAngles;
		// The angle is linear in speed. A speed of 0 gives m_immobileAngle, and
		// m_maxDisplayedSpeed gives m_maxSpeedAngle.
		euler.z = m_immobileAngle + m_speedCoef * speed;
		m_transform.eulerAngles = euler;
	}

	/**
	 * Init the maximum speed that is displayed by the needle.
	 */
	public void SetMaxDisplayedSpeed(float maxSpeed)
	{
		m_maxDisplayedSpeed = maxSpeed;
		// SetMaxDisplayedSpeed must run before DisplaySpeed, or the coefficient stays 0 and the
		// needle never moves. With the defaults, 120 degrees spread over 160 gives 0.75 degrees
		// per unit of speed.
		m_speedCoef = (m_maxSpeedAngle - m_immobileAngle) / m_maxDisplayedSpeed;
	}
}
