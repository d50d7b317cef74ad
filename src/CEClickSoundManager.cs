/*
 * Singleton holding two audio sources; each click plays one of them, the ok sound by default and
 * the error sound when passed false.
 */
using UnityEngine;

public class CEClickSoundManager : Singleton<CEClickSoundManager>
{
	public AudioSource		m_clickOkSound;
	public AudioSource		m_clickErrorSound;
	
	public override void InitializeComponent()
	{
		
	}
	
	private void OnDestroy()
	{
		m_clickOkSound = null;
		m_clickErrorSound = null;
	}
	
	public void PlaySound(bool clickOk = true)
	{
		if (clickOk)
			m_clickOkSound.Play();
		else
			m_clickErrorSound.Play();
	}
}
