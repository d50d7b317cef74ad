/*
 * Connects the rate popup's buttons to handlers. Each handler plays a click sound, hides the popup
 * through CEMenuManager and sends an analytics event. Each also saves whether the popup may be
 * offered again.
 */
using UnityEngine;

/**
* Handle buttons input in rate popup and listen to its events
*/
public class CEGameRatingManager : Singleton<CEGameRatingManager> {
    [SerializeField]
	private UIButton m_noRateButton;
	
	[SerializeField]
	private UIButton m_rateButton;
	
	[SerializeField]
	private UIButton m_rateLaterButton;

	public string m_ratingLinkGooglePlay = "https://play.google.com/store/apps/details?id=com.example.racing";
	public string m_ratingLinkAppStore =  "https://play.google.com/store/apps/details?id=com.example.racing";

	#region abstract and virtual methods

	public override void InitializeComponent() {
	}

	void OnDestroy() {
		m_noRateButton = null;
		m_rateButton = null;
		m_rateLaterButton = null;
	}
	
	#endregion

	#region public methods



	#endregion
	
	/// <summary>
	/// Must be called before the buttons respond; the no-rate button may be left unassigned, but
	/// the other two must be set.
	/// </summary>
	public void OnDisplay() {
		m_rateButton.SetValueChangedDelegate (OnRateGameClick);
		if (m_noRateButton != null) {
		    m_noRateButton.SetValueChangedDelegate (OnNotRateGameClick);
		}
		m_rateLaterButton.SetValueChangedDelegate (OnRateGameLaterClick);
		Singleton<Analytics>.Instance.SendEvent ("RatePopup", "Displayed", string.Empty, int.MinValue);
	}

	void OnRateGameClick(IUIObject uiObject) {
		Singleton<CEClickSoundManager>.Instance.PlaySound (true);
		// Opens m_ratingLinkGooglePlay and then saves 0, so the popup is not offered again.
		Application.OpenURL (m_ratingLinkGooglePlay);
		SetCanDisplayRateGamePanel (false);
		Singleton<CEMenuManager>.Instance.HideRatePopup();
		Singleton<Analytics>.Instance.SendEvent ("RatePopup", "rating", string.Empty, int.MinValue);
	}
	
	void OnRateGameLaterClick(IUIObject uiObject) {
		Singleton<CEClickSoundManager>.Instance.PlaySound (true);
		Singleton<CEMenuManager>.Instance.HideRatePopup();
		// Rating later keeps the flag at 1, so the popup can be offered again.
		SetCanDisplayRateGamePanel (true);
		Singleton<Analytics>.Instance.SendEvent ("RatePopup", "rateLater", string.Empty, int.MinValue);
	}
	
	void OnNotRateGameClick(IUIObject uiObject) {
		Singleton<CEClickSoundManager>.Instance.PlaySound (true);
		SetCanDisplayRateGamePanel (false);
		Singleton<CEMenuManager>.Instance.HideRatePopup();
		Singleton<Analytics>.Instance.SendEvent ("RatePopup", "noRating", string.Empty, int.MinValue);
	}
	
	public void OnHide() {
		// wait 10 seconds so sound on click can fade
		GameObject.Destroy (this.gameObject, 10);
	}
	
	public static string GetLastRateGameDate() {
		// Returns an empty string when no date was ever saved; the value is stored as given, with
		// no format applied here.
		return PlayerPrefs.GetString ("rateDate", string.Empty);
	}
	
	public static void SetLastRateGameDate(string date) {
		PlayerPrefs.SetString ("rateDate", date);
		PlayerPrefs.Save ();
	}

	public static bool CanDisplayRateGamePanel() {
		// A missing key reads as 1, so the popup is allowed until a rate or no-rate choice saves
		// 0.
		return PlayerPrefs.GetInt ("canRate", 1) == 1;
	}

	public static void SetCanDisplayRateGamePanel(bool canDisplay) {
		PlayerPrefs.SetInt ("canRate", canDisplay ? 1 : 0);
		PlayerPrefs.Save ();
	}
}
