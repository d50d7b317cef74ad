/*
 * Main menu panel: it wires the play, more-games and options buttons, plus four optional buttons
 * that are each switched on by their own flag. Play opens level selection and options opens the
 * options panel through CEMenuManager. Showing and hiding the panel is passed on to the autopromo
 * carousel when an instance exists.
 */
using UnityEngine;

public class CEHomePanel : Singleton<CEHomePanel>
{
    [SerializeField] private UIButton m_playButton;
    [SerializeField] private UIButton m_moreGamesButton;
    [SerializeField] private UIButton m_optionsButton;

    // Highscore button
    [SerializeField] public bool m_useHighscoreButton = false;
    [SerializeField] private UIButton m_highScoreButton;

    // Google sign in button
    [SerializeField] public bool m_useGoogleSignInButton = false;
    [SerializeField] private UIButton m_googleSignInButton;

    // Facebook button
    [SerializeField] public bool m_useFacebookButton = false;
    [SerializeField] private UIButton m_facebookButton;

    // Twitter button
    [SerializeField] public bool m_useTwitterButton = false;
    [SerializeField] private UIButton m_twitterButton;

    [SerializeField] private UIButton m_alvinoLogo;


    /// <summary>
    /// Targets of the more-games button, chosen by platform in OnMoreGamesClickButton.
    /// </summary>
    public string m_androidMoreGamesLink = "https://moregames.example/android";
    public string m_iosMoreGamesLink = "https://moregames.example/ios";


    /// <summary>
    /// An optional button whose flag is set must be assigned, because it is used without a null
    /// check; with the flag off, an assigned button is deactivated and a missing one is ignored.
    /// </summary>
    public override void InitializeComponent()
    {
        m_playButton.AddValueChangedDelegate(OnPlayButtonClick);
        m_moreGamesButton.AddValueChangedDelegate(OnMoreGamesClickButton);
        m_optionsButton.AddValueChangedDelegate(OnOptionsClick);


        if (m_useHighscoreButton)
        {
            m_highScoreButton.AddValueChangedDelegate(OnHighScoreButtonClick);
        }
        else if (m_highScoreButton != null)
        {
            m_highScoreButton.gameObject.SetActive(false);
        }

        if (m_useGoogleSignInButton)
        {
            m_googleSignInButton.AddValueChangedDelegate(OnGoogleSignInButtonClick);
        }
        else if (m_googleSignInButton != null)
        {
            m_googleSignInButton.gameObject.SetActive(false);
        }

        if (m_useFacebookButton)
        {
            m_facebookButton.AddValueChangedDelegate(OnFacebookButtonClick);
        }
        else if (m_facebookButton != null)
        {
            m_facebookButton.gameObject.SetActive(false);
        }

        if (m_useTwitterButton)
        {
            m_twitterButton.AddValueChangedDelegate(OnTwitterButtonClick);
        }
        else if (m_twitterButton != null)
        {
            m_twitterButton.gameObject.SetActive(false);
        }



        if (m_alvinoLogo != null)
        {
            m_alvinoLogo.SetValueChangedDelegate(OnAlvinoLogoClick);
        }
    }

    void OnDestroy()
    {
        m_playButton = null;
        m_moreGamesButton = null;
        m_optionsButton = null;
        m_highScoreButton = null;
        m_googleSignInButton = null;
        m_facebookButton = null;
        m_twitterButton = null;
        m_alvinoLogo = null;
    }

    public void OnDisplay()
    {
        // The carousel is optional, so both notifications are skipped when there is no instance.
        if( Singleton<CEAutopromoCarousel>.Instance != null)
        {
            Singleton<CEAutopromoCarousel>.Instance.DisplayAutopromo();
        }
    }

    public void OnHidePanel()
    {
        if (Singleton<CEAutopromoCarousel>.Instance != null)
        {
            Singleton<CEAutopromoCarousel>.Instance.OnPanelHidden();
        }
    }


    private void OnPlayButtonClick(IUIObject uiObject)
    {
        Singleton<CEClickSoundManager>.Instance.PlaySound(true);
        Singleton<CEMenuManager>.Instance.DisplayPanel(CEMenuManager.Panels.LEVEL_SELECTION);
    }

    private void OnMoreGamesClickButton(IUIObject uiObject)
    {
        Singleton<CEClickSoundManager>.Instance.PlaySound(true);
        // The iOS link on iOS, the Android link on every other platform.
        Application.OpenURL(Application.platform == RuntimePlatform.IPhonePlayer ? m_iosMoreGamesLink : m_androidMoreGamesLink);

        Singleton<Analytics>.Instance.SendEvent("MoreGames", "click", string.Empty, int.MinValue);
    }

    /// <summary>
    /// The optional buttons' handlers only play the click sound.
    /// </summary>
    private void OnHighScoreButtonClick(IUIObject uiObject)
    {
        Singleton<CEClickSoundManager>.Instance.PlaySound(true);
    }

    private void OnGoogleSignInButtonClick(IUIObject uiObject)
    {
        Singleton<CEClickSoundManager>.Instance.PlaySound(true);
    }

    private void OnFacebookButtonClick(IUIObject uiObject)
    {
        Singleton<CEClickSoundManager>.Instance.PlaySound(true);
    }

    private void OnTwitterButtonClick(IUIObject uiObject)
    {
        Singleton<CEClickSoundManager>.Instance.PlaySound(true);
    }

    public void OnOptionsClick(IUIObject uiObject)
    {
        Singleton<CEClickSoundManager>.Instance.PlaySound(true);
        Singleton<CEMenuManager>.Instance.DisplayPanel(CEMenuManager.Panels.OPTIONS);
    }

    private void OnAlvinoLogoClick(IUIObject uiObject)
    {
    }
}
