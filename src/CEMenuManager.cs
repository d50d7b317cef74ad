/*
 * Central menu controller: it switches between menu panels through a panel manager, keeps the
 * money and turbo counters in the header, maps the Escape key to each panel's back action and may
 * offer a rate-the-game prompt at start-up. DisplayPanel is the single switch point. It drops
 * requests that come too soon after the previous one, opens the new panel, dismisses the previous
 * one with HidePanel, brings the new one in, and records it in m_lastPanelDisplayed. That field
 * drives the Escape handling, the transition polling and the rate prompt. LOADING and RATE_GAME
 * take separate paths: loading is shown without a transition, and the rate popup is never recorded
 * as the last panel, so HideRatePopup can bring the previous panel back.
 */
using UnityEngine;
using System.Collections;

public class CEMenuManager : Singleton<CEMenuManager> 
{
    /// <summary>
    /// Values match the indices passed to UIPanelManager.BringIn, except NONE, which means no panel
    /// has been shown yet.
    /// </summary>
    public enum Panels
    {
        NONE = -1,
        HOME,
        LEVEL_SELECTION,
        OPTIONS,
        STATIC,
        GARAGE,
        LOADING,
        RATE_GAME
    }

    public static readonly Color C_GREY = new Color(0.35f, 0.35f, 0.35f, 1.0f);
    public const int C_MIN_DAYS_BETWEEN_RATINGS = 3;
    public const float C_MIN_TIME_BETWEEN_PANELS_REQUESTS = 0.5f;

    [SerializeField] private UIPanelManager m_panelManager;
    [SerializeField] private UIPanelBase m_homePanel;
    [SerializeField] private UIPanelBase m_levelSelectionPanel;
    [SerializeField] private UIPanelBase m_optionsPanel;
    [SerializeField] private UIPanelBase m_garagePanel;
    [SerializeField] private UIPanelBase m_loadingPanel;
    [SerializeField] private SpriteText m_moneyText;
    [SerializeField] private UIButton   m_buyItemButton;
    [SerializeField] private CERotatingButton m_loadingWheel;
    public bool m_isOptionPopup = true;
    public string m_ratePopupPanelResourceName;
    private GameObject m_rateGamePopup;
    private Panels m_lastPanelDisplayed;
    /// <summary>
    /// Starts one interval in the past, so a first request at Time.time 0 passes: 0 − (−0.5) = 0.5
    /// is not below 0.5.
    /// </summary>
    private float m_lastPanelRequestTime = -C_MIN_TIME_BETWEEN_PANELS_REQUESTS;

    /// <summary>
    /// Resets the last panel to NONE, starts the delayed set-up and silences the AudioListener when
    /// the sound option is muted.
    /// </summary>
    public override void InitializeComponent()
    {
        m_lastPanelDisplayed = Panels.NONE;

        StartCoroutine(DelayedStart());
        
		if(CEOptionsManager.IsSoundMute())
		{
			AudioListener.volume = 0.0f;
		}
 	}
  
  
    /// <summary>
    /// Waits one frame, then shows the panel chosen by the scene manager, fills the header
    /// counters, binds the buy button and starts any music source on this object.
    /// </summary>
    IEnumerator DelayedStart()
    {
        yield return null;

        DisplayPanel(CESceneManager.Instance.m_panelToDisplay);

        RefreshMoneyText();
        RefreshTurboText();

        m_buyItemButton.SetValueChangedDelegate(OnBuyItemClick);

        AudioSource musicSource = GetComponent<AudioSource>();

        if (musicSource != null)
        {
            musicSource.Play();
        }

        // One second later it waits for the panel transition to finish before trying the rate
        // prompt. Once the loading panel is the last one shown, it stops without prompting.
        yield return new WaitForSeconds(1.0f);

        while (IsPanelTransitionning())
        {
            if (m_lastPanelDisplayed == Panels.LOADING)
            {
                yield break;
            }

            yield return null;
        }

        if (m_lastPanelDisplayed != Panels.LOADING)
        {
            TryDisplayRatePopup();
        }
    }

    /// <summary>
    /// Prompts only once the last unlocked level is above 2. The first eligible run stores today's
    /// date without prompting; later runs prompt when at least 3 whole days have passed, e.g.
    /// stored Monday, prompted from Thursday.
    /// </summary>
    private void TryDisplayRatePopup()
    {
        if (CEGameRatingManager.CanDisplayRateGamePanel() && CEGameManager.GetLastUnlockedLevel() > 2) // don't display rate popup if the user didn't play at least 3 levels
        {
            string lastRateGamePopupDateStr = CEGameRatingManager.GetLastRateGameDate();

            if (!string.IsNullOrEmpty(lastRateGamePopupDateStr)) // prevent the user to display the rate popup too often
            {
                System.DateTime lastRateGamePopupDate = System.DateTime.Parse(lastRateGamePopupDateStr);
                System.DateTime currentDate = System.DateTime.Now;

                if ((currentDate.Subtract(lastRateGamePopupDate).Days >= C_MIN_DAYS_BETWEEN_RATINGS))
                {
                    DisplayPanel(Panels.RATE_GAME);

                    // The date is stored only when the popup was shown: DisplayPanel drops a
                    // request too close to the previous one.
                    if (m_rateGamePopup != null)
                    {
                        System.DateTime newRateGameDate = System.DateTime.Now;
                        CEGameRatingManager.SetLastRateGameDate(newRateGameDate.ToShortDateString());
                    }
                }
            }
            else
            {
                CEGameRatingManager.SetLastRateGameDate(System.DateTime.Now.ToShortDateString());
            }
        }
    }

    void OnDestroy()
    {
        m_panelManager = null;
        m_homePanel = null;
        m_levelSelectionPanel = null;
        m_optionsPanel = null;
        m_garagePanel = null;
        m_moneyText = null;
        m_buyItemButton = null;
        m_loadingWheel = null;
        m_loadingPanel = null;
        m_rateGamePopup = null;
    }

    /// <summary>
    /// Escape is routed through Back on every frame it is pressed.
    /// </summary>
    private void Update()
    {
        if(Input.GetKeyDown(KeyCode.Escape))
        {
            Back();
        }
    }

    /// <summary>
    /// Only GARAGE, LEVEL_SELECTION and OPTIONS call their panel's back handler, and HOME quits the
    /// application. Any other last panel ignores the key.
    /// </summary>
    public void Back()
    {
        switch(m_lastPanelDisplayed)
        {
            case Panels.GARAGE:
            {
                CEGaragePanel.Instance.OnBackClick(null);
            }
            break;

            case Panels.HOME:
            {
                Application.Quit();
            }
            break;

            case Panels.LEVEL_SELECTION:
            {
                CELevelSelectionPanel.Instance.OnBackButtonClick(null);
            }
            break;

            case Panels.OPTIONS:
            {
                CEOptionsPanel.Instance.OnBackButtonClick(null);
            }
            break;
        }
    }

    /// <summary>
    /// Amounts from one million up are shown in millions with the "F" format: 2,500,000 becomes
    /// "2.50 M" under a culture with two default decimals.
    /// </summary>
    public void RefreshMoneyText()
    {
        float money = CEGameManager.GetMoney();

        if (money < 1000000.0f)
        {
            m_moneyText.Text = money.ToString();
        }
        else
        {
            m_moneyText.Text = (money / 1000000.0f).ToString("F") + " M";
        }
    }

    /// <summary>
    /// Shows the current turbo count against the maximum, e.g. "2/5" if the maximum were 5.
    /// </summary>
    public void RefreshTurboText()
    {
        if (m_buyItemButton != null)
        {
            m_buyItemButton.Text = CEGameManager.GetTurboCnt() + "/" + CEGameManager.C_MAX_TURBO_COUNT;
        }
    }

    /// <summary>
    /// Order matters: HidePanel and the options-to-home direction check both read
    /// m_lastPanelDisplayed before it is overwritten at the end.
    /// </summary>
    public void DisplayPanel(Panels panelType)
    {
        // Requests within 0.5 s of the last accepted one are dropped, and a dropped request leaves
        // the current panel and the time unchanged.
        if (Time.time - m_lastPanelRequestTime < C_MIN_TIME_BETWEEN_PANELS_REQUESTS)
        {
            return;
        }

        m_lastPanelRequestTime = Time.time;


        switch (panelType)
        {
            case Panels.HOME:
            {
                m_homePanel.gameObject.SetActive(true);
                CEHomePanel.Instance.OnDisplay();

                // The home panel shows the banner; every other panel handled here hides it.
                CEAdsManager.Instance.HideBanner(false);
            }
            break;
                
            case Panels.LEVEL_SELECTION:
            {
                m_levelSelectionPanel.gameObject.SetActive(true);
                CELevelSelectionPanel.Instance.OnDisplay();

                CEAdsManager.Instance.HideBanner(true);
            }
            break;
                
            case Panels.OPTIONS:
            {
                m_optionsPanel.gameObject.SetActive(true);
                CEOptionsPanel.Instance.OnDisplay();
                CEAdsManager.Instance.HideBanner(true);
            }
            break;

            case Panels.GARAGE:
            {
                m_garagePanel.gameObject.SetActive(true);
                CEGaragePanel.Instance.OnDisplay();
                CEAdsManager.Instance.HideBanner(true);
            }
            break;  

            case Panels.LOADING:
            {
                m_loadingPanel.gameObject.SetActive(true);

                Transform loadingPanelTransform = m_loadingPanel.transform;

                // Subtracting the x component sets the panel's world x to 0 and keeps y and z.
                loadingPanelTransform.position = loadingPanelTransform.position - (Vector3.right * loadingPanelTransform.position.x);

                m_loadingWheel.Hide(false);
                m_lastPanelDisplayed = panelType;
            }
            // Returns rather than breaks: loading shows over the current panel without a
            // transition, but becomes the last displayed panel (the back key and the rate prompt
            // then leave it alone).
            return;

            case Panels.RATE_GAME:
            {
                // The popup prefab is loaded and instantiated once and then reused, being added to
                // the panel manager again on each display.
                if (m_rateGamePopup == null)
                {
                    GameObject prefab = Resources.Load<GameObject>(m_ratePopupPanelResourceName);
                    m_rateGamePopup = Instantiate(prefab);
                }

                CEGameRatingManager.Instance.OnDisplay();
                m_panelManager.AddChild(m_rateGamePopup);
            }
            break;
        }
            
        HidePanel(m_lastPanelDisplayed, panelType);
        

        if (m_lastPanelDisplayed == Panels.OPTIONS && panelType == Panels.HOME && m_isOptionPopup) // exception for the options popup, we use a direction backwards when we return to home menu
        {
            m_panelManager.BringIn((int)panelType, UIPanelManager.MENU_DIRECTION.Backwards);
        }
        else
        {
            m_panelManager.BringIn((int)panelType, UIPanelManager.MENU_DIRECTION.Forwards);
        }
            
        if (panelType != Panels.RATE_GAME) // Panels.RATE_GAME is a special case, this is an intermediate panel that's why we don't store it as last displayed panel type
        {
            m_lastPanelDisplayed = panelType;
        }
    }

    /// <summary>
    /// Only the panels with a serialized panel reference are polled; NONE, STATIC and RATE_GAME
    /// report no transition.
    /// </summary>
    private bool IsPanelTransitionning()
    {
        switch (m_lastPanelDisplayed)
        {
            case Panels.HOME:
            {
                return m_homePanel.IsTransitioning;
            }

            case Panels.LEVEL_SELECTION:
            {
                return m_levelSelectionPanel.IsTransitioning;
            }

            case Panels.OPTIONS:
            {
                return m_optionsPanel.IsTransitioning;
            }

            case Panels.GARAGE:
            {
                return m_garagePanel.IsTransitioning;
            }

            case Panels.LOADING:
            {
                return m_loadingPanel.IsTransitioning;
            }

            default:
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Dismisses the outgoing panel and calls its hide hook. For the rate popup the current panel
    /// is dismissed backwards and its hook is not called, because that panel stays the last one
    /// displayed.
    /// </summary>
    private void HidePanel(Panels lastPanelType, Panels newPanelType)
    {
        if (newPanelType == Panels.RATE_GAME) // Panels.RATE_GAME is a special case, it's just an intermediat panel
        {
            m_panelManager.Dismiss(UIPanelManager.MENU_DIRECTION.Backwards);
        }
        else
        {
            switch (lastPanelType)
            {
                case Panels.NONE:
                {
    
                }
                break;
                    
                case Panels.HOME:
                {
                    CEHomePanel.Instance.OnHidePanel();

                    if (newPanelType == Panels.OPTIONS && m_isOptionPopup) // exception for the options popup, we use a direction backwards when we open it from the home menu
                    {
                        m_panelManager.Dismiss(UIPanelManager.MENU_DIRECTION.Backwards);
                    }
                    else
                    {
                        m_panelManager.Dismiss(UIPanelManager.MENU_DIRECTION.Forwards);
                    }
                }
                break;
                    
                case Panels.LEVEL_SELECTION:
                {
                    m_panelManager.Dismiss(UIPanelManager.MENU_DIRECTION.Forwards);
                }
                break;
                    
                case Panels.OPTIONS:
                {
                    m_panelManager.Dismiss(UIPanelManager.MENU_DIRECTION.Forwards);
                    CEOptionsPanel.Instance.OnHide();
                }
                break;

                case Panels.GARAGE:
                {
                    m_panelManager.Dismiss(UIPanelManager.MENU_DIRECTION.Forwards);
                    CEGaragePanel.Instance.OnHide();
                }
                break;
            }
        }
    }       

    /// <summary>
    /// Below the turbo maximum it opens the garage on item 0, or shows item 0 at once when the
    /// garage is already up. At the maximum it plays the negative sound only.
    /// </summary>
    private void OnBuyItemClick(IUIObject uiObject)
    {
        if (CEGameManager.GetTurboCnt() < CEGameManager.C_MAX_TURBO_COUNT)
        {
            CEClickSoundManager.Instance.PlaySound(true);

            if (m_lastPanelDisplayed != Panels.GARAGE)
            {
                CEGaragePanel.Instance.PrepareToDisplayItem(0);
                DisplayPanel(Panels.GARAGE);
            }
            else
            {
                CEGaragePanel.Instance.DisplayItemImmediatly(0);
            }
        }
        else
        {
            CEClickSoundManager.Instance.PlaySound(false);
        }
    }

    /// <summary>
    /// Dismisses the rate popup and brings the recorded last panel straight back without a
    /// transition, which works because RATE_GAME is never stored as the last panel.
    /// </summary>
    public void HideRatePopup()
    {
        m_panelManager.Dismiss(UIPanelManager.MENU_DIRECTION.Forwards);
        CEGameRatingManager.Instance.OnHide();
        m_panelManager.BringInImmediate((int)m_lastPanelDisplayed);
    }
}
