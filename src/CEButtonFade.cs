/*
 * Coroutine that fades a button: it sets the button's alpha to the starting value, waits the
 * delay, then lowers alpha each frame at a fixed rate until it reaches or passes the end value.
 */
using UnityEngine;
using System.Collections;

public class CEButtonFade : MonoBehaviour
{
	public UIButton		m_button;
	public float		m_endAlpha;
	public float		m_startingAlpha	= 1;
	public float		m_fadeDelay		= 1;
	public float		m_fadeDuration	= 2;

	private IEnumerator Start()
	{
		Color newColor = m_button.Color;
		float currentAlpha = m_startingAlpha;
		newColor.a = currentAlpha;
		m_button.Color = newColor;
		// This rate makes the fade last m_fadeDuration seconds; for example, going from 1 to 0
		// over 2 seconds lowers alpha by 0.5 per second.
		float alphaPerSecond = (m_startingAlpha - m_endAlpha) / m_fadeDuration;
		
		yield return new WaitForSeconds(m_fadeDelay);
		
		while (currentAlpha > m_endAlpha)
		{
			currentAlpha -= Time.deltaTime * alphaPerSecond;
			newColor.a = currentAlpha;
			m_button.Color = newColor;
			yield return null;
		}
	}
	
	private void OnDestroy()
	{
		m_button = null;
		StopAllCoroutines();
	}
}
