using UnityEngine;

/// <summary>
/// On-screen stick made of four input zones around its centre; the stick leans toward the zones
/// held down.
/// </summary>
public class AnalogicStick : IButton
{
	[SerializeField] EZGuiInputZone m_leftZone;
	[SerializeField] EZGuiInputZone m_rightZone;
	[SerializeField] EZGuiInputZone m_upZone;
	[SerializeField] EZGuiInputZone m_downZone;

	/// <summary>
	/// Offset of the stick from its centre, each axis in -1..1 (x right, y up).
	/// </summary>
	[System.NonSerialized]
	public Vector2 m_stickPosition;

	public override void InitializeComponent()
	{
	}

	void OnDestroy()
	{
		m_leftZone = null;
		m_rightZone = null;
		m_upZone = null;
		m_downZone = null;
	}

	public override void InitButton()
	{
		m_stickPosition = Vector2.zero;
	}

	void Update()
	{
		m_stickPosition.x = GetAxis(m_leftZone, m_rightZone);
		m_stickPosition.y = GetAxis(m_downZone, m_upZone);
	}

	private static float GetAxis(EZGuiInputZone negativeZone, EZGuiInputZone positiveZone)
	{
		return (positiveZone.IsClicked() ? 1f : 0f) - (negativeZone.IsClicked() ? 1f : 0f);
	}
}
