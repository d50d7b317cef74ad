using UnityEngine;

/**
 * Makes a button rotate endlessly.
 */
public class CERotatingButton : FlashReadyMonoBehaviour 
{
	/**
	 * Cached version of the transform component.
	 */
	private Transform m_transform = null;
	/**
	 * The button we wanna rotate.
	 */
	private UIButton m_button = null;
	/**
	 * The angle of rotation.
	 */
	public float m_rotationAngle = -45;
	/**
	 * The time we wait before rotating.
	 */
	public float m_timeBetweenRotation = 0.5f;
	/**
	 * Time since last rotation, this is not the last one, the next one.
	 */
	private float m_fTimeSinceLastRotation;
	/**
	 * Determines if we must rotate.
	 */
	private bool m_mustRotate = true;
	/**
	 * If we want steps or continuous rotation.
	 */
	public bool m_useSteps = true;

	/**
	 * Call once when initialized.
	 */
	public override void InitializeComponent() 
	{
		m_transform = transform;
		m_button = GetComponent<UIButton>();
		m_fTimeSinceLastRotation = 0.0f;
		m_mustRotate = false;
	}

	/**
	 * When the component is destroyed.
	 */
	private void OnDestroy()
	{
		// Dropping references on destroy keeps the destroyed object from holding on to the
		// transform and button.
		m_transform = null;
		m_button = null;
	}
	
	/**
	 * Update called every frame.
	 */	
	private void Update ()
	{	
		// Rotation stays off until Hide(false) is called, because InitializeComponent clears
		// m_mustRotate.
		if (m_mustRotate == false) 
		{
			return;
		}
		
		// In step mode the button turns by the full angle once per interval. Otherwise the angle
		// is treated as degrees per second.
		if (m_useSteps == true) 
		{
			// Update time elapsed since last rotation
			m_fTimeSinceLastRotation += Time.deltaTime;
			// Check if as much time has elapsed as we need between rotations
			if (m_fTimeSinceLastRotation >= m_timeBetweenRotation)
			{
				// If so remove that amount because we have now actioned one rotation.
				m_fTimeSinceLastRotation -= m_timeBetweenRotation;
				// Rotate our cog.
				m_transform.Rotate(m_transform.forward, m_rotationAngle);
			}
		}
		else 
		{
			// Continuous mode scales the angle by smoothDeltaTime, so -45 turns about -45 degrees
			// each second.
			m_transform.Rotate(m_transform.forward, m_rotationAngle * Time.smoothDeltaTime);
		}
	}

	/**
	 * Hide the rotating button.
	 */
	public void Hide(bool hideButton)
	{
		// Hiding also stops the rotation, and showing restarts it.
		m_button.Hide(hideButton);
		m_mustRotate = !hideButton;
	}
}
