// Stand-in for the EZ GUI library's UIProgressBar (not the library's code).
using UnityEngine;

public class UIProgressBar : AutoSpriteControlBase
{
	[SerializeField] private float m_value;

	/// <summary>The filled part, 0 to 1.</summary>
	public float Value
	{
		get { return m_value; }
		set { m_value = Mathf.Clamp01(value); }
	}
}
