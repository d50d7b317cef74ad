/*
 * Options menu panel that mirrors and edits saved settings held by CEOptionsManager and
 * CEQualityManager through toggle buttons. InitializeComponent hooks the mute, vibration and back
 * buttons and, when their flags allow, the effects and camera distance toggles, hiding those
 * toggles otherwise. OnDisplay reloads the toggles from the saved settings and attaches the input
 * type, quality and difficulty handlers, and OnHide ends the displayed state. Every handler except
 * the back button returns early unless m_isDisplayed is true, so state changes made while syncing
 * do not write settings back.
 */
using UnityEngine;

public class CEOptionsPanel : Singleton< CEOptionsPanel > 
{
    [SerializeField]
	private UIStateToggleBtn m_inputTypeToggleBox;
    /// <summary>
    /// When false, the effects toggle is hidden at initialization and never gets a handler.
    /// </summary>
    public bool m_useActivateEffectsOption = false;
    [SerializeField]
    private UIStateToggleBtn m_activateEffectsToggleBox;
    /// <summary>
    /// Works like the effects flag, for the camera distance toggle.
    /// </summary>
    public bool m_useCameraDistance = false;
    [SerializeField]
    private UIStateToggleBtn m_cameraDistanceToggleBox;
    [SerializeField]
	private UIStateToggleBtn m_muteToggleBox;
    [SerializeField]
    private UIStateToggleBtn m_vibrationsToggleButton;
    [SerializeField]
    private UIButton m_backButton;
    [SerializeField]
	private UIStateToggleBtn m_graphicsQualityButton;
    [SerializeField]
    private UIStateToggleBtn m_difficultyButton;
	
    /// <summary>
    /// Set only at the end of OnDisplay and cleared by OnHide; handlers check it before acting.
    /// </summary>
    private bool m_isDisplayed = false;
	
    /// <summary>
    /// Registers handlers with AddValueChangedDelegate; the input type, quality and difficulty
    /// buttons only get their initial state here, since their handlers are attached in OnDisplay.
    /// </summary>
    public override void InitializeComponent() 
	{
        m_isDisplayed = false;
		if( m_activateEffectsToggleBox != null ) {
	        if( m_useActivateEffectsOption ) {
	            m_activateEffectsToggleBox.AddValueChangedDelegate( OnActivateEffectsClick );
	        }
	        else if( m_activateEffectsToggleBox != null ) {
	        	m_activateEffectsToggleBox.gameObject.SetActive(false);
	        }
		}

        if( m_cameraDistanceToggleBox != null ) {
            if( m_useCameraDistance ) {
                m_cameraDistanceToggleBox.AddValueChangedDelegate( OnCameraDistanceClick );
            }
            else if( m_cameraDistanceToggleBox != null ) {
                m_cameraDistanceToggleBox.gameObject.SetActive(false);
            }
        }

        if( m_inputTypeToggleBox != null ) {
            m_inputTypeToggleBox.SetToggleState( CEOptionsManager.GetInputType() );
        }

        if( m_graphicsQualityButton != null ) {
            m_graphicsQualityButton.SetToggleState( CEQualityManager.GetQualitySettings() );
        }

        if( m_difficultyButton != null ) {
            m_difficultyButton.SetToggleState( CEOptionsManager.GetDifficulty() );
        }

        m_muteToggleBox.AddValueChangedDelegate( OnMuteToogleBoxClick );
        if( m_vibrationsToggleButton != null ) {
            m_vibrationsToggleButton.AddValueChangedDelegate( OnVibrationToogleBoxClick );
        }
		m_backButton.AddValueChangedDelegate( OnBackButtonClick );
    }

    void OnDestroy()
    {
        m_inputTypeToggleBox = null;
        m_activateEffectsToggleBox = null;
        m_cameraDistanceToggleBox = null;
        m_muteToggleBox = null;
        m_vibrationsToggleButton = null;
        m_backButton = null;
        m_graphicsQualityButton = null;
        m_difficultyButton = null;
    }

    public void OnDisplay()
    {
        // Resets the back button scale and logs a page view before syncing the toggles.
        m_backButton.transform.localScale = Vector3.one;
        Singleton< Analytics >.Instance.RegisterPageView( "Options" );
		
        if( m_inputTypeToggleBox != null ) {
            // Set the state without the callback
            m_inputTypeToggleBox.SetValueChangedDelegate( null );
            m_inputTypeToggleBox.SetToggleState( CEOptionsManager.GetInputType() );
            m_inputTypeToggleBox.SetValueChangedDelegate( OnInputTypeClick );
        }

        if( m_graphicsQualityButton != null ) {
            // Set the state without the callback
            m_graphicsQualityButton.SetValueChangedDelegate( null );
            m_graphicsQualityButton.SetToggleState( CEQualityManager.GetQualitySettings() );
            m_graphicsQualityButton.SetValueChangedDelegate( OnQualityClick );
        }

        if( m_difficultyButton != null ) {
            // Set the state without the callback
            m_difficultyButton.SetValueChangedDelegate( null );
            m_difficultyButton.SetToggleState( CEOptionsManager.GetDifficulty() );
            m_difficultyButton.SetValueChangedDelegate( OnDifficultyClick );
        }
		
        // Effects toggle state 0 means effects on and 1 means off, the reverse of its boolean.
        if( m_activateEffectsToggleBox != null && m_useActivateEffectsOption ) {
            if( CEQualityManager.IsUsingEffects() ) {
				m_activateEffectsToggleBox.SetToggleState( 0 );
            }
            else {
                m_activateEffectsToggleBox.SetToggleState( 1 );
            }
        }

        if( m_useCameraDistance ) {
            m_cameraDistanceToggleBox.SetToggleState( CEQualityManager.GetCameraDistance() );
        }
		
		// Mute state 1 means muted; the listener volume is applied here along with the toggle
		// state.
		if( CEOptionsManager.IsSoundMute() ) {
			m_muteToggleBox.SetToggleState( 1 );
			AudioListener.volume = 0.0f;
		}
		else {
			m_muteToggleBox.SetToggleState( 0 );
			AudioListener.volume = 1.0f;
		}
		
        if( m_vibrationsToggleButton != null ) {
            if( CEOptionsManager.IsUsingVibrations() ) {
                m_vibrationsToggleButton.SetToggleState( 0 );
            }
            else {
                m_vibrationsToggleButton.SetToggleState( 1 );
            }
        }

        // Raised last so that handlers set off by the state changes above return early instead of
        // saving the values they were just given.
        m_isDisplayed = true;
    }
	
    void OnMuteToogleBoxClick( IUIObject uiObject )
    {
        if( !m_isDisplayed ) {
            return;
        }

        Singleton< CEClickSoundManager >.Instance.PlaySound();
        // State 0 unmutes and 1 mutes; any other state is ignored.
        if( m_muteToggleBox.StateNum == 0 ) {
			CEOptionsManager.SetMuteOn( false );
        }
        else if( m_muteToggleBox.StateNum == 1 ) {
			CEOptionsManager.SetMuteOn( true );
        }
    }

    void OnVibrationToogleBoxClick( IUIObject uiObject )
    {
        if( !m_isDisplayed ) {
            return;
        }
		
        Singleton< CEClickSoundManager >.Instance.PlaySound();
        // State 0 turns vibrations on and state 1 turns them off.
        if( m_vibrationsToggleButton.StateNum == 0 ) {
            CEOptionsManager.SetUsingVibrations( true );
        }
        else if( m_vibrationsToggleButton.StateNum == 1 ) {
            CEOptionsManager.SetUsingVibrations( false );
        }
    }

    void OnInputTypeClick( IUIObject uiObject )
    {
        if( !m_isDisplayed ) {
            return;
        }

        Singleton< CEClickSoundManager >.Instance.PlaySound();
        // The toggle's state number is stored directly as the input type and also sent as the
        // analytics value.
        CEOptionsManager.SetInputType( m_inputTypeToggleBox.StateNum );

        Singleton< Analytics >.Instance.SendEvent( "Options", "inputs", "menu", m_inputTypeToggleBox.StateNum );
    }

    void OnActivateEffectsClick( IUIObject uiObject )
    {
        if( !m_isDisplayed ) {
            return;
        }

        Singleton< CEClickSoundManager >.Instance.PlaySound();
        // State 0 means effects on.
        CEQualityManager.SetUsingEffects( m_activateEffectsToggleBox.StateNum == 0 );
    }

    void OnCameraDistanceClick( IUIObject uiObject )
    {
        // Both guards must pass, so a click while hidden or with the option disabled does nothing.
        if( !m_useCameraDistance ) {
            return;
        }
        if( !m_isDisplayed ) {
            return;
        }

        Singleton< CEClickSoundManager >.Instance.PlaySound();
        CEQualityManager.SetCameraDistance( m_cameraDistanceToggleBox.StateNum );
    }

    /// <summary>
    /// Not guarded by m_isDisplayed, so it always plays the click and returns to the HOME panel.
    /// </summary>
    public void OnBackButtonClick( IUIObject uiObject )
    {
        Singleton< CEClickSoundManager >.Instance.PlaySound();
		Singleton< CEMenuManager >.Instance.DisplayPanel( CEMenuManager.Panels.HOME );
    }

    void OnQualityClick( IUIObject uiObject )
    {
        if( !m_isDisplayed ) {
            return;
        }
            
        Singleton< CEClickSoundManager >.Instance.PlaySound();
        // Goes through the CEQualityManager instance, and the analytics event reads the setting
        // back after the change.
        Singleton< CEQualityManager >.Instance.ChangeQuality( m_graphicsQualityButton.StateNum );

        Singleton< Analytics >.Instance.SendEvent( "Options", "quality", CEQualityManager.GetQualitySettings().ToString() );
    }

    void OnDifficultyClick( IUIObject uiObject )
    {
        if( !m_isDisplayed ) {
            return;
        }

        Singleton< CEClickSoundManager >.Instance.PlaySound();
        CEOptionsManager.SetDifficulty( m_difficultyButton.StateNum );

		// Reports the difficulty as read back from CEOptionsManager rather than the raw state
		// number.
		Singleton< Analytics >.Instance.SendEvent( "Options", "difficulty", CEOptionsManager.GetDifficulty().ToString() );
    }

    public void OnHide()
    {
        // Later toggle events are ignored until OnDisplay runs again.
        m_isDisplayed = false;
    }
}
