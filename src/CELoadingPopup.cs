/*
 * Shows the loading popup: moves its panel to world x = 0, keeping y and z, and unhides its
 * rotating indicator.
 */
using UnityEngine;

public class CELoadingPopup : Singleton<CELoadingPopup> 
{
    [SerializeField] private CERotatingButton   m_rotatingButton;

    public override void InitializeComponent()
    {
    }

    void OnDestroy()
    {
        m_rotatingButton = null;
    }

    public void Display()
    {
        Transform loadingPanelTransform = base.transform;


        Vector3 targetPosition = loadingPanelTransform.position;
        targetPosition.x = 0.0f;

        loadingPanelTransform.position = targetPosition;

        m_rotatingButton.Hide(false);
    }
}
