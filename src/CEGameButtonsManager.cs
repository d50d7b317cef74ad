/*
 * Holds references to the in-race controls and lays them out according to the player's chosen
 * input type. InitializeComponent starts a coroutine that waits one frame and then applies the
 * layout through ChangeConfig, unless ChangeConfig has already run. ChangeConfig picks the
 * ConfigInfo indexed by the input type and shows, enables, repositions and initializes each listed
 * button through its IButton component. Until HideAll deactivates the controls and sets the
 * race-ended flag, Update turns a home-button click or Escape into a pause or a return to the home
 * scene.
 */
using System.Collections;
using System;
using System.Collections.Generic;
using UnityEngine;

public class CEGameButtonsManager : Singleton<CEGameButtonsManager>
{
	/// <summary>
	/// One button entry; entries with no button object are skipped, and viewportPosition is applied
	/// only when rePositionButton is set.
	/// </summary>
	[Serializable]
	public class ButtonInfo
	{
		public	bool		isEnabled = true;
		public	GameObject	button;
		public	bool		rePositionButton;
		public	Vector3		viewportPosition;

		~ButtonInfo()
		{
			button = null;
		}
	}
	
	/// <summary>
	/// The button set for one input type, selected by its index in m_configs.
	/// </summary>
	[Serializable]
	public class ConfigInfo
	{
		public	ButtonInfo[]	buttons;

		~ConfigInfo()
		{
			if (buttons != null)
			{
				Array.Clear(buttons, 0, buttons.Length);
				buttons = null;
			}
		}
	}

	/// <summary>
	/// Configurations for the in-game buttons
	/// </summary>
	[SerializeField] ConfigInfo[]	m_configs;
	[SerializeField] EZGuiInputZone	m_brakeButton;
	[SerializeField] EZGuiInputZone	m_homeButton;
	[SerializeField] EZGuiInputZone	m_leftButton2;
	[SerializeField] EZGuiInputZone m_rightButton2;
	[SerializeField] EZGuiInputZone m_leftButton3;
	[SerializeField] EZGuiInputZone m_rightButton3;
	[SerializeField] AnalogicStick	m_analogicStick;
	[SerializeField] EZGuiInputZone	m_turboButton;
	[SerializeField] EZGuiInputZone	m_rearViewButton;
	/// <summary>
	/// When true, home or Escape opens the pause panel; when false, it loads the home scene's HOME
	/// panel directly.
	/// </summary>
	[SerializeField] bool				m_displayPausePopup = true;
	[SerializeField] EZGuiInputZone		m_cameraViewButton;
	
	/// <summary>
	/// Set by the first ChangeConfig call; it stops DelayedStart from applying the layout a second
	/// time and limits the x reset to that first call.
	/// </summary>
	bool m_wasInit;
	/// <summary>
	/// Set by HideAll; once true, Update ignores the home button and Escape.
	/// </summary>
	bool m_raceEnded;
	
	public CEGameButtonsManager()
	{
	}
	
	public override void InitializeComponent()
	{	
		StartCoroutine(DelayedStart());
	}
	
	private IEnumerator DelayedStart()
	{
		// Waiting one frame gives other code the chance to call ChangeConfig first, in which case
		// this coroutine does nothing more.
		yield return null;
		
		if (!m_wasInit)
			ChangeConfig();
	}

	/// <summary>
	/// Updates the in-game buttons location. Depends on the 
	/// values setted in the options (tilt or touch).
	/// </summary>
	public void ChangeConfig()
	{
		// Only on the first call is the manager's x position zeroed; later calls leave the
		// transform alone.
		if (!m_wasInit) 
		{
			Transform tr = transform;
			Vector3 pos = tr.position;
			pos.x = 0;
			tr.position = pos;
		}

		m_wasInit = true;
		
		// Gets the type of input (touch/tilt) that the player wants
		int inputType = CEOptionsManager.GetInputType();
		// The input type is used directly as the index, so m_configs needs an entry for every
		// input type value; for example, type 1 uses m_configs[1].
		ConfigInfo config = m_configs[inputType];
		
		// Update the in game buttons position on the screen.
		ButtonInfo[] btnsInfo = config.buttons;
		for (int i = 0; i < btnsInfo.Length; ++i)
		{
			if (btnsInfo[i].button == null)
				continue;

			btnsInfo[i].button.SetActive(btnsInfo[i].isEnabled);
			// Each non-null button object is expected to carry an IButton component.
			IButton button = btnsInfo[i].button.GetComponent<IButton>();
			button.SetEnabled(btnsInfo[i].isEnabled);
			
			if (btnsInfo[i].isEnabled)
			{
				// Positioning happens before InitButton, so the button initializes at its new
				// viewport position.
				if (btnsInfo[i].rePositionButton)
					button.SetViewportPosition(btnsInfo[i].viewportPosition, true);

				button.InitButton();
			}
		}
	}

	void OnDestroy()
	{
		m_brakeButton = null;
		m_homeButton = null;
		m_analogicStick = null;
		m_leftButton2 = null;
		m_rightButton2 = null;
		m_leftButton3 = null;
		m_rightButton3 = null;
		m_turboButton = null;
		m_rearViewButton = null;

		if (m_configs != null)
		{
			Array.Clear(m_configs, 0, m_configs.Length);
			m_configs = null;
		}

		m_cameraViewButton = null;
	}

	public EZGuiInputZone RightButton2
	{
		get { return m_rightButton2; }
	}
	
	public EZGuiInputZone LeftButton2
	{
		get { return m_leftButton2; }
	}
	
	public EZGuiInputZone RightButton3
	{
		get { return m_rightButton3; }
	}
	
	public EZGuiInputZone LeftButton3
	{
		get { return m_leftButton3; }
	}
	
	public EZGuiInputZone BrakeButton
	{
		get { return m_brakeButton; }
	}

	public EZGuiInputZone HomeButton
	{
		get { return m_homeButton; }
	}
	
	public AnalogicStick Stick
	{
		get { return m_analogicStick; }
	}

	public EZGuiInputZone TurboButton
	{
		get { return m_turboButton; }
	}

    public EZGuiInputZone RearViewButton
	{
		get { return m_rearViewButton; }
	}

	/// <summary>
	/// Gets the non active camera button.
	/// </summary>
	/// <value>The camera view button.</value>
	public EZGuiInputZone CameraViewButton
	{
		get { return m_cameraViewButton; }
	}

	/// <summary>
	/// Deactivates every assigned control and marks the race as ended, which also stops Update's
	/// pause handling.
	/// </summary>
	public void HideAll()
	{
		if (m_analogicStick != null)
		{
			m_analogicStick.gameObject.SetActive(false);
		}
		
		if (m_brakeButton != null)
		{
			m_brakeButton.gameObject.SetActive(false);
		}
		
		if (m_leftButton2 != null)
		{
			m_leftButton2.gameObject.SetActive(false);
		}
		
		if (m_rightButton2 != null)
		{
			m_rightButton2.gameObject.SetActive(false);
		}
		
		if (m_leftButton3 != null)
		{
			m_leftButton3.gameObject.SetActive(false);
		}
		
		if (m_rightButton3 != null)
		{
			m_rightButton3.gameObject.SetActive(false);
		}
		
		if (m_homeButton != null)
		{
			m_homeButton.gameObject.SetActive(false);
		}

		if (m_turboButton != null)
		{
			m_turboButton.gameObject.SetActive(false);
		}

		if (m_rearViewButton != null)
		{
			m_rearViewButton.gameObject.SetActive(false);
		}

		if (m_cameraViewButton != null)
		{
			m_cameraViewButton.gameObject.SetActive(false);
		}

		m_raceEnded = true;
	}

	void Update()
	{
		if (!m_raceEnded)
		{
			// A home-button click and the Escape key are handled the same way.
			if (m_homeButton.IsClicked() || Input.GetKeyDown(KeyCode.Escape))
			{
				if(m_displayPausePopup) Singleton<CEPausePanel>.Instance.OnPauseButtonClick();
				else Singleton<CESceneManager>.Instance.LoadHomeScene(CEMenuManager.Panels.HOME);
			}
		}
	}
}
