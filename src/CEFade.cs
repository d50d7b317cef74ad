/*
 * Fades the renderer's material alpha from the starting value at m_fadeSpeed per second, starting
 * on initialization unless turned off. A positive speed raises alpha and a negative one lowers it.
 */
using UnityEngine;

public class CEFade : FlashReadyMonoBehaviour
{
	[SerializeField]
	private float		m_fadeSpeed		= 1.0f;
	[SerializeField]
	private float		m_startingAlpha	= 1.0f;
	[SerializeField]
	private bool		m_fadeAtStart	= true;

	private bool 		m_isFading;
	private Material	m_material;
	private Color		m_materialColor;

	public override void InitializeComponent()
	{
		m_material = GetComponent<Renderer>().material;
		if (m_fadeAtStart)
			StartFade();
	}

	private void OnDestroy()
	{
		m_material = null;
	}

	public void StartFade()
	{
		m_isFading = true;
		m_materialColor = m_material.GetColor("_Color");
		m_materialColor.a = m_startingAlpha;
		m_material.SetColor("_Color", m_materialColor);
	}

	private void Update()
	{
		if (m_isFading)
		{
			m_materialColor.a += Time.smoothDeltaTime * m_fadeSpeed;
			// Once alpha leaves 0..1, it is clamped to the edge it crossed and the fade ends.
			if (m_materialColor.a < 0 || m_materialColor.a > 1)
			{
				m_materialColor.a = Mathf.Clamp(m_materialColor.a, 0, 1);
				m_isFading = false;
			}
			m_material.SetColor("_Color", m_materialColor);
		}
	}
}
