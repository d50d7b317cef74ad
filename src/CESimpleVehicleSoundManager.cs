using UnityEngine;
using System.Collections;

   
/// <summary>
/// Single-layer engine sound variant using the same gear and pitch logic as the four-layer manager.
/// </summary>
public class CESimpleVehicleSoundManager : CEIVehicleSoundManager
{
    private AudioSource m_engineSoundSource;

    [SerializeField]
    private AudioClip m_engineSoundClip;

    [SerializeField]
    private float m_engineSoundVolume;

    [SerializeField]
    private int m_priority = 128;

    [SerializeField]
    private float m_minDistance = 25f;

    private float invCarMaxSpeed = 150f;
    private float gearShiftTime = 0.04f;			// Time of transition between two gears
    private int topGear = 3;					// Maximum number of gears available on the current car
    private int gear;							// Current gear : 0 ~ Idle, 1 ~ Low, 2 ~ Med, 3 ~ High
    private float prevPitchFactor;				// Previous pitch value of low-med-high sounds

    public float idlePitch = 0.7f;		// Idle pitch value
    public float startPitch = 0.85f;	// Starting pitch value
    public float lowPitch = 1.17f;		// Combined with the velocity to calculate the low engine pitch
    public float medPitch = 1.25f;		// Combined with the velocity to calculate the med engine pitch
    public float highPitchFirst = 1.65f;
    public float highPitchSecond = 1.76f;
    public float highPitchThird = 1.8f;
    public float highPitchFourth = 1.86f;

    void OnDestroy()
    {
        m_engineSoundSource = null;
        m_engineSoundClip = null;

        OnDestroyCommon();
    }

    public override void InitializeComponent()
    {
        StartCoroutine(InitializeSoudManager());
    }

    IEnumerator InitializeSoudManager()
    {
        // Waits 0.1 s before setup; Update returns early until m_vehicle is set.
        yield return new WaitForSeconds(0.1f);
        m_bWasSkidSoundAsked = false;
        m_vehicle = GetComponent<CEVehicle>();

        GameObject currentGameobject = gameObject;

        m_engineSoundSource = currentGameobject.AddComponent<AudioSource>();
        m_engineSoundSource.loop = true;
        m_engineSoundSource.clip = m_engineSoundClip;
        m_engineSoundSource.volume = m_engineSoundVolume * 0.5f;
        m_engineSoundSource.priority = m_priority;
        m_engineSoundSource.rolloffMode = AudioRolloffMode.Logarithmic;
        m_engineSoundSource.minDistance = m_minDistance;
        m_engineSoundSource.maxDistance = 100.0f;
        m_engineSoundSource.spatialBlend = 0.9f;
        m_engineSoundSource.Play();

        m_skidSource = currentGameobject.AddComponent<AudioSource>();
        m_skidSource.loop = true;
        m_skidSource.clip = m_skidSound;
        m_skidSource.volume = 0.0f;
        m_skidSource.spatialBlend = 0.9f;
        m_skidSource.Play();

        // Additional infos about vehicle
        invCarMaxSpeed = 1.0f / (m_vehicle.GetTopSpeed() * 1.2f);
        topGear = m_vehicle.GetGearsNumber();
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

        // A stopped car plays the engine at half volume, any motion at full volume.
        if (percentFactor == 0f)
        {
            m_engineSoundSource.volume = m_engineSoundVolume * 0.5f;
        }
        else
        {
            m_engineSoundSource.volume = m_engineSoundVolume;
        }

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
            // A shift runs a pitch coroutine for gearShiftTime; the per-gear lerp runs only on
            // frames without a change.
            if (newGear > gear)
                StartCoroutine(GearShift(prevPitchFactor, gearPercentage, gear, true));

            else
                StartCoroutine(GearShift(prevPitchFactor, gearPercentage, gear, false));

            // Updated after the coroutine starts; the coroutine reads this field and sees the new
            // gear.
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
            else if (gear == 1)
            {
                newPitch = Mathf.Lerp(startPitch, highPitchSecond, gearPercentage);
            }
            else if (gear == 2)
            {
                newPitch = Mathf.Lerp(lowPitch, highPitchThird, gearPercentage);
            }
            else
            {
                newPitch = Mathf.Lerp(medPitch, highPitchFourth, gearPercentage);
            }

            SetPitch(newPitch);
            prevPitchFactor = gearPercentage;
        }

        // Without a Skid call this frame the skid volume fades 20% per frame and snaps to zero
        // below 0.05.
        if (!m_bWasSkidSoundAsked && m_skidSound!=null && m_skidSource.volume > 0.0f)
        {
            m_skidSource.volume = m_skidSource.volume * 0.8f;
            if (m_skidSource.volume < 0.05f)
            {
                m_skidSource.volume = 0.0f;
            }
        }

        // Reset each frame so Skid must be called every frame to sustain the sound.
        m_bWasSkidSoundAsked = false;
    }

    void SetPitch(float pitch)
    {
        if (!float.IsNaN(pitch))
        {
            m_engineSoundSource.pitch = pitch;
        }
    }

    void SetVolume(float pitch, float carThrottle)
    {
        // Clamped lerp: 0 at startPitch or lower, 1 at highPitchSecond or higher.
        float fFactor = Mathf.Lerp(0.0f, 1.0f, (pitch - startPitch) / (highPitchSecond - startPitch));

        float volume = Mathf.Lerp(0, m_engineSoundVolume, fFactor);
        float modulatedVolume = Mathf.Lerp(volume * 0.8f, volume, fFactor);
        m_engineSoundSource.volume = (modulatedVolume * 0.7f) + (modulatedVolume * 0.3f * Mathf.Clamp01(carThrottle));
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

                if (gear == 0)
                {
                    fNewPitch = Mathf.Lerp(lowPitch, highPitchFirst, fPitchFactor);
                }
                else
                {
                    fNewPitch = Mathf.Lerp(lowPitch, highPitchSecond, fPitchFactor);
                }

                SetPitch(fNewPitch);

                // deltaTime is already scaled, so shifts freeze while the game is paused.
                fTimer += Time.deltaTime;
                yield return null;
            }
        }
        else
        {
            while (fTimer < gearShiftTime)
            {
                fPitchFactor = Mathf.Lerp(0.0f, 1.0f, fTimer / gearShiftTime);
                fNewPitch = Mathf.Lerp(lowPitch, highPitchSecond, fPitchFactor);
                SetPitch(fNewPitch);

                fTimer += Time.deltaTime;
                yield return null;
            }
        }
    }

    public override void Mute(bool mustMute)
    {
        m_engineSoundSource.mute = mustMute;
        m_skidSource.mute = mustMute;
    }
}
