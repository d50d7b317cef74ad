/*
 * Two components live here: a relay that sets a vehicle's m_isVisible flag from Unity's visibility
 * callbacks, and an abstract base class for race vehicles that holds gears, turbo,
 * collision-effect and slipstream state. Subclasses call InitCommon first; it caches components,
 * converts gear speeds in place and takes a skidmark. After that, they drive per-frame logic
 * through UpdateGear, EvaluateSpeedToTurn, CheckTurboTime and ComputeAspiration. Particle playback
 * in the turbo, shock and slipstream paths is gated by m_isDisplayingEffects. The static
 * s_vehiclesInRace array is shared by every instance; ComputeAspiration scans it, and a level load
 * clears it.
 */
using System;
using UnityEngine;

/// <summary>
/// Unity calls OnBecameVisible and OnBecameInvisible on scripts that share a GameObject with a
/// Renderer, so this goes on the mesh object. m_carBehaviour must be assigned in the inspector
/// because both callbacks dereference it without a check.
/// </summary>
public class CECarMeshVisibilty : MonoBehaviour
{
    [SerializeField]
    private CEIVehicleBehaviour m_carBehaviour;

    private void OnDestroy()
    {
        m_carBehaviour = null;
    }

    private void OnBecameVisible()
    {
        m_carBehaviour.m_isVisible = true;
    }

    private void OnBecameInvisible()
    {
        m_carBehaviour.m_isVisible = false;
    }
}

/// <summary>
/// Subclasses own the update loop; this base only supplies the shared state and the helpers they
/// call.
/// </summary>
public abstract class CEIVehicleBehaviour : FlashReadyMonoBehaviour
{
    /// <summary>
    /// Seconds that must pass between collision vibrations; OnCollisionBegin compares it against
    /// m_vibrationTime.
    /// </summary>
    private const float C_MIN_TIME_BETWEEN_VIBRATIONS_SHOCK = 0.5f;
    public const float C_MIN_SPEED_SKIDMARK_SMOKE = 10f;

    public enum DrivingState
    {
        RACE_BEGIN,
        DRIVE,
        RACE_END
    }

    public abstract bool IsWheelGrounded(int wheelIdx);

    /// <summary>
    /// Static, so all vehicles see the same array; ComputeAspiration needs it non-null and skips
    /// the entry equal to this vehicle's own CEVehicle.
    /// </summary>
    public static CEVehicle[] s_vehiclesInRace;
    protected DrivingState m_drivingState;
    protected CEVehicleCommand m_vehicleCommand;
    /// <summary>
    /// Zero-based after UpdateGear's final decrement; it is -1 when there is no throttle and speed
    /// is below the first gear's limit.
    /// </summary>
    protected int m_iCurrentGear;
    [SerializeField]
    protected CEGearsInfo m_gearsInfo;
    [SerializeField]
    protected Transform[] m_frontWheels;
    [SerializeField]
    protected Transform[] m_rearWheels;
    [SerializeField]
    protected VehicleFxInfo m_vehicleFxInfo;
    [SerializeField]
    protected BrakeInfo m_brakeInfo;
    [SerializeField]
    protected DriftInfo m_driftInfo;
    [SerializeField]
    protected TurboInfo m_turboInfo;
    [SerializeField]
    protected CESkidmark m_skidmarks;
    [SerializeField]
    protected CECarFxSpeed m_speedFx;
    [SerializeField]
    protected AspirationInfo m_aspirationInfo;
    /// <summary>
    /// Four entries, allocated and zeroed only when m_useSkidmarks is set.
    /// </summary>
    protected float[] m_aSkidmarkTime;
    protected Rigidbody m_rigidBody;
    protected CEIVehicleSoundManager m_carSoundManager;
    protected bool m_isOnTheGround;
    protected Transform m_transform;
    protected bool m_isDrifting;
    public bool m_useRigidbodyConstraints;
    protected CEVehiclePhysicsManager.FieldsType m_fieldType;
    public GameObject m_mainBodyCollider;
    protected bool m_isInTurboMode;
    /// <summary>
    /// Time.time of the last successful turbo activation, read both by the one-second restack guard
    /// and by the duration check.
    /// </summary>
    protected float m_turboTime;
    [SerializeField]
    protected ParticleSystem[] m_turboFx;
    /// <summary>
    /// Gates every particle Play and Stop call in the turbo, shock and slipstream paths; sounds and
    /// forces are not gated.
    /// </summary>
    protected bool m_isDisplayingEffects;
    protected CEVehicle m_vehicle;
    [NonSerialized]
    public Vector3 m_lastRelativeVelocity;
    [SerializeField]
    protected bool m_useAspiration = false;
    [SerializeField]
    protected Transform m_renderers;
    protected bool m_isPlayer;
    [SerializeField]
    private LayerMask m_shockLayers;
    /// <summary>
    /// Starts at 10, drops by one on each successful activation, and is pushed to CEGameManager
    /// item slot 0 after each drop.
    /// </summary>
    private int m_availableTurbos = 10;
    /// <summary>
    /// Negative means no air time is being measured; otherwise it holds the Time.time stamp that
    /// GetAirTime subtracts from.
    /// </summary>
    protected float m_airTime = -1f;
    public float m_lateSpeedBonus = 1f;
    public bool m_isVisible = true;
    [SerializeField]
    protected bool m_useSkidmarks = true;

    /// <summary>
    /// Starts at -10 so the first shock vibration is never held back by the 0.5 s gap.
    /// </summary>
    private float m_vibrationTime = -10f;

    private void OnDestroy()
    {
        for (int i = 0; i < m_frontWheels.Length; ++i)
        {
            m_frontWheels[i] = null;
        }
        m_frontWheels = null;
        for (int i = 0; i < m_rearWheels.Length; ++i)
        {
            m_rearWheels[i] = null;
        }
        m_rearWheels = null;
        m_vehicleFxInfo = null;
        m_brakeInfo = null;
        m_driftInfo = null;
        m_skidmarks = null;
        m_aSkidmarkTime = null;
        m_fieldType = null;
        m_speedFx = null;
        if (m_turboFx != null)
        {
            // Clears the particle references before the array itself is dropped.
            Array.Clear(m_turboFx, 0, m_turboFx.Length);
            m_turboFx = null;
        }
        m_aspirationInfo = null;
        m_renderers = null;
    }

    /// <summary>
    /// Must run once, before anything that uses m_rigidBody, m_transform or the gears, because
    /// SetupGears converts speeds in place.
    /// </summary>
    protected void InitCommon()
    {
        m_carSoundManager = GetComponent<CEIVehicleSoundManager>();
        m_transform = transform;
        m_rigidBody = GetComponent<Rigidbody>();
        m_vehicleCommand = new CEVehicleCommand();
        m_vehicle = GetComponent<CEVehicle>();
        SetupGears();
        if (m_useSkidmarks)
        {
            SetupSkidmarks();
        }
    }

    /// <summary>
    /// Replaces any serialized m_skidmarks with the instance handed out by CESkidmarkManager.
    /// </summary>
    private void SetupSkidmarks()
    {
        m_skidmarks = CESkidmarkManager.Instance.GetSkidmark();
        m_aSkidmarkTime = new float[4];
        for (int i = 0; i < m_aSkidmarkTime.Length; ++i)
        {
            m_aSkidmarkTime[i] = 0f;
        }
    }

    protected void OnDestroyCommon()
    {
        m_vehicleCommand = null;
        m_gearsInfo = null;
        m_carSoundManager = null;
        m_transform = null;
        m_rigidBody = null;
        m_mainBodyCollider = null;
        m_vehicle = null;
    }

    /// <summary>
    /// Leaving RACE_BEGIN applies rigidbody constraints for both DRIVE and RACE_END, and only DRIVE
    /// fires the OnRaceBegin hook. Passing RACE_BEGIN only stores the state and does not remove the
    /// constraints.
    /// </summary>
    public void SetDrivingState(DrivingState drivingState)
    {
        m_drivingState = drivingState;
        if (drivingState != DrivingState.RACE_BEGIN) // DRIVE or RACE_END
        {
            // call constraints
            AddConstraintsRigidbody();
        }
        if (drivingState == DrivingState.DRIVE)
        {
            OnRaceBegin();
        }
    }

    protected virtual void OnRaceBegin()
    {
        
    }

    public void RemoveConstraintsRigidbody()
    {
        if (m_useRigidbodyConstraints)
        {
            m_rigidBody.constraints = RigidbodyConstraints.None;
        }
    }

    /// <summary>
    /// Freezing X and Z rotation and Y position keeps the body upright at a fixed height; both
    /// constraint methods do nothing unless m_useRigidbodyConstraints is set.
    /// </summary>
    public void AddConstraintsRigidbody()
    {
        if (m_useRigidbodyConstraints)
        {
            m_rigidBody.constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ | RigidbodyConstraints.FreezePositionY;
        }
    }

    /// <summary>
    /// With gear limits of 10, 20 and 30, throttle on and z = 25, the value starts at 1, becomes 2
    /// at idx 0 and 3 at idx 1, then decrements to 2. With throttle off and z = 5, the result is
    /// -1. The last gear's limit is never compared, and later matches overwrite earlier ones, so
    /// the limits are assumed to ascend.
    /// </summary>
    protected void UpdateGear(Vector3 v3RelativeVelocity)
    {
        if (m_vehicleCommand.throttle > 0f)
        {
            m_iCurrentGear = 1;
        }
        else
        {
            m_iCurrentGear = 0;
        }
        for (int idx = 0; idx < (m_gearsInfo.m_gearsNumber - 1); ++idx)
        {
            if (v3RelativeVelocity.z > m_gearsInfo.m_gears[idx].maxGearSpeed)
            {
                m_iCurrentGear = (idx + 2);
            }
        }
        m_iCurrentGear--;
    }

    public float GetThrottle()
    {
        return m_vehicleCommand.throttle;
    }

    public int GetCurrentGear()
    {
        return m_iCurrentGear;
    }

    /// <summary>
    /// When m_topSpeed is zero, this falls back to the last gear's limit, which is in m/s once
    /// SetupGears has run.
    /// </summary>
    public float GetTopSpeed()
    {
        if (m_gearsInfo.m_topSpeed == 0f)
        {
            return m_gearsInfo.m_gears[m_gearsInfo.m_gears.Length - 1].maxGearSpeed;
        }
        else
        {
            return m_gearsInfo.m_topSpeed;
        }
    }

    public int GetGearsNumber()
    {
        return m_gearsInfo.m_gears.Length;
    }

    public CEVehicleCommand CarCommand
    {
        get { return m_vehicleCommand; }
        set { m_vehicleCommand = value; }
    }

    public bool IsOnTheGround()
    {
        return m_isOnTheGround;
    }

    /// <summary>
    /// Takes km/h and writes the same converted value to both the last gear and m_topSpeed. It
    /// indexes by m_gearsNumber, so SetupGears must already have filled that field.
    /// </summary>
    public void SetTopSpeed(float speedInKmh, float accelerationCoef)
    {
        m_gearsInfo.m_gears[m_gearsInfo.m_gearsNumber - 1].maxGearSpeed = CEVehicleUTils.ConvertKmphToMeterPerSecond(speedInKmh);
        m_gearsInfo.m_topSpeed = m_gearsInfo.m_gears[m_gearsInfo.m_gearsNumber - 1].maxGearSpeed;
        m_gearsInfo.m_accelerationMultiplier = accelerationCoef;
    }

    /// <summary>
    /// m_topSpeed is read from the last gear before the loop converts the array, so that value is
    /// converted exactly once, just like each gear.
    /// </summary>
    private void SetupGears()
    {
        m_gearsInfo.m_gearsNumber = m_gearsInfo.m_gears.Length;
        m_gearsInfo.m_topSpeed = CEVehicleUTils.ConvertKmphToMeterPerSecond(m_gearsInfo.m_gears[m_gearsInfo.m_gearsNumber - 1].maxGearSpeed);
        for (int i = 0; i < m_gearsInfo.m_gearsNumber; ++i)
        {
            m_gearsInfo.m_gears[i].maxGearSpeed = CEVehicleUTils.ConvertKmphToMeterPerSecond(m_gearsInfo.m_gears[i].maxGearSpeed);
        }
    }

    public bool IsDrifting()
    {
        return m_isDrifting;
    }

    /// <summary>
    /// Returns elapsed seconds since the airborne stamp was taken, or -1 when no stamp is set.
    /// </summary>
    public float GetAirTime()
    {
        if (m_airTime >= 0f)
        {
            return (Time.time - m_airTime);
        }
        else
        {
            return -1f;
        }
    }

    /// <summary>
    /// Clears both velocities and the air-time stamp so a respawned car starts at rest and
    /// grounded.
    /// </summary>
    public void OnRespawn()
    {
        m_airTime = -1f;
        m_rigidBody.velocity = Vector3.zero;
        m_rigidBody.angularVelocity = Vector3.zero;
    }

    /// <summary>
    /// Speed is normalised by m_topSpeed before the curve lookup; at half top speed the curve is
    /// read at 0.5 and scaled by m_maxTurnDegrees.
    /// </summary>
    protected float EvaluateSpeedToTurn(float fSpeed)
    {
        return (m_gearsInfo.m_turnCurve.Evaluate(fSpeed / m_gearsInfo.m_topSpeed) * m_gearsInfo.m_maxTurnDegrees);
    }

    public CEGearsInfo GetGearsInfo()
    {
        return m_gearsInfo;
    }

    public Transform[] GetFrontWheels()
    {
        return m_frontWheels;
    }

    public Transform[] GetRearWheels()
    {
        return m_rearWheels;
    }

    public VehicleFxInfo GetVehicleFxInfo()
    {
        return m_vehicleFxInfo;
    }

    public BrakeInfo GetBrakeInfo()
    {
        return m_brakeInfo;
    }

    public DriftInfo GetDriftInfo()
    {
        return m_driftInfo;
    }

    /// <summary>
    /// Requires DRIVE state and at least one turbo left. Inside an active turbo, another charge is
    /// accepted only after one second. For example, activating at t = 3 makes t = 3.5 fail, while t
    /// = 4.2 succeeds, spends a charge and restarts the duration timer.
    /// </summary>
    public bool TryActivateTurbo()
    {
        if (m_availableTurbos < 1 || m_drivingState != DrivingState.DRIVE)
        {
            return false;
        }
        if (m_isInTurboMode)
        {
            if ((Time.time - m_turboTime) > 1f)
            {
                m_turboTime = Time.time;
                m_availableTurbos--;
                OnTurboActivated();
                return true;
            }
            return false;
        }
        else
        {
            m_isInTurboMode = true;
            m_turboTime = Time.time;
            m_availableTurbos--;
            OnTurboActivated();
            return true;
        }
    }

    protected void OnTurboActivated()
    {
        // The kick scales with the current fraction of top speed, and VelocityChange ignores mass.
        // At 25 m/s with a top speed of 50 and instantBoost 10, the car gains 5 m/s forward; at a
        // standstill it gains nothing.
        m_rigidBody.AddRelativeForce(Vector3.forward * m_turboInfo.instantBoost * m_rigidBody.velocity.magnitude / m_gearsInfo.m_topSpeed, ForceMode.VelocityChange);
        if (m_isDisplayingEffects)
        {
            PlayTurboFx();
        }
        m_vehicle.PlaySoundFx(m_turboInfo.soundIdx, false, 1f);
        CEGameManager.SetItemCnt(0, m_availableTurbos);
        OnTurboActivatedSpecific();
    }

    protected virtual void OnTurboActivatedSpecific()
    {
    }

    private void PlayTurboFx()
    {
        for (int i = 0; i < m_turboFx.Length; ++i)
        {
            m_turboFx[i].Play(true);
        }
    }

    private void StopTurboFx()
    {
        for (int i = 0; i < m_turboFx.Length; ++i)
        {
            m_turboFx[i].Stop(true);
        }
    }

    /// <summary>
    /// Subclasses must poll this while in turbo. It does not check m_isInTurboMode, so once the
    /// duration has passed, every call repeats the stop and OnStopTurboSpecific; overrides must
    /// tolerate repeated calls.
    /// </summary>
    protected void CheckTurboTime()
    {
        if ((Time.time - m_turboTime) > m_turboInfo.turboDuration)
        {
            m_isInTurboMode = false;
            if (m_isDisplayingEffects)
            {
                StopTurboFx();
            }
            OnStopTurboSpecific();
        }
    }

    protected virtual void OnStopTurboSpecific()
    {
    }

    /// <summary>
    /// Does not push the new count to CEGameManager; only an activation does that.
    /// </summary>
    public void SetAvailableTurbo(int turbo)
    {
        m_availableTurbos = turbo;
    }

    public int GetAvailableTurbo()
    {
        return m_availableTurbos;
    }

    public void OnCollisionBegin(Collision collision)
    {
        // The mask test shifts one bit by the other object's layer; for example, layer 8 tests bit
        // 256. The effect also needs effects enabled and shock particles assigned.
        if (((m_shockLayers.value & (1 << collision.gameObject.layer)) > 0) && m_isDisplayingEffects && m_vehicleFxInfo.shockParticles != null)
        {
            // Reads the first contact point, so the collision must carry at least one contact.
            Vector3 contactPoint = collision.contacts[0].point;
            if (collision.rigidbody != null)
            {
                // When the other object has a rigidbody, the particle height comes from this
                // vehicle's local Y plus vehicleShockHeight instead of from the contact point.
                contactPoint.y = m_transform.localPosition.y + m_vehicleFxInfo.vehicleShockHeight;
            }
            m_vehicleFxInfo.shockParticlesTransform.position = contactPoint;
            m_vehicleFxInfo.shockParticles.Play(true);
            m_vehicle.PlaySoundFx(m_vehicleFxInfo.shockSoundIdx, false, 1f);

            float currentTime = Time.time;
            // Only the player vibrates, and only if vibrations are enabled and at least 0.5 s has
            // passed since the last one.
            if (m_isPlayer && CEOptionsManager.IsUsingVibrations()
                && currentTime - m_vibrationTime > C_MIN_TIME_BETWEEN_VIBRATIONS_SHOCK)
            {
                m_vibrationTime = currentTime;
                Handheld.Vibrate();
            }
        }
    }

    /// <summary>
    /// Below minSpeedForAspiration, slipstream drops at once with no grace period. Otherwise the
    /// loop picks the nearest rival that faces roughly the same way and lies ahead within
    /// minDistanceForAspiration. currentAspirationCoef keeps its last value whenever no rival
    /// qualifies.
    /// </summary>
    protected void ComputeAspiration(float currentSpeed)
    {
        if (currentSpeed < m_aspirationInfo.minSpeedForAspiration)
        {
            if (m_aspirationInfo.isAspired)
            {
                m_aspirationInfo.isAspired = false;
                m_aspirationInfo.aspirationBeginningTime = -1f;
                if (m_isDisplayingEffects && m_aspirationInfo.aspirationFx.m_isPlaying)
                {
                    m_aspirationInfo.aspirationFx.Stop();
                }
            }
            return;
        }
        float minDistance = float.MaxValue;
        Vector3 forwardDirection = m_transform.forward;
        Vector3 position = m_transform.localPosition;
        float halfWidth = m_vehicle.m_geometryInfo.m_vehicleSize.x * 0.5f;
        for (int i = 0; i < s_vehiclesInRace.Length; ++i)
        {
            if (s_vehiclesInRace[i] != m_vehicle)
            {
                Vector3 vehicleForward = s_vehiclesInRace[i].GetForwardDirection();
                Vector3 vehiclePosition = s_vehiclesInRace[i].GetPosition();
                float orientationDotProduct = Vector3.Dot(forwardDirection, vehicleForward);
                if (orientationDotProduct >= m_aspirationInfo.minOrientationDotProd)
                {
                    Vector3 relativeRayToVehiculePosition = (vehiclePosition - position);
                    // A positive value means this car is behind the rival along the rival's own
                    // heading.
                    float forwardCoef = Vector3.Dot(vehicleForward, relativeRayToVehiculePosition);
                    float rightCoef = Mathf.Abs(Vector3.Dot(s_vehiclesInRace[i].GetRightDirection(), relativeRayToVehiculePosition));
                    // The lateral tolerance widens with the offset: with halfWidth 1 and an offset
                    // of 1.05, the limit is 1.105, so the rival still counts.
                    if (forwardCoef > 0f
                        && rightCoef < (halfWidth * (1 + rightCoef * 0.1f))
                        && forwardCoef <= m_aspirationInfo.minDistanceForAspiration
                        && forwardCoef < minDistance)
                    {
                        minDistance = forwardCoef;
                        // Lerps from the maximum coefficient at distance 0 to the minimum at the
                        // distance limit; a rival at half the limit gives the midpoint.
                        m_aspirationInfo.currentAspirationCoef = Mathf.Lerp(m_aspirationInfo.maxAspirationCoef, m_aspirationInfo.minAspirationCoef, minDistance / m_aspirationInfo.minDistanceForAspiration);
                        if (m_aspirationInfo.aspirationBeginningTime < 0f)
                        {
                            m_aspirationInfo.aspirationBeginningTime = Time.time;
                        }
                    }
                }
            }
        }
        if (minDistance != float.MaxValue)
        {
            // Detection must persist longer than minAspirationTime after the first stamp before
            // the car counts as aspired.
            if (m_aspirationInfo.aspirationBeginningTime > 0f && Time.time - m_aspirationInfo.aspirationBeginningTime > m_aspirationInfo.minAspirationTime)
            {
                m_aspirationInfo.isAspired = true;
                // Clearing this while aspired means the next loss of a rival begins a fresh grace
                // period.
                m_aspirationInfo.timeSinceNoAspiration = -1f;
                if (m_isDisplayingEffects && !m_aspirationInfo.aspirationFx.m_isPlaying)
                {
                    m_aspirationInfo.aspirationFx.Play();
                }
            }
            else
            {
                m_aspirationInfo.isAspired = false;
                if (m_isDisplayingEffects && m_aspirationInfo.aspirationFx.m_isPlaying)
                {
                    m_aspirationInfo.aspirationFx.Stop();
                }
            }
        }
        else
        {
            // With no rival in range, a grace period of timeToStopAspiration starts. During it, a
            // slipstream that had already begun stays active; once it expires, everything resets.
            if (m_aspirationInfo.timeSinceNoAspiration < 0)
            {
                m_aspirationInfo.timeSinceNoAspiration = Time.time;
            }
            if (Time.time - m_aspirationInfo.timeSinceNoAspiration > m_aspirationInfo.timeToStopAspiration)
            {
                m_aspirationInfo.isAspired = false;
                m_aspirationInfo.aspirationBeginningTime = -1f;
                if (m_isDisplayingEffects && m_aspirationInfo.aspirationFx.m_isPlaying)
                {
                    m_aspirationInfo.aspirationFx.Stop();
                }
            }
            else if (m_aspirationInfo.aspirationBeginningTime > 0f)
            {
                m_aspirationInfo.isAspired = true;
                if (m_isDisplayingEffects && !m_aspirationInfo.aspirationFx.m_isPlaying)
                {
                    m_aspirationInfo.aspirationFx.Play();
                    // The grace stamp is cleared only here, inside the effects branch, when the
                    // effect starts playing.
                    m_aspirationInfo.timeSinceNoAspiration = -1f;
                }
            }
        }
    }

    /// <summary>
    /// Every instance receives this callback; the first one clears and nulls the shared array, and
    /// the rest find it null.
    /// </summary>
    private void OnLevelWasLoaded(int level)
    {
        if (s_vehiclesInRace != null)
        {
            Array.Clear(s_vehiclesInRace, 0, s_vehiclesInRace.Length);
            s_vehiclesInRace = null;
        }
    }

    /// <summary>
    /// Returns only the forward (z) component of the stored relative velocity.
    /// </summary>
    public float GetLastRelativeVelocity()
    {
        return m_lastRelativeVelocity.z;
    }

    public virtual void OnRaceEnd()
    {
    }

    public Transform GetRenderersParent()
    {
        return m_renderers;
    }

    public void SetIsPlayer(bool isPlayer)
    {
        m_isPlayer = isPlayer;
    }
}
