/*
 * Base class for vehicle sound managers. It holds the skid clip and source, the vehicle and the
 * skid-request flag. Skid raises the flag each time it sets a volume, and subclasses clear the
 * flag every frame. Two easing helpers map a 0–1 value onto a range.
 */
using UnityEngine;

public abstract class CEIVehicleSoundManager : FlashReadyMonoBehaviour
{
    [SerializeField]
    protected AudioClip m_skidSound;

    protected AudioSource m_skidSource;
    protected bool m_bWasSkidSoundAsked;
    protected CEVehicle m_vehicle;

    public abstract void Mute(bool mustMute);

    [SerializeField]
    protected float m_skidSoundMultiplier = 1; // Usually used for cars with big tires to make the skid sound more powerful 

    protected void OnDestroyCommon()
    {
        m_vehicle = null;
        m_skidSource = null;
        m_skidSound = null;
    }

    public void Skid(bool playSkid, float volumeFactor)
    {
        if (m_skidSource == null) 
        {
            return;
        }
        if (playSkid)
        {
            // The volume stays between 0.7 and 0.9 before the multiplier. For example, a
            // volumeFactor of 0.1 gives 0.8, and any factor of 0.2 or more gives 0.9.
            m_skidSource.volume = (Mathf.Clamp(volumeFactor + 0.7f, 0.7f, 0.9f)) * m_skidSoundMultiplier;
            m_bWasSkidSoundAsked = true;
        }
        else
        {
            m_skidSource.volume = 0;
        }
    }

	public static float Coserp(float start, float end,  float fValue)
	{
		// Eases in. For example, fValue 0.5 gives 1 − cos(π/4) ≈ 0.29 of the way from start to
		// end.
		return Mathf.Lerp(start, end, 1.0f - Mathf.Cos(fValue * Mathf.PI * .5f)); 
	}
	
	public static float Sinerp(float start, float end,  float fValue)
	{
		// Eases out. For example, fValue 0.5 gives sin(π/4) ≈ 0.71 of the way from start to end.
		return Mathf.Lerp(start, end, Mathf.Sin( fValue * Mathf.PI * .5f)); 
	}    
}
