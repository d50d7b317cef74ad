using UnityEngine;
using System.Collections;

public class CECarSoundManager : CEIVehicleSoundManager
{
    [SerializeField]
    private AudioClip m_soundD;
    [SerializeField]
    private AudioClip m_soundF;
    [SerializeField]
    private AudioClip m_soundK;
	[SerializeField]
	private AudioClip m_soundL;

	private AudioSource m_sourceD;
	private AudioSource m_sourceF;
	private AudioSource m_sourceK;
	private AudioSource m_sourceL;

	[SerializeField]
	private float m_volumeD = 1f;
	[SerializeField]
	private float m_volumeF = 1f;
	[SerializeField]
	private float m_volumeK = 1f;
	[SerializeField]
	private float m_volumeL = 1f;

	float invCarMaxSpeed = 150f;
	float gearShiftTime = 0.1f;			// Time of transition between two gears
	int topGear = 3;					// Maximum number of gears available on the current car
	int gear;							// Current gear : 0 ~ Idle, 1 ~ Low, 2 ~ Med, 3 ~ High
	float prevPitchFactor;				// Previous pitch value of low-med-high sounds

	public float idlePitch = 0.7f;		// Idle pitch value
	public float startPitch = 0.85f;	// Starting pitch value

	public float lowPitch = 1.17f;		// Combined with the velocity to calculate the low engine pitch
	public float medPitch = 1.25f;		// Combined with the velocity to calculate the med engine pitch

	public float highPitchFirst = 1.65f;
	public float highPitchSecond = 1.76f;
	public float highPitchThird = 1.8f;
	public float highPitchFourth = 1.86f;

	public float shiftPitch = 1.44f;	// Combined with the velocity to calculate the idle+gear transition pitch

	[SerializeField]
	private float m_minDistance = 20f;

    public override void InitializeComponent()
    {
        StartCoroutine(InitializeSoudManager());
    }


    /// <summary>
    /// Waits 0.1 s before setup, so Update returns early until m_vehicle is set and the sources
    /// exist.
    /// </summary>
    IEnumerator InitializeSoudManager()
    {
        yield return new WaitForSeconds(0.1f);
        m_bWasSkidSoundAsked = false;
        m_vehicle = GetComponent<CEVehicle>();

        GameObject currentGameobject = gameObject;
        
        // Four looping engine layers share one object; D, F and L follow pitch, K only follows
        // speed through its volume.
        m_sourceD = currentGameobject.AddComponent<AudioSource>();
        m_sourceD.loop = true;
        m_sourceD.clip = m_soundD;
		m_sourceD.volume = m_volumeD;
        m_sourceD.spatialBlend = 0.9f;
        m_sourceD.minDistance = m_minDistance;
        m_sourceD.maxDistance = 100.0f;
		m_sourceD.Play();

        m_sourceF = currentGameobject.AddComponent<AudioSource>();
        m_sourceF.loop = true;
        m_sourceF.clip = m_soundF;
		m_sourceF.volume = m_volumeF;
        m_sourceF.spatialBlend = 0.9f;
        m_sourceF.minDistance = m_minDistance;
        m_sourceF.maxDistance = 100.0f;
		m_sourceF.Play();

        m_sourceK = currentGameobject.AddComponent<AudioSource>();
        m_sourceK.loop = true;
        m_sourceK.clip = m_soundK;
		m_sourceK.volume = m_volumeK;
        m_sourceK.spatialBlend = 0.9f;
        m_sourceK.minDistance = m_minDistance;
        m_sourceK.maxDistance = 100.0f;
        m_sourceK.Play();

		m_sourceL = currentGameobject.AddComponent<AudioSource>();
		m_sourceL.loop = true;
		m_sourceL.clip = m_soundL;
		m_sourceL.volume = m_volumeL;
        m_sourceL.spatialBlend = 0.9f;
        m_sourceL.minDistance = m_minDistance;
        m_sourceL.maxDistance = 100.0f;
		m_sourceL.Play();

        m_skidSource = currentGameobject.AddComponent<AudioSource>();
        m_skidSource.loop = true;
        m_skidSource.clip = m_skidSound;
        m_skidSource.volume = 0.0f;
        m_skidSource.spatialBlend = 0.9f;
        m_skidSource.minDistance = m_minDistance;
        m_skidSource.maxDistance = 100.0f;
        m_skidSource.Play();

        // Additional infos about vehicle
        invCarMaxSpeed = 1.0f / (m_vehicle.GetTopSpeed() * 1.2f) ;
        topGear = m_vehicle.GetGearsNumber();
    }

    void OnDestroy()
    {
        m_soundD = null;
        m_soundF = null;
        m_soundK = null;
        m_soundL = null;

        m_sourceD = null;
        m_sourceF = null;
        m_sourceK = null;
        m_sourceL = null;

        OnDestroyCommon();
    }

    void Update()
    {
        if (m_vehicle == null)
        {
            return;
        }

		// Get speed
		float speed = m_vehicle.GetLastLocalVelocity();
		float percentFactor = Mathf.Clamp01(Mathf.Abs(speed) * invCarMaxSpeed);

		// Update 'Found' sound parameters according to velocity (lerp from 0 ~ max speed, to 0 ~ max volume)
		m_sourceK.volume = Mathf.Lerp(0, m_volumeK, percentFactor);

		// Calculate which gear is used, and how much we are on it
		float gearPercentage = Sinerp(0, topGear, percentFactor);
		int newGear = (int)gearPercentage;

		// If the engine should play idle sound (reverse mode)
		if (newGear >= 1 && speed < 0)
			newGear = 0;

		// Leaves only the fraction into the current gear, 0 to 1.
		gearPercentage -= newGear;

		// Card throttle value (used to modulate 'Full-On' sound parameters)
		float fCarThrottle = gearPercentage;

		// Use the throttle value to change gearPercentage: high throttle is seen as more advanced in a gear (can be tweaked)
		gearPercentage *= 0.3f;

		// Probably useless, jut in case the car custom script changed the value to handle last GEAR specifics (we don't mind on this case)
		float newPercentFactor = 1f;

		// Modify gearPercentage in order to give smoother sound transition from one gear to another
		gearPercentage += fCarThrottle * 0.7f * (Mathf.Clamp01(newPercentFactor * 2.0f));

		// The gear has changed, update all sound settings to match it
		if (newGear != gear)
		{
			// The shift coroutine runs for gearShiftTime; the normal pitch lerp below is skipped
			// only for the frame the gear changes.
			if (newGear > gear)
				StartCoroutine(GearShift(prevPitchFactor, gearPercentage, gear, true));

			else
				StartCoroutine(GearShift(prevPitchFactor, gearPercentage, gear, false));

			// Set after starting the coroutine, which reads the field each frame and so sees the
			// new gear.
			gear = newGear;
		}

		// Normal sound lerping for current gear
		else
		{
			float newPitch = 0.0f;

            if (gear == 0)
            {
                newPitch = Mathf.Lerp(idlePitch, highPitchFirst, gearPercentage);
            }
            else if(gear == 1)
            {
                newPitch = Mathf.Lerp(startPitch, highPitchSecond, gearPercentage);
            }
            else if(gear == 2)
            {
                newPitch = Mathf.Lerp(lowPitch, highPitchThird, gearPercentage);
            }
            else
            {
                newPitch = Mathf.Lerp(medPitch, highPitchFourth, gearPercentage);
            }



			SetPitch(newPitch);
			SetVolume(newPitch, newPercentFactor);
			prevPitchFactor = gearPercentage;
		}

        // With no Skid request this frame the skid volume fades by 20% per frame and snaps to zero
        // under 0.05.
        if (!m_bWasSkidSoundAsked && m_skidSource.volume > 0.0f)
        {
            m_skidSource.volume = m_skidSource.volume * 0.8f;
            if (m_skidSource.volume < 0.05f)
            {
                m_skidSource.volume = 0.0f;
            }
        }

        // Cleared every frame so Skid must be called each frame to keep the sound at full volume.
        m_bWasSkidSoundAsked = false;
    }
	
	void SetPitch(float pitch)
	{
        // A NaN pitch is ignored so the sources keep their last valid pitch.
        if (!float.IsNaN(pitch))
        {
            m_sourceD.pitch = pitch;
            m_sourceF.pitch = pitch;
            m_sourceL.pitch = pitch;
        }
	}

	void SetVolume(float pitch, float carThrottle) 
	{
		// Mathf.Lerp clamps, so volume is 0 at startPitch or below and full at highPitchSecond or
		// above.
		float fFactor = Mathf.Lerp(0.0f, 1.0f, (pitch - startPitch) / (highPitchSecond - startPitch));

		m_sourceD.volume = Mathf.Lerp(0, m_volumeD, fFactor);

		float volumeF = Mathf.Lerp(m_volumeF * 0.8f, m_volumeF, fFactor);
		// Throttle scales only the top 30% of the F volume; 70% always remains.
		m_sourceF.volume = (volumeF * 0.7f) + (volumeF * 0.3f * Mathf.Clamp01(carThrottle));
	}

    IEnumerator GearShift(float fOldPitchFactor, float fNewPitchFactor, int iGear, bool bShiftUp)
    {
        float fTimer = 0.0f;
        float fPitchFactor = 0.0f;
        float fNewPitch = 0.0f;
        float fCarThrottle = m_vehicle.GetThrottle();

        if (bShiftUp)
        {
            while (fTimer < gearShiftTime)
            {
                fPitchFactor = Mathf.Lerp(fOldPitchFactor, 0.0f, fTimer / gearShiftTime);

                // Reads the field gear, already set to the new gear by Update, not the iGear
                // argument.
                if (gear == 0)
                {
                    fNewPitch = Mathf.Lerp(lowPitch, highPitchFirst, fPitchFactor);
                }
                else
                {
                    fNewPitch = Mathf.Lerp(lowPitch, highPitchSecond, fPitchFactor);
                }

                SetPitch(fNewPitch);
                SetVolume(fNewPitch, fCarThrottle);

                // deltaTime is already scaled by timeScale, so the shift pauses when timeScale
                // is zero.
                fTimer += Time.deltaTime;
                yield return null;
            }
        }
        else
        {
            while (fTimer < gearShiftTime)
            {   
                fPitchFactor = Mathf.Lerp(0.0f, 1.0f, fTimer / gearShiftTime);
                fNewPitch = Mathf.Lerp(lowPitch, shiftPitch, fPitchFactor);
                SetPitch(fNewPitch);
                SetVolume(fNewPitch, fCarThrottle);

                fTimer += Time.deltaTime;
                yield return null;
            }
        }
    }

    public override void Mute(bool mustMute)
    {
        m_sourceD.mute = mustMute;
        m_sourceF.mute = mustMute;
        m_sourceK.mute = mustMute;
        m_sourceL.mute = mustMute;
        m_skidSource.mute = mustMute;
    }
}
