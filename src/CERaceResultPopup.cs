using System.Collections;
using UnityEngine;

/**
 * Class displaying the result of the race.
 */
public class CERaceResultPopup : FlashReadyMonoBehaviour
{
	public const float C_WAIT_AD_DELAY = 3.0f;

	/**
	 * Enum for pending action.
	 */
	public enum PendingAction
	{
		GO_TO_HOME = 0,
		GO_TO_LEVELS,
		RETRY,
		GARAGE,
		NEXT_LEVEL,
		BUY_ITEM
	}

	/**
	 * Time between lines display.
	 */
	[SerializeField]
	public float m_timeBetweenLines = 1.0f;
	/**
	 * Array of result lines.
	 */
	[SerializeField]
	private CEIResultLine[] m_resultLines;
	/**
	 * Next button.
	 */
	[SerializeField]
	private UIButton m_nextButton;
	/**
	 * Retry button.
	 */
	[SerializeField]
	private UIButton m_tryAgainButton;
	/**
	 * Quit button.
	 */
	[SerializeField]
	private UIButton m_quitButton;
	/**
	 * Shop button.
	 */
	[SerializeField]
	private UIButton m_shopButton;
	/**
	 * Shop button icon.
	 */
	[SerializeField]
	private UIButton m_shopButtonIcon;
	/**
	 * Icon for success background.
	 */
	[SerializeField]
	private UIButton m_successBackgroundButtonIcon;
	/**
	 * Icon for failure background.
	 */
	[SerializeField]
	private UIButton m_failureBackgroundButtonIcon;
	/**
	 * Button to select a level.
	 */
	[SerializeField]
	private UIButton m_selectLevelsButton;
	/**
	 * Button when we didn't succeed the track to select a new level.
	 */
	[SerializeField]
	private UIButton m_selectLevelsLostButton;
	/**
	 * Audio source for level completion result sound.
	 */
	[SerializeField]
	private AudioSource m_levelCompletionAudioSource;
	/**
	 * Array of different pitches to play level completion results.
	 */
	[SerializeField]
	private float[] m_levelCompletionPitch;
	/**
	 * Know if the player can go to next level.
	 */
	private bool m_canGoToNextLevel = false;
	/**
	 * Item bought sound.
	 */
	[SerializeField]
	private int m_buySoundIdx = 1;
	/**
	 * Enum for actions after the interstitial.
	 */
	private PendingAction m_pendingAction = PendingAction.GO_TO_HOME;
	/**
	 * Buy item button.
	 */
	[SerializeField]
	private UIButton m_buyItemButton;
	/**
	 * Item id.
	 */
	[SerializeField]
	private int m_itemId = 0;
	/**
	 * Money text.
	 */
	[SerializeField]
	private SpriteText m_moneyText;
	/**
	 * Top bar.
	 */
	[SerializeField]
	private GameObject m_topBar;
	private bool m_wasActionDone = false;

	/**
	 * When the component is initialized.
	 */
	public override void InitializeComponent()
	{

	}

	/**
	 * When the component is destroyed.
	 */
	private void OnDestroy()
	{
		for (int resultLineIdx = 0; resultLineIdx < m_resultLines.Length; ++resultLineIdx)
		{
			m_resultLines [resultLineIdx] = null;
		}
		m_resultLines = null;
		m_nextButton = null;
		m_tryAgainButton = null;
		m_quitButton = null;
		m_shopButton = null;
		m_shopButtonIcon = null;
		m_successBackgroundButtonIcon = null;
		m_failureBackgroundButtonIcon = null;
		m_selectLevelsButton = null;
		m_levelCompletionAudioSource = null;
		m_levelCompletionPitch = null;
		m_selectLevelsLostButton = null;
		m_buyItemButton = null;
		m_moneyText = null;
		m_topBar = null;
	}

    /**
     * Display result panel.
     */
    public void Display(bool success)
    {
		m_canGoToNextLevel = success;
		if (success == true)
		{
			if (m_failureBackgroundButtonIcon != null)
			{
				m_failureBackgroundButtonIcon.Hide(true);
				m_failureBackgroundButtonIcon.gameObject.SetActive(false);
			}
		}
		else 
		{
			if (m_successBackgroundButtonIcon != null)
			{
				m_successBackgroundButtonIcon.gameObject.SetActive(false);
			}
		}

		// Button actions.
		if (m_nextButton != null)
		{
			m_nextButton.SetValueChangedDelegate(OnNextButtonClick);
		}
		if (m_quitButton != null)
		{
			m_quitButton.SetValueChangedDelegate(OnQuitClick);
		}
		if (m_tryAgainButton != null)
		{
			m_tryAgainButton.SetValueChangedDelegate(OnTryAgainClick);
		}
		if (m_shopButton != null)
		{
			m_shopButton.SetValueChangedDelegate(OnShopClick);
		}
		if (m_selectLevelsButton != null)
		{
			m_selectLevelsButton.SetValueChangedDelegate(OnLevelsClick);
		}
		if (m_selectLevelsLostButton != null)
		{
			m_selectLevelsLostButton.SetValueChangedDelegate(OnLevelsClick);
		}
		if (m_buyItemButton != null)
		{
			m_buyItemButton.SetValueChangedDelegate(OnBuyItemClick);
		}

		StartCoroutine(DisplayLinesPerLines()); 
    }
	
	/**
	 * Activate the next button.
	 */
	private IEnumerator DisplayLinesPerLines()
	{
		m_nextButton.gameObject.SetActive(true);
		yield return null;
	}
	
	/**
	 * Clear every panel.
	 */
	public void ClearBeforeDisplay(bool displayButtons)
	{
		if (displayButtons == false)
		{
			if (m_nextButton != null)
			{
				m_nextButton.Hide(true);
			}
			if (m_quitButton != null)
			{
				m_quitButton.Hide(true);
			}
			if (m_tryAgainButton != null)
			{
				m_tryAgainButton.Hide(true);
			}
			if (m_shopButton != null)
			{
				if (m_shopButtonIcon != null)
				{
					m_shopButtonIcon.Hide(true);
				}
				m_shopButton.Hide(true);
			}
			if (m_selectLevelsButton != null)
			{
				m_selectLevelsButton.Hide(true);
			}
			if (m_selectLevelsLostButton != null)
			{
				m_selectLevelsLostButton.Hide(true);
			}
		}
		for (int resultLineIdx = 0; resultLineIdx < m_resultLines.Length; ++resultLineIdx)
		{
			m_resultLines[resultLineIdx].Clear();
		}
	}
	
    /**
     * Display next button.
     */
	public void DisplayNextButton(string text)
	{
		if (m_nextButton != null)
		{
			m_nextButton.Hide(false);
			m_nextButton.Text = text;
		}
	}

    /**
     * Display levels button.
     */
	public void DisplayLevelsButtons(string text)
	{
		if (m_selectLevelsButton != null)
		{
			m_selectLevelsButton.Hide(false);
			m_selectLevelsButton.Text = text;
		}		
	}

    /**
     * Display levels when lost button.
     */
	public void DisplayLevelsLostButtons(string text)
	{
		if (m_selectLevelsLostButton != null)
		{
			m_selectLevelsLostButton.Hide(false);
			m_selectLevelsLostButton.Text = text;
		}		
	}
	
	/**
	 * Display retry button.
	 */
	public void DisplayTryAgainButton(string text)
	{
		if (m_tryAgainButton != null)
		{
			m_tryAgainButton.Hide(false);
			m_tryAgainButton.Text = text;
		}		
	}
	
	/**
	 * Display Quit button.
	 */		
	public void DisplayQuitButton(string text)
	{
		if (m_quitButton != null)
		{
			m_quitButton.Hide(false);
			m_quitButton.Text = text;
		}
	}

	/**
	 * Display Shop button.
	 */
	public void DisplayShopButton(string text)
	{
		if (m_shopButton != null)
		{
			m_shopButton.Hide(false);
			m_shopButton.Text = text;
			if (m_shopButtonIcon != null)
			{
				m_shopButtonIcon.Hide(false);
			}
		}
	}

	/**
	 * When the next button is clicked.
	 */
	public void OnNextButtonClick(IUIObject uiObject)
	{
		if (m_canGoToNextLevel == true)
		{
			if (Singleton<CESceneManager>.Instance.IsLastLevel() == false)
			{
				TryDisplayAd(PendingAction.NEXT_LEVEL);
			}
			else 
			{
			    Singleton<CEClickSoundManager>.Instance.PlaySound(true);
			    Singleton<CETrackManager>.Instance.DisplayEndGameScreen();
			}
		}
		else 
		{
			Singleton<CELoadingPopup>.Instance.Display();
			// Sound
			Singleton<CEClickSoundManager>.Instance.PlaySound(true);
			Singleton<CESceneManager>.Instance.LoadTrackScene(Singleton<CESceneManager>.Instance.GetTrackIdx());
		}
	}

	/**
	 * When the try again button is clicked.
	 */
	public void OnTryAgainClick(IUIObject uiObject)
	{
		TryDisplayAd(PendingAction.RETRY);
	}

	/**
	 * When the quit button is clicked.
	 */
	public void OnQuitClick(IUIObject uiObject)
	{
		TryDisplayAd(PendingAction.GO_TO_HOME);
	}

	/**
	 * When the shop button is clicked.
	 */
	public void OnShopClick(IUIObject uiObject)
	{
		TryDisplayAd(PendingAction.GARAGE);
	}

	/**
	 * When the select levels button is clicked.
	 */
	public void OnLevelsClick(IUIObject uiObject)
	{
		TryDisplayAd(PendingAction.GO_TO_LEVELS);
	}

	/**
	 * Init a given line.
	 */
	public void InitResultLine(int lineIdx, object data)
	{
		if (lineIdx < m_resultLines.Length)
		{
			m_resultLines[lineIdx].Initialize(data);
		}
	}

	/**
	 * Play a sound depending of the level completion. 1 means first, etc.
	 */
	public void PlayLevelCompletionSound(int levelCompletion)
	{
		m_levelCompletionAudioSource.pitch = m_levelCompletionPitch[levelCompletion - 1];
		m_levelCompletionAudioSource.Play();
	}

	/**
	 * What to do when the interstitial is closed.
	 */
	private void OnInterstitialEndDelegate()
	{
		StartCoroutine(DoPendingAction());
	}

	/**
	 * Do the action when the interstitial is closed.
	 */
	private IEnumerator DoPendingAction()
	{
		// Wait 1 frame.
		yield return null;
		if (m_wasActionDone == false)
		{
			m_wasActionDone = true;
		}
		else 
		{
			yield break;
		}

		switch (m_pendingAction)
		{
			case PendingAction.GARAGE:
				Singleton<CESceneManager>.Instance.LoadHomeScene(CEMenuManager.Panels.GARAGE);
				break;
			case PendingAction.GO_TO_HOME:
				Singleton<CESceneManager>.Instance.LoadHomeScene(CEMenuManager.Panels.HOME);
				break;
			case PendingAction.GO_TO_LEVELS:
				Singleton<CESceneManager>.Instance.LoadHomeScene(CEMenuManager.Panels.LEVEL_SELECTION);
				break;
			case PendingAction.NEXT_LEVEL:
				Singleton<CESceneManager>.Instance.LoadTrackScene(Singleton<CESceneManager>.Instance.GetTrackIdx() + 1);
				break;
			case PendingAction.RETRY:
				Singleton<CESceneManager>.Instance.LoadTrackScene(Singleton<CESceneManager>.Instance.GetTrackIdx());
				break;
			case PendingAction.BUY_ITEM:
				CEGaragePanel.s_displayItemNextTime = true;
				Singleton<CESceneManager>.Instance.LoadHomeScene(CEMenuManager.Panels.GARAGE);
				break;
		}
	}

	/**
	 * Refresh the top bar.
	 */
	public void RefreshTopBar()
	{
		m_topBar.SetActive(true);
		float currentMoney = CEGameManager.GetMoney();
		if (currentMoney < 1000000)
		{
			m_moneyText.Text = currentMoney.ToString();
		}
		else 
		{
			m_moneyText.Text = (currentMoney / 1000000).ToString("F") + " M";
		}
		if (m_buyItemButton != null)
		{
			m_buyItemButton.Text = CEGameManager.GetTurboCnt() + "/" + CEGameManager.C_MAX_TURBO_COUNT;
		}
	}

	/**
	 * When the buy button is clicked.
	 */
	private void OnBuyItemClick(IUIObject uiObject)
	{
		TryDisplayAd(PendingAction.BUY_ITEM);
	}
	
	/**
	 * Try to display the interstitial if there is one.
	 */
	private void TryDisplayAd(PendingAction action)
	{
		Singleton<CELoadingPopup>.Instance.Display();
		// Sound
		Singleton<CEClickSoundManager>.Instance.PlaySound(true);
		m_pendingAction = action;
		CEAdsManager adsManager = Singleton<CEAdsManager>.Instance;
		if (adsManager != null 
		    && Singleton<CESceneManager>.Instance.GetTrackIdx() > 1)
		{
			if (adsManager.IsInterstitialReady() == true)
			{
#if UNITY_WEBPLAYER && UNITY_EDITOR
				Debug.Log("Cannot display interstitial while editing in web mode.");
#else
				adsManager.SetOnInterstialEndDelegate(OnInterstitialEndDelegate);
				adsManager.DisplayInterstitial();
#endif
			}
			else 
			{
				// We wait several seconds before deciding to go to the next action.
				StartCoroutine(WaitForAd());
			}
		}
		else 
		{
			StartCoroutine(DoPendingAction());
		}
	}

	/**
	 * Wait for C_WAIT_AD_DELAY seconds maximum for a time where the ad
	 * would be available. So, lots of buttons actions at the beginning will not
	 * have ads.
	 */
	private IEnumerator WaitForAd()
	{
		float beginningTime = Time.time;
		CEAdsManager adsManager = Singleton<CEAdsManager>.Instance;
		while (Time.time - beginningTime < C_WAIT_AD_DELAY)
		{
			yield return null;
			if (adsManager.IsInterstitialReady() == true)
			{
#if UNITY_WEBPLAYER && UNITY_EDITOR
				Debug.Log("Cannot display interstitial while editing in web mode.");
#else
				adsManager.SetOnInterstialEndDelegate(OnInterstitialEndDelegate);
				adsManager.DisplayInterstitial();
#endif
				yield break;
			}
		}
		CEAdsManager.AddUnavailableInterstitial();
		StartCoroutine(DoPendingAction());
	}
}
