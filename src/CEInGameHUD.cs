/*
 * Holds the speed needle and the HUD text fields for other code to update. HideHUD hides the
 * needle's object and the speed, units, position, lap and wrong-way texts, and leaves the
 * collectible text as it is.
 */
using UnityEngine;

public class CEInGameHUD : Singleton<CEInGameHUD>
{
    public CESpeedNeedle m_needle;
    public SpriteText m_speedText;
    public SpriteText m_speedUnitsText;
    public SpriteText m_positionText;
    public SpriteText m_lapNumberText;
    public SpriteText m_wrongWayText;
    public SpriteText m_collectibleText;
   



    public override void InitializeComponent() 
    {

    }

    void OnDestroy()
    {
        m_needle = null;
        m_speedText = null;
        m_speedUnitsText = null;
        m_positionText = null;
        m_lapNumberText = null;
        m_wrongWayText = null;
        m_collectibleText = null;
    }

    public void HideHUD()
    {
        // The needle is a component, so its whole GameObject is deactivated instead of calling
        // Hide.
        m_needle.gameObject.SetActive(false);
        m_speedText.Hide(true);
        m_speedUnitsText.Hide(true);
        m_positionText.Hide(true);
        m_lapNumberText.Hide(true);
        m_wrongWayText.Hide(true);
    }
}
