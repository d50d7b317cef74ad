using UnityEngine;

/// <summary>
/// Popup of the pause panel showing the race controls until its close button is tapped.
/// </summary>
public class CEControlsPopup : Singleton<CEControlsPopup>
{
	/// <summary>
	/// What the popup shows, close button included; hidden until Display.
	/// </summary>
	[SerializeField]
	private GameObject m_content;

	[SerializeField]
	private UIButton m_closeButton;

	public override void InitializeComponent()
	{
		m_content.SetActive(false);
		m_closeButton.SetValueChangedDelegate(OnCloseClick);
	}

	void OnDestroy()
	{
		m_content = null;
		m_closeButton = null;
	}

	public void Display()
	{
		m_content.SetActive(true);
	}

	private void OnCloseClick(IUIObject uiObject)
	{
		Singleton<CEClickSoundManager>.Instance.PlaySound();
		m_content.SetActive(false);
	}
}
