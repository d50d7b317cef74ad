/*
 * End-of-game screen singleton. Display wires its two buttons to click handlers and, in game-plus
 * mode, replaces the title and body text with the alternate ending. The continue button plays the
 * click sound, shows the loading popup and reloads the menu scene on its home panel. The
 * more-games button plays the same sound and opens a store page chosen by platform.
 */
using UnityEngine;

public class CEEndGameScreen : Singleton<CEEndGameScreen>
{
	[SerializeField]
	private UIButton		m_moreGamesButton;
	[SerializeField]
	private UIButton		m_continueButton;
	
	public SpriteText		m_endText;
	public SpriteText		m_text;
	[SerializeField]
	private string			m_realEndText			= "CONGRATULATIONS ! YOU FINISHED THE GAME ! BUT ONLY BECAUSE CHUCK WALKER WANTED YOU TO...";
	public string			m_androidMoreGamesLink	= "https://moregames.example/android";
	public string			m_iosMoreGamesLink		= "https://moregames.example/ios";

	public override void InitializeComponent()
	{
		
	}
	
	public void Display(bool isInGamePlusMode)
	{
		if (m_continueButton != null) m_continueButton.AddValueChangedDelegate(OnHomeButtonClick);
		if (m_moreGamesButton != null) m_moreGamesButton.AddValueChangedDelegate(OnMoreGamesButtonClick);
	
		// Outside game-plus mode both texts keep what the scene set, and null text fields are
		// skipped.
		if (isInGamePlusMode && m_endText != null)
			m_endText.Text = "THE REAL END";
		if (isInGamePlusMode && m_text != null)
			m_text.Text = m_realEndText;
	}
	
	private void OnHomeButtonClick(IUIObject uiObject)
	{
		CEClickSoundManager.Instance.PlaySound(true);
		CELoadingPopup.Instance.Display();
		CESceneManager.Instance.LoadHomeScene(CEMenuManager.Panels.HOME);
	}
	
	private void OnMoreGamesButtonClick(IUIObject uiObject)
	{
		CEClickSoundManager.Instance.PlaySound(true);
		// The iOS link on iOS, the Android link on every other platform.
		Application.OpenURL(Application.platform == RuntimePlatform.IPhonePlayer ? m_iosMoreGamesLink : m_androidMoreGamesLink);
	}

	private void OnDestroy()
	{
		m_moreGamesButton = null;
		m_continueButton = null;

		m_text = null;
		m_endText = null;
	}
}
