using UnityEngine;

/// <summary>
/// Touch zone of the race, read from the EZ GUI button on its object: pressed while the button is
/// held down, and its delegates are called when the button is tapped.
/// </summary>
public class EZGuiInputZone : IButton
{
	public delegate void InputZoneDelegate(IButton button);

	private UIButton m_button;
	private InputZoneDelegate m_onTap;

	public override void InitializeComponent()
	{
		InitButton();
	}

	void OnDestroy()
	{
		m_button = null;
		m_onTap = null;
	}

	#region public methods

	/// <summary>
	/// Binds the zone to its object's button, once.
	/// </summary>
	public override void InitButton()
	{
		if (m_button == null)
		{
			m_button = GetComponent<UIButton>();
			m_button.AddValueChangedDelegate(OnButtonTapped);
		}
	}

	public bool IsClicked()
	{
		return IsInputAllowed() && m_button.controlState == UIButton.CONTROL_STATE.ACTIVE;
	}

	public void RegisterDelegate(InputZoneDelegate onTap)
	{
		m_onTap += onTap;
	}

	public SpriteText GetSpriteText()
	{
		return m_button.spriteText;
	}

	public void SetColor(Color color)
	{
		m_button.Color = color;
	}

	#endregion

	#region private methods

	private void OnButtonTapped(IUIObject uiObject)
	{
		if (IsInputAllowed() && m_onTap != null)
		{
			m_onTap(this);
		}
	}

	private bool IsInputAllowed()
	{
		InputsManager inputsManager = Singleton<InputsManager>.Instance;
		return enabled && (inputsManager == null || inputsManager.enabled);
	}

	#endregion
}
