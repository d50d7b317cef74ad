/*
 * Popup for choosing the control scheme: the gyro button reports true and the buttons button
 * reports false to CETrackManager.OnInputPopupChoice, and either press then deactivates the
 * popup's own object.
 */
using UnityEngine;

public class CEInputPopup : FlashReadyMonoBehaviour
{
    [SerializeField] private UIButton m_gyroButton;
    [SerializeField] private UIButton m_buttonsButton;

    public override void InitializeComponent()
    {
        m_gyroButton.AddValueChangedDelegate(OnGyroButtonClick);
        m_buttonsButton.AddValueChangedDelegate(OnButtonsButtonClick);
    }

    public void OnDisplay(Camera guiCamera)
    {
    }

    void OnDestroy()
    {
        m_gyroButton = null;
        m_buttonsButton = null;
    }

    private void OnGyroButtonClick(IUIObject uiObject)
    {
        Singleton<CETrackManager>.Instance.OnInputPopupChoice(true);
        gameObject.SetActive(false);
    }

    private void OnButtonsButtonClick(IUIObject uiObject)
    {
        Singleton<CETrackManager>.Instance.OnInputPopupChoice(false);
        gameObject.SetActive(false);
    }


}
