using UnityEngine;

/// <summary>
/// Speed effect of a vehicle: particle systems scaled by the forward speed relative to the top
/// speed, stopped while the game camera looks to the rear.
/// </summary>
public class CECarFxSpeed : FlashReadyMonoBehaviour
{
	[SerializeField]
	private CEVelocityFX[] m_velocityFx;

	private float m_topSpeed = 1f;

	public override void InitializeComponent()
	{
	}

	void OnDestroy()
	{
		m_velocityFx = null;
	}

	#region public methods

	/// <summary>
	/// Starts the effects allowed by the quality setting and registers with the game camera.
	/// </summary>
	public void InitFx(float topSpeed)
	{
		m_topSpeed = topSpeed;
		int quality = CEQualityManager.GetQualitySettings();
		for (int i = 0; i < m_velocityFx.Length; i++)
		{
			m_velocityFx[i].Init(quality);
		}

		CEGameCamera gameCamera = Singleton<CEGameCamera>.Instance;
		if (gameCamera != null)
		{
			gameCamera.AddCarFx(this);
		}
	}

	public void UpdateFX(float forwardSpeed)
	{
		for (int i = 0; i < m_velocityFx.Length; i++)
		{
			if (m_velocityFx[i].m_canBeDisplayed)
			{
				m_velocityFx[i].UpdateFx(forwardSpeed / m_topSpeed);
			}
		}
	}

	public void OnRearViewEvent(bool isLookingRear)
	{
		for (int i = 0; i < m_velocityFx.Length; i++)
		{
			if (!m_velocityFx[i].m_canBeDisplayed)
			{
				continue;
			}
			if (isLookingRear)
			{
				m_velocityFx[i].particleSystem.Stop();
			}
			else
			{
				m_velocityFx[i].particleSystem.Play();
			}
		}
	}

	#endregion
}
