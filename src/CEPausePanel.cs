/*
 * In-game pause popup: DisplayPopup freezes play by disabling inputs, setting Time.timeScale to
 * zero and telling CETrackManager to pause, then brings in the UIPanel and binds the button
 * handlers. OnHide, reached from the resume button, undoes those steps and resumes the track.
 * m_isDisplayed makes both calls return early when repeated, so a second pause or resume does
 * nothing. Quit and retry leave through CESceneManager scene loads after stopping ambient track
 * sound and showing the loading popup.
 */
using UnityEngine;

public class CEPausePanel : Singleton< CEPausePanel > 
{
    [SerializeField]
    private UIButton m_resumeButton;
    [SerializeField]
    private UIButton m_quitButton;
    [SerializeField]
    private UIButton m_retryButton;
    [SerializeField]
    private UIStateToggleBtn m_muteButton;
    [SerializeField]
    private UIStateToggleBtn m_vibrationsToggleButton;
    [SerializeField]
    private UIStateToggleBtn m_inputTypeButton;
    [SerializeField]
    private UIButton m_displayControlsButton;

    /// <summary>
    /// Guards DisplayPopup and OnHide against running twice in a row.
    /// </summary>
    private bool m_isDisplayed = false;
    /// <summary>
    /// Fetched from this object the first time the popup is shown or hidden.
    /// </summary>
    private UIPanel m_panel;

    public override void InitializeComponent()
    {
    }

    /// <summary>
    /// Repeated clicks while the popup is open are ignored by DisplayPopup.
    /// </summary>
    public void OnPauseButtonClick()
    {
        DisplayPopup();
    }

    private void DisplayPopup()
    {
        if( m_isDisplayed ) {
            return;
        }

        Singleton< InputsManager >.Instance.Disable();
        // A zero time scale stops time-driven updates while the popup is open; OnHide sets it back
        // to one.
        Time.timeScale = 0.0f;
        m_isDisplayed = true;
		
		if( m_panel == null ) {
			m_panel = GetComponent< UIPanel >();
		}
		// Brought in going forwards by the panel's index; OnHide dismisses it in the same
		// direction.
		UIPanelManager.instance.BringIn( m_panel.index, UIPanelManager.MENU_DIRECTION.Forwards );

        if( m_quitButton != null ) {
            // Handlers are bound each time the popup opens, since InitializeComponent binds
            // nothing.
            m_quitButton.SetValueChangedDelegate( OnQuitClick );
        }

        if( m_retryButton != null ) {
            m_retryButton.SetValueChangedDelegate( OnRetryClick );
        }

        if( m_resumeButton != null ) {
            m_resumeButton.SetValueChangedDelegate( OnResumeClick );
        }

        if( m_muteButton != null ) {
            // Detaching first keeps the state sync from running OnMuteClick, which has no
            // m_isDisplayed check; state 1 means muted.
            m_muteButton.SetValueChangedDelegate( null );
            m_muteButton.SetToggleState( CEOptionsManager.IsSoundMute() ? 1 : 0 );
            m_muteButton.SetValueChangedDelegate( OnMuteClick );
        }

        if( m_vibrationsToggleButton != null ) {
            // Detached the same way, as m_isDisplayed is already true here.
            m_vibrationsToggleButton.SetValueChangedDelegate( null );
            // State 0 means vibrations on.
            m_vibrationsToggleButton.SetToggleState( CEOptionsManager.IsUsingVibrations() ? 0 : 1 );
            m_vibrationsToggleButton.SetValueChangedDelegate( OnVibrationClick );
        }

        if( m_inputTypeButton != null ) {
            m_inputTypeButton.SetValueChangedDelegate( null );
            // The input type number is used directly as the toggle state.
            m_inputTypeButton.SetToggleState( CEOptionsManager.GetInputType() );
            m_inputTypeButton.SetValueChangedDelegate( OnInputTypeClick );
        }

        if( m_displayControlsButton != null ) {
            m_displayControlsButton.SetValueChangedDelegate( OnDisplayControlsClick );
        }

        // Runs after the panel is shown and the handlers are bound.
        Singleton< CETrackManager >.Instance.OnPause();
    }
	
    void OnHide()
    {
        if( !m_isDisplayed ) {
            return;
        }
		
        Singleton< InputsManager >.Instance.Enable();
		
		if( m_panel == null ) {
			m_panel = GetComponent< UIPanel >();
		}

        // Within this class, only here is normal time speed restored.
        Time.timeScale = 1.0f;
        m_isDisplayed = false;
        UIPanelManager.instance.Dismiss( UIPanelManager.MENU_DIRECTION.Forwards );

        Singleton< CETrackManager >.Instance.OnResume();
    }

    void OnDestroy()
    {
        m_resumeButton = null;
        m_quitButton = null;
        m_retryButton = null;
        m_muteButton = null;
        m_vibrationsToggleButton = null;
        m_inputTypeButton = null;
        m_panel = null;
    }
	
    void OnQuitClick( IUIObject uiObject ) 
    {
        // Ends ambient track sound before showing the loading popup and loading the home scene at
        // its HOME panel.
        CEAmbientSound.OnTrackEnd();

        Singleton< CELoadingPopup >.Instance.Display();
        Singleton< CEClickSoundManager >.Instance.PlaySound();
        Singleton< CESceneManager >.Instance.LoadHomeScene( CEMenuManager.Panels.HOME );
    }

    void OnRetryClick( IUIObject uiObject )
    {
        CEAmbientSound.OnTrackEnd();

        Singleton< CELoadingPopup >.Instance.Display();
        Singleton< CEClickSoundManager >.Instance.PlaySound();
        // Reloads the current track by asking CESceneManager for its own track index.
        Singleton< CESceneManager >.Instance.LoadTrackScene( Singleton< CESceneManager >.Instance.GetTrackIdx() );
    }

    void OnResumeClick( IUIObject uiObject )
    {
        OnHide();
    }
	
    void OnInputTypeClick( IUIObject uiObject )
    {
        Singleton< CEClickSoundManager >.Instance.PlaySound();
        CEOptionsManager.SetInputType( m_inputTypeButton.StateNum );
        // Lets CETrackManager react to the new input type while paused; analytics tags this as the
        // in-game change.
        Singleton< CETrackManager >.Instance.OnInputTypeChanged();

        Singleton< Analytics >.Instance.SendEvent( "Options", "inputs", "ingame", m_inputTypeButton.StateNum );
    }

    void OnMuteClick( IUIObject uiObject )
    {
        Singleton< CEClickSoundManager >.Instance.PlaySound();
        if( m_muteButton.StateNum == 0 ) {
            CEOptionsManager.SetMuteOn( false );
        }
        else if( m_muteButton.StateNum == 1 ) {
            CEOptionsManager.SetMuteOn( true );
        }
    }
	
    void OnVibrationClick( IUIObject uiObject )
    {
        // A state change while the popup is hidden writes nothing.
        if( !m_isDisplayed ) {
            return;
        }

        Singleton< CEClickSoundManager >.Instance.PlaySound();
        if( m_vibrationsToggleButton.StateNum == 0 ) {
            CEOptionsManager.SetUsingVibrations( true );
        }
        else if( m_vibrationsToggleButton.StateNum == 1 ) {
            CEOptionsManager.SetUsingVibrations( false );
        }
    }
	
    void OnDisplayControlsClick( IUIObject uiObject )
    {
        Singleton< CEClickSoundManager>.Instance.PlaySound();
        // Opens the controls popup on top of the pause popup without calling OnHide.
        Singleton< CEControlsPopup >.Instance.Display();
    }
}
