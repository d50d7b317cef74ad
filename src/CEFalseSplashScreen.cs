/*
 * Timed splash screen: it records the start time, caps the frame rate at 60, and loads the menu's
 * home panel once the set number of seconds has passed.
 */
using UnityEngine;
using System.Collections;

public class CEFalseSplashScreen : FlashReadyMonoBehaviour
{
	private float		m_startTime;
	[SerializeField]
	private float		m_timeBeforeHomeScene = 8.0f;

	public override void InitializeComponent()
	{
		m_startTime = Time.time;
		Application.targetFrameRate = 60;
		StartCoroutine(InitFacebook());
	}

	private IEnumerator InitFacebook()
	{
		yield return new WaitForSeconds(0.1f);
	}

	private void Update()
	{
		if (Time.time - m_startTime > m_timeBeforeHomeScene)
		{
			CESceneManager.Instance.LoadHomeScene(CEMenuManager.Panels.HOME);
		}
	}
}
