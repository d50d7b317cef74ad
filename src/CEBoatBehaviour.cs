/*
 * Drives a Rigidbody boat from a vehicle command (throttle, steer, brake) and animates its visible
 * model. Each physics step FixedUpdate raycasts toward the road layer, then either pushes the hull
 * with spring forces at both sides or snaps the transform to a fixed height. When grounded it then
 * runs side damping, braking, engine torque, steering and thrust in that order, because each step
 * reads fields an earlier one set (m_brakeTorque, m_isDrifting, m_currentTorque,
 * m_timeSinceSteering, m_lastSteerAngle). Update reads the same rigidbody velocity to drive speed
 * effects, gear changes and a bobbing, rolling and leaning offset of m_renderers.
 * InitializeComponent must run first, since it caches mass, the layer mask and the renderer rest
 * pose.
 */
using UnityEngine;
using System.Collections;
using System;

public class CEBoatBehaviour : CEIVehicleBehaviour
{
    /// <summary>
    /// Physics step length used in all force maths; FixedUpdate scales it by Time.timeScale instead
    /// of reading Time.fixedDeltaTime.
    /// </summary>
    public const float C_DEFAULT_FIXED_DELTA_TIME = 0.02f;
    /// <summary>
    /// Seconds between ground raycasts in constant-height mode, jittered by up to 20% each step;
    /// elsewhere the same 0.1 is used as a plain factor.
    /// </summary>
    public const float C_FIXED_Y_RAYCAST_PERIOD = 0.1f;
    /// <summary>
    /// Share per second of local sideways and vertical velocity removed in
    /// AlignVelocityWithVehicle: at a 0.02 step each step keeps 1 - 2.5 * 0.02 = 0.95 of it.
    /// </summary>
    public const float C_ALIGN_VELOCITY_COEF = 2.5f;
    public const float C_GRAVITY = -7f;

    /// <summary>
    /// Engine torque for the current step; CalculateEnginePower sets it and ApplyThrottle scales it
    /// by off-road and late-speed factors before turning it into force.
    /// </summary>
    float m_currentTorque;
    float m_mass;
    /// <summary>
    /// Its local position becomes the rigidbody centre of mass in InitializeComponent, so it must
    /// be assigned.
    /// </summary>
    [SerializeField]
    Transform m_centerOfMass;
    /// <summary>
    /// World velocity read at the start of Update and FixedUpdate; ApplyThrottle uses it, so its
    /// flattened speed is the value before AlignVelocityWithVehicle's damping.
    /// </summary>
    Vector3 m_carCurrentVelocity;
    /// <summary>
    /// Angle from the last ApplySteering call that passed the low-speed check; ApplyThrottle
    /// rotates the thrust by it.
    /// </summary>
    float m_lastSteerAngle;
    /// <summary>
    /// Latest downward raycast; CalculateState counts a hit nearer than 1.2 as grounded and
    /// RaycastAgainstGround reads its collider material for m_fieldType.
    /// </summary>
    RaycastHit m_lastRaycastHit;
    bool m_lastRaycastWasHit;
    float m_lastRaycastTime;
    /// <summary>
    /// Bit mask holding only the road layer, built from the layer index in InitializeComponent.
    /// </summary>
    int m_raycastLayer;
    /// <summary>
    /// Braking amount for this step; CheckBrake builds it and turns it into a backward velocity
    /// change, Drift scales it, and gear 0 in CalculateEnginePower also reads it.
    /// </summary>
    float m_brakeTorque;
    /// <summary>
    /// Set once braking has slowed the boat below the stop speed; after m_timeBeforeReverse seconds
    /// in that state the brake turns into reverse.
    /// </summary>
    bool m_isImmobile;
    /// <summary>
    /// Signed seconds of continuous steering: it grows toward the steer side each step and is reset
    /// to 0 on a side change, on release or in the air.
    /// </summary>
    float m_timeSinceSteering;
    /// <summary>
    /// Time.time when steering was last released or when speed was too low to steer; ApplySteering
    /// and ReduceAngularVelocity measure time from it.
    /// </summary>
    float m_timeSinceNoSteering;
    /// <summary>
    /// Time.time when the current drift began, set 0.1 s in the past so drift lerps start above
    /// zero.
    /// </summary>
    float m_timeSinceDrifting;

    [SerializeField]
    float m_minSpeedCarGrip = 70f;
    [SerializeField]
    float m_maxSpeedCarGrip = 70f;
    [SerializeField]
    float m_power = 1500f;
    [SerializeField]
    float m_maxAngularVelocityBase = 1.7f;
    [SerializeField]
    float m_carTurn = 3f;
    [SerializeField]
    float m_carTurnInverseInertia = 3f;
    /// <summary>
    /// A negative value means no immobile period is running; CheckBrake stamps Time.time on
    /// entering it.
    /// </summary>
    float m_immobileBeginTime = -1f;

    [SerializeField]
    bool m_useConstantHeight;
    [SerializeField]
    float m_heightFromRoad = 0.1f;
    [SerializeField]
    float m_floatingForce = 20f;
    [SerializeField]
    float m_floatingStiffness = 1f;
    [SerializeField]
    float m_influenceLengthPct = 0.3f;
    [SerializeField]
    float m_turnTorqueMultiplier = 1.1f;
    /// <summary>
    /// Local angular velocity written by the last ApplySteering; the next same-side turn blends 80%
    /// toward its new target from this.
    /// </summary>
    Vector3 m_lastAngularVelocity;
    /// <summary>
    /// Speed-scaled yaw-rate cap set once in InitializeComponent.
    /// </summary>
    float m_realMaxAngularVelocity;

    [SerializeField]
    bool m_useSpeedToComputeBrakeForce;
    /// <summary>
    /// True while a player boat is on a surface with a field type; it starts the camera shake once
    /// and keeps the vibration coroutine looping.
    /// </summary>
    bool m_isVibratingCameraOffroad;
    [SerializeField]
    float m_offRoadPenaltyCoef = 1.5f;
    [SerializeField]
    float m_timeBetweenVibrationsOffroad = 0.3f;

    [SerializeField]
    CEVelocityFX[] m_velocityFX;
    [SerializeField]
    BoatRendererMoveInfo m_rendererMoveInfo;
    /// <summary>
    /// Forward speed divided by top speed from the last visible Update; negative when reversing,
    /// and the vibration coroutine reads it.
    /// </summary>
    float m_lastVelocityCoef;
    [SerializeField]
    CEQualityManager.QualityType m_minQualityForVelocityFx = CEQualityManager.QualityType.MEDIUM;
    bool m_isUsingVelocityFx = true;

    /// <summary>
    /// Caches rigidbody mass and centre of mass, chooses constraints for constant-height or
    /// floating mode, and builds the road mask. It scales the yaw cap by top speed: with top speed
    /// 50 it stays at the base 1.7, and every further 22.199997 units of top speed add 10%.
    /// Velocity effects are initialised only at sufficient quality, with null entries logged. Last,
    /// it stores the renderer rest pose that UpdateRendererHeight offsets from.
    /// </summary>
    public override void InitializeComponent()
    {
        InitCommon();
        if(m_speedFx != null)
        {
            m_speedFx.InitFx(m_gearsInfo.m_topSpeed);
        }

        m_isDisplayingEffects = CEQualityManager.IsUsingEffects();

        Vector3 position = m_transform.localPosition;
        m_transform.localPosition = position;

        m_timeSinceSteering = 0f;
        m_timeSinceNoSteering = 0f;

        m_mass = m_rigidBody.mass;
        m_rigidBody.centerOfMass = m_centerOfMass.localPosition;

        if (m_useConstantHeight)
        {
            m_rigidBody.constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ | RigidbodyConstraints.FreezePositionY;
            m_rigidBody.useGravity = false;
        }
        else
        {
            m_rigidBody.constraints = RigidbodyConstraints.None;
        }
        
        m_raycastLayer = (1 << Singleton<CEVehiclePhysicsManager>.Instance.RoadLayer);

        m_brakeTorque = 0f;

        m_realMaxAngularVelocity = m_maxAngularVelocityBase * (1f + (m_gearsInfo.m_topSpeed - 50f) / 22.199997f * C_FIXED_Y_RAYCAST_PERIOD);

        int quality = CEQualityManager.GetQualitySettings();
        m_isUsingVelocityFx = quality >= (int)m_minQualityForVelocityFx;

        if (m_isUsingVelocityFx && m_velocityFX != null)
        {
            for (int i = 0; i < m_velocityFX.Length; i++)
            {
                if (m_velocityFX[i] != null)
                {
                    m_velocityFX[i].Init(quality);
                }
                else
                {
                    Debug.LogError("velocity fx null");
                }
            }
        }

        m_rendererMoveInfo.defaultRendererLocalPosition = m_renderers.localPosition;
        m_rendererMoveInfo.defaultRendererLocalRotation = m_renderers.localEulerAngles;
    }

    /// <summary>
    /// Drops references on destruction, then lets the shared base cleanup run last.
    /// </summary>
    void OnDestroy()
    {
        m_centerOfMass = null;

        if (m_velocityFX != null)
        {
            // Each element is cleared before the array reference itself is dropped.
            Array.Clear(m_velocityFX, 0, m_velocityFX.Length);
            m_velocityFX = null;
        }
        OnDestroyCommon();
    }

    void Update()
    {
        // Nothing visual or gear-related runs before the race starts.
        if (m_drivingState == CEIVehicleBehaviour.DrivingState.RACE_BEGIN)
        {
            return;
        }

        m_carCurrentVelocity = m_rigidBody.velocity;
        Vector3 v3RelativeVelocity = m_transform.InverseTransformDirection(m_carCurrentVelocity);
        float deltaTime = Time.deltaTime;

        // A paused game gives a zero frame time; skipping keeps the renderer motion from stalling
        // mid-state.
        if (deltaTime == 0f)
        {
            return;
        }

        if (m_isInTurboMode)
        {
            CheckTurboTime();
        }

        if (m_isVisible)
        {
            if (m_speedFx != null)
            {
                m_speedFx.UpdateFX(v3RelativeVelocity.z);
            }

            // Forward speed as a fraction of top speed: 0.5 at half speed, negative when going
            // backward; shared by effects, renderer motion and the vibration coroutine.
            m_lastVelocityCoef = v3RelativeVelocity.z / m_gearsInfo.m_topSpeed;
            if (m_isUsingVelocityFx && m_velocityFX != null)
            {
                UpdateVelocityFX(m_lastVelocityCoef);
            }
            // Only visible boats animate their model offsets.
            UpdateRendererHeight(m_lastVelocityCoef, deltaTime);
        }

        UpdateGear(v3RelativeVelocity);

        // Stored so the next frame's gear logic can compare against it.
        m_lastRelativeVelocity = v3RelativeVelocity;
    }

    void FixedUpdate()
    {
        // With Time.timeScale at 0 the step is 0 and nothing is applied.
        float fixedDeltaTime = C_DEFAULT_FIXED_DELTA_TIME * Time.timeScale;

        if (fixedDeltaTime == 0f)
        {
            return;
        }

        // Floating boats need a fresh hit every step for their spring forces; constant-height
        // boats recast only every 0.08 to 0.12 s, with the interval re-rolled on each check.
        if (!m_useConstantHeight || Time.time - m_lastRaycastTime > C_FIXED_Y_RAYCAST_PERIOD * (1f + UnityEngine.Random.Range(-0.2f, 0.2f)))
        {
            // Runs even before the race starts, so the hull is held in place on the water during
            // the countdown.
            RaycastAgainstGround();
        }

        if (m_drivingState == CEIVehicleBehaviour.DrivingState.RACE_BEGIN)
        {
            return;
        }

        m_carCurrentVelocity = m_rigidBody.velocity;
        Vector3 v3RelativeVelocity = m_transform.InverseTransformDirection(m_carCurrentVelocity);

        // Grounded state must be known before any drive forces are chosen.
        CalculateState();

        if (m_isOnTheGround)
        {
            // Damping first changes v3RelativeVelocity in place, so every later step in this frame
            // reads the damped value.
            AlignVelocityWithVehicle(ref v3RelativeVelocity, fixedDeltaTime);

            // CheckBrake runs before the engine because it sets m_isDrifting and may overwrite the
            // throttle through Drift.
            CheckBrake(v3RelativeVelocity, fixedDeltaTime);

            if (m_useAspiration)
            {
                ComputeAspiration(v3RelativeVelocity.z);
            }

            CalculateEnginePower(v3RelativeVelocity, fixedDeltaTime);

            // Any non-zero steer input turns; with none, the yaw is damped instead.
            if (m_vehicleCommand.steer != 0f)
            {
                ApplySteering(v3RelativeVelocity, fixedDeltaTime);
            }
            else
            {
                // Release time is recorded only on the first step without steering, because
                // m_timeSinceSteering is zero afterwards.
                if (m_timeSinceSteering != 0f)
                {
                    m_timeSinceSteering = 0f;
                    m_timeSinceNoSteering = Time.time;
                }
                ReduceAngularVelocity(v3RelativeVelocity, fixedDeltaTime);
            }

            // Thrust is last, so it uses the torque, drift state and steer angle from this step.
            ApplyThrottle(v3RelativeVelocity, fixedDeltaTime);
        }
        else if (m_timeSinceSteering != 0f)
        {
            m_timeSinceSteering = 0f;
            m_timeSinceNoSteering = Time.time;
        }

        m_lastRelativeVelocity = v3RelativeVelocity;
    }

    void RaycastAgainstGround()
    {
        // Ray starts one unit above the transform along its up and is 10 long, so a hit distance
        // of 1 means the position sits exactly on the surface.
        Vector3 up = m_transform.up;
        Vector3 pos = m_transform.localPosition + up;
        m_lastRaycastTime = Time.time;
        m_lastRaycastWasHit = Physics.Raycast(pos, -up, out m_lastRaycastHit, 10f, m_raycastLayer);

        if (m_lastRaycastWasHit)
        {
            if (m_useConstantHeight)
            {
                UpdateHeight();
            }
            else
            {
                Vector3 normal = m_lastRaycastHit.normal;
                // Signed height of the position above the hit, measured along the surface normal.
                float distance = Vector3.Dot(m_transform.localPosition - m_lastRaycastHit.point, normal);

                // 1 when touching, 0 at target height, negative above it: height 0.1 and distance
                // 0.05 give 0.5 (push up), distance 0.12 gives -0.2 (pull down).
                float floatingForceRatio = (m_heightFromRoad - distance) / m_heightFromRoad;
                // Zero when the boat's up matches the surface normal; its part along forward grows
                // with roll about the forward axis, which makes the two side forces unequal and
                // levels the hull.
                Vector3 tilt = Vector3.Cross(normal, up);
                float relativeTilt = Vector3.Dot(m_transform.forward, tilt);

                if (m_drivingState != CEIVehicleBehaviour.DrivingState.RACE_BEGIN)
                {
                    // Beyond the influence band the hull gets no spring force and only gravity
                    // acts.
                    if (floatingForceRatio > -m_influenceLengthPct)
                    {
                        float leftFactor = 1 - 0.5f * relativeTilt;
                        float rightFactor = 1 + 0.5f * relativeTilt;

                        // Force scales with mass, so spring acceleration does not depend on mass;
                        // it is applied one unit to each side of the position along right.
                        m_rigidBody.AddForceAtPosition(m_mass * floatingForceRatio * m_floatingStiffness * m_floatingForce * normal * leftFactor, m_transform.localPosition + m_transform.right);
                        m_rigidBody.AddForceAtPosition(m_mass * floatingForceRatio * m_floatingStiffness * m_floatingForce * normal * rightFactor, m_transform.localPosition - m_transform.right);
                    }
                }
                else
                {
                    // Before the race the tilt correction is twice as strong as during driving.
                    float leftFactor = 1f - relativeTilt;
                    float rightFactor = 1f + relativeTilt;

                    m_rigidBody.AddForceAtPosition(m_mass * floatingForceRatio * m_floatingStiffness * m_floatingForce * normal * leftFactor, m_transform.localPosition + m_transform.right);
                    m_rigidBody.AddForceAtPosition(m_mass * floatingForceRatio * m_floatingStiffness * m_floatingForce * normal * rightFactor, m_transform.localPosition - m_transform.right);

                    // Before the race, spin is removed and speed cut to 10% every step, so the
                    // boat settles on the spot.
                    m_rigidBody.angularVelocity = Vector3.zero;
                    m_rigidBody.velocity = m_rigidBody.velocity * C_FIXED_Y_RAYCAST_PERIOD;
                }
            }

            // The hit collider's physic material selects the surface type; no material, or no hit,
            // leaves m_fieldType null, which the rest of the code treats as on-road.
            PhysicMaterial material = m_lastRaycastHit.collider.material;

            if (material != null)
            {
                m_fieldType = Singleton<CEVehiclePhysicsManager>.Instance.GetFieldFromMaterial(material);
            }
            else
            {
                m_fieldType = null;
            }
        }
        else
        {
            m_fieldType = null;
        }
    }

    /// <summary>
    /// Sets m_isOnTheGround from the latest raycast and keeps m_airTime at -1 while grounded or at
    /// the takeoff time while airborne.
    /// </summary>
    void CalculateState()
    {
        bool flying = true;

        if (!m_useConstantHeight)
        {
            // Because the ray starts one unit up, a 1.2 limit allows the position to be up to 0.2
            // above the hit.
            if (m_lastRaycastWasHit && m_lastRaycastHit.distance < 1.2f)
            {
                flying = false;
            }
        }
        else
        {
            // Constant-height boats are always treated as grounded.
            flying = false;
        }

        if (!flying)
        {
            m_isOnTheGround = true;

            if (m_airTime >= 0f)
            {
                m_airTime = -1f;
            }
        }
        else
        {
            m_isOnTheGround = false;

            if (m_airTime < 0f)
            {
                m_airTime = Time.time;
            }
        }
    }

    /// <summary>
    /// Turns the braking command into m_brakeTorque through a state machine: braking forward slows
    /// with a ramp, braking near standstill holds the boat (or stops it dead at race end), and
    /// holding brake longer than m_timeBeforeReverse in DRIVE switches to reverse. It then decides
    /// drifting, adds off-road drag, manages player vibration and applies the brake as a backward
    /// velocity change.
    /// </summary>
    void CheckBrake(Vector3 v3RelativeVelocity, float deltaTime)
    {
        // Throttle cancels a reverse that braking started.
        if (m_vehicleCommand.throttle > 0f && m_vehicleCommand.isMovingBack)
        {
            m_vehicleCommand.isMovingBack = false;
        }

        if (m_vehicleCommand.isBraking && !m_vehicleCommand.isMovingBack)
        {
            if (m_isImmobile)
            {
                // At race end a standstill brake stops the boat completely and skips the drift and
                // off-road steps below.
                if (m_drivingState == CEIVehicleBehaviour.DrivingState.RACE_END)
                {
                    m_brakeTorque = 0;
                    if (m_brakeInfo.m_brakeBeginTime >= 0f)
                    {
                        m_brakeInfo.m_brakeBeginTime = -1f;
                    }

                    m_rigidBody.velocity = Vector3.zero;
                    m_rigidBody.angularVelocity = Vector3.zero;

                    return;
                }

                // After m_timeBeforeReverse seconds immobile, braking becomes reverse (only in
                // DRIVE) and the brake ramp resets.
                if (Time.time - m_immobileBeginTime > m_brakeInfo.m_timeBeforeReverse)
                {
                    if (m_drivingState == CEIVehicleBehaviour.DrivingState.DRIVE)
                    {
                        m_vehicleCommand.isMovingBack = true;
                    }

                    m_isImmobile = false;

                    if (m_brakeInfo.m_brakeBeginTime >= 0f)
                    {
                        m_brakeInfo.m_brakeBeginTime = -1f;
                    }

                    m_brakeTorque = 0f;
                }
                else
                {
                    if (m_brakeInfo.m_brakeBeginTime < 0f)
                    {
                        // Ramp start is set 0.1 s in the past, so with m_maxBrakeTime 1 the first
                        // step already gives 10% of the force and full force comes after 0.9 s.
                        m_brakeInfo.m_brakeBeginTime = Time.time - C_FIXED_Y_RAYCAST_PERIOD;
                    }

                    m_brakeTorque = m_brakeInfo.m_minBrakeForce * Mathf.Clamp01((Time.time - m_brakeInfo.m_brakeBeginTime) / m_brakeInfo.m_maxBrakeTime);
                }
            }
            else
            {
                // Falling below the stop speed starts the immobile timer only once; later steps
                // keep the first time.
                if (Mathf.Abs(v3RelativeVelocity.z) < m_brakeInfo.m_stopMovingSpeed)
                {
                    m_isImmobile = true;
                    if (m_immobileBeginTime < 0f)
                    {
                        m_immobileBeginTime = Time.time;
                    }

                    if (m_brakeInfo.m_brakeBeginTime < 0f)
                    {
                        m_brakeInfo.m_brakeBeginTime = Time.time - C_FIXED_Y_RAYCAST_PERIOD;
                    }

                    m_brakeTorque = m_brakeInfo.m_minBrakeForce * Mathf.Clamp01((Time.time - m_brakeInfo.m_brakeBeginTime) / m_brakeInfo.m_maxBrakeTime);

                }
                else
                {
                    m_immobileBeginTime = -1f;
                    m_isImmobile = false;

                    // Braking while already going backward is treated as reversing, with no brake
                    // force.
                    if (v3RelativeVelocity.z < 0f)
                    {
                        m_vehicleCommand.isMovingBack = true;

                        if (m_brakeInfo.m_brakeBeginTime >= 0f)
                        {
                            m_brakeInfo.m_brakeBeginTime = -1f;
                        }

                        m_brakeTorque = 0f;
                    }
                    else
                    {
                        if (m_brakeInfo.m_brakeBeginTime < 0f)
                        {
                            m_brakeInfo.m_brakeBeginTime = Time.time - C_FIXED_Y_RAYCAST_PERIOD;
                        }

                        if (m_useSpeedToComputeBrakeForce)
                        {
                            // Above 90% of top speed the factor is quadrupled: 0.95 becomes 3.8,
                            // so braking near top speed is much stronger.
                            float speedCoef = Mathf.Abs(v3RelativeVelocity.z / m_gearsInfo.m_topSpeed);
                            if (speedCoef > 0.9f)
                            {
                                speedCoef *= 4f;
                            }
                            // Here z is not negative, so Sign gives 1 and this is the larger of
                            // the multiplier and m_minBrakeForce, scaled by speed and the time
                            // ramp.
                            m_brakeTorque = Mathf.Max(m_brakeInfo.m_brakeForceMultiplier, m_brakeInfo.m_minBrakeForce * Mathf.Sign(v3RelativeVelocity.z)) * speedCoef * Mathf.Clamp01((Time.time - m_brakeInfo.m_brakeBeginTime) / m_brakeInfo.m_maxBrakeTime);
                        }
                        else
                        {
                            m_brakeTorque = Mathf.Max(m_brakeInfo.m_brakeForceMultiplier, m_brakeInfo.m_minBrakeForce * Mathf.Sign(v3RelativeVelocity.z)) * Mathf.Clamp01((Time.time - m_brakeInfo.m_brakeBeginTime) / m_brakeInfo.m_maxBrakeTime);
                        }
                    }
                }
            }
        }
        else
        {
            m_isImmobile = false;

            if (m_brakeInfo.m_brakeBeginTime >= 0f)
            {
                m_brakeInfo.m_brakeBeginTime = -1f;
            }

            m_brakeTorque = 0f;

            m_immobileBeginTime = -1f;
        }

        // A drift needs braking force, drifting enabled, enough speed, steering and more than 0.1
        // s of steering on one side; it starts only past 0.3 steer but carries on at any non-zero
        // steer.
        if (m_brakeTorque != 0f && m_driftInfo.m_canDrift && Mathf.Abs(v3RelativeVelocity.z) > m_driftInfo.m_minSpeedToDrift && m_vehicleCommand.steer != 0f && Mathf.Abs(m_timeSinceSteering) > C_FIXED_Y_RAYCAST_PERIOD)
        {
            if (!m_isDrifting && Mathf.Abs(m_vehicleCommand.steer) > 0.3f)
            {
                m_isDrifting = true;
                m_timeSinceDrifting = Time.time - C_FIXED_Y_RAYCAST_PERIOD;
            }

            if (m_isDrifting)
            {
                Drift(v3RelativeVelocity);
            }
        }
        else if (m_isDrifting)
        {
            m_isDrifting = false;
        }

        // Off-road, drag is added only above gear 1, and the player gets camera shake plus
        // optional device vibration started once on entry.
        if (m_fieldType != null)
        {
            if (m_iCurrentGear > 1)
            {
                if (m_useSpeedToComputeBrakeForce)
                {
                    float speedCoef = Mathf.Abs(v3RelativeVelocity.z / m_gearsInfo.m_topSpeed);
                    m_brakeTorque += m_fieldType.brakeForce * m_offRoadPenaltyCoef * m_lateSpeedBonus * speedCoef;
                }
                else
                {
                    m_brakeTorque += m_fieldType.brakeForce * m_offRoadPenaltyCoef * m_lateSpeedBonus;
                }
            }

            if (m_isPlayer && !m_isVibratingCameraOffroad)
            {
                m_isVibratingCameraOffroad = true;
                Singleton<CEGameCamera>.Instance.BeginVibration();

                if (CEOptionsManager.IsUsingVibrations())
                {
                    StartCoroutine(UseDeviceVibrations());
                }
            }
        }
        else if (m_isPlayer && m_isVibratingCameraOffroad)
        {
            m_isVibratingCameraOffroad = false;
            Singleton<CEGameCamera>.Instance.StopVibration();
        }

        if (m_brakeTorque != 0f)
        {
            if (m_drivingState == CEIVehicleBehaviour.DrivingState.RACE_END)
            {
                // At race end the brake is tripled.
                m_brakeTorque *= 3;
            }

            // Applied as a velocity change along local backward: brake 10 at a 0.02 step removes
            // 10 * 0.02 * 0.3 = 0.06 per step.
            m_rigidBody.AddRelativeForce(-m_brakeTorque * deltaTime * Vector3.forward * 0.3f, ForceMode.VelocityChange);
        }
    }

    /// <summary>
    /// Pulses the device every m_timeBetweenVibrationsOffroad seconds while off-road and above 30%
    /// of top speed; it ends once m_isVibratingCameraOffroad is cleared.
    /// </summary>
    IEnumerator UseDeviceVibrations()
    {
        while (m_isVibratingCameraOffroad)
        {
            if (m_lastVelocityCoef > 0.3f)
            {
                Handheld.Vibrate();
            }
            yield return new WaitForSeconds(m_timeBetweenVibrationsOffroad);
        }
    }

    void Drift(Vector3 v3RelativeVelocity)
    {
        // Scales the brake and overwrites the command throttle: multiplier 0.5 at half top speed
        // gives throttle 1.25.
        m_brakeTorque *= m_driftInfo.m_driftingBrakeModifier;
        m_vehicleCommand.throttle = 1f + m_driftInfo.m_driftMotorForceMultiplier * v3RelativeVelocity.z / m_gearsInfo.m_topSpeed;
    }

    /// <summary>
    /// Chooses this step's torque: capped reverse force when reversing, gear curves while driving
    /// or drifting, and zero while braking without drifting; turbo then scales it. The gear table
    /// must have at least two entries, since gear 0 reads gear 1.
    /// </summary>
    void CalculateEnginePower(Vector3 v3RelativeVelocity, float deltaTime)
    {
        if (m_vehicleCommand.isMovingBack)
        {
            // Reverse force stops once backward speed passes the first gear's top speed.
            if (v3RelativeVelocity.z < -m_gearsInfo.m_gears[0].maxGearSpeed)
            {
                m_currentTorque = 0f;
            }
            else
            {
                m_currentTorque = m_gearsInfo.m_reverseForce;
            }
            return;
        }
        else if (!m_vehicleCommand.isBraking || m_isDrifting)
        {
            if (m_iCurrentGear > 0)
            {
                float gearMinSpeed = m_gearsInfo.m_gears[m_iCurrentGear - 1].maxGearSpeed;
                float gearTotalSpeedSpan = m_gearsInfo.m_gears[m_iCurrentGear].maxGearSpeed - gearMinSpeed;

                // Progress in the gear starts from the previous gear's top scaled by
                // m_maxSpeedPercentNextGear: previous 20, current 40, percent 0.8 gives start 16
                // and span 20, so speed 26 maps to 0.5.
                float gearProgress = Mathf.Clamp01((v3RelativeVelocity.z - (gearMinSpeed * m_gearsInfo.m_maxSpeedPercentNextGear)) / gearTotalSpeedSpan);
                m_currentTorque = m_gearsInfo.m_gears[m_iCurrentGear].torque.Evaluate(gearProgress) * m_gearsInfo.m_accelerationMultiplier * m_gearsInfo.m_gears[m_iCurrentGear].torqueMultiplier;
            }
            else if (m_iCurrentGear == 0)
            {
                float startProgress = v3RelativeVelocity.z / m_gearsInfo.m_gears[1].maxGearSpeed;

                // From a standstill, gear 1's curve is read at no less than m_accelerationAtStart,
                // with gear 0's own multiplier.
                m_currentTorque = m_gearsInfo.m_gears[1].torque.Evaluate(Mathf.Max(startProgress, m_gearsInfo.m_accelerationAtStart)) * m_gearsInfo.m_accelerationMultiplier * m_gearsInfo.m_gears[m_iCurrentGear].torqueMultiplier;

                if (v3RelativeVelocity.z < 0f)
                {
                    // Moving backward in gear 0 doubles the torque.
                    m_currentTorque *= 2f;
                    m_rigidBody.AddRelativeForce(-m_brakeTorque * deltaTime * Vector3.forward, ForceMode.VelocityChange);
                }
            }
            else if (m_iCurrentGear < 0)
            {
                m_currentTorque = 0; // braking only
            }
        }
        else
        {
            m_currentTorque = 0f;
        }

        if (m_isInTurboMode)
        {
            if (!m_isDrifting)
            {
                // Full turbo when not drifting; while drifting only a tenth of the coefficient is
                // added: coefficient 1.5 gives 1.15.
                m_currentTorque *= m_turboInfo.accelerationCoef;
            }
            else
            {
                m_currentTorque *= 1f + m_turboInfo.accelerationCoef * C_FIXED_Y_RAYCAST_PERIOD;
            }
        }
    }

    //Slows down side moves
    void AlignVelocityWithVehicle(ref Vector3 v3RelativeVelocity, float fixedDeltaTime)
    {
        // Same damping is applied to vertical velocity, so floating bounce is also slowed; the
        // caller's vector is changed through ref.
        v3RelativeVelocity.x = v3RelativeVelocity.x * (1 - C_ALIGN_VELOCITY_COEF * fixedDeltaTime);
        v3RelativeVelocity.y = v3RelativeVelocity.y * (1 - C_ALIGN_VELOCITY_COEF * fixedDeltaTime);

        // Writes the damped velocity back, turned into world space with the current rotation.
        m_rigidBody.velocity = m_transform.TransformDirection(v3RelativeVelocity);
    }

    void ApplyThrottle(Vector3 v3RelativeVelocity, float fixedDeltaTime)
    {
        // Off-road the torque is scaled by the surface handicap and the penalty factor.
        if (m_fieldType != null)
        {
            m_currentTorque = m_fieldType.throttleHandicap * m_currentTorque * m_offRoadPenaltyCoef;
        }
        m_currentTorque *= m_lateSpeedBonus;

        Vector3 carRight = m_transform.right;
        // Flattened velocity and forward, so slopes and vertical bounce do not change thrust
        // direction or grip.
        Vector3 carVelocityHeightless = new Vector3(m_carCurrentVelocity.x, 0f, m_carCurrentVelocity.z);
        Vector3 carForwardHeightless = m_transform.forward;
        carForwardHeightless = new Vector3(carForwardHeightless.x, 0f, carForwardHeightless.z);
        Vector3 thrustDirection = Vector3.Normalize(carForwardHeightless);
        float lateralSpeed = Vector3.Dot(carRight, carVelocityHeightless);

        float heightlessSpeed = carVelocityHeightless.magnitude;
        float throttle = m_vehicleCommand.throttle;

        float maxSpeed = m_gearsInfo.m_topSpeed * m_lateSpeedBonus;

        if (m_vehicleCommand.isMovingBack)
        {
            // Reversing always uses full throttle with the reverse torque chosen in
            // CalculateEnginePower.
            throttle = 1f;
        }
        else
        {
            if (Mathf.Abs(m_vehicleCommand.steer) > 0.6f && !m_isDrifting && m_fieldType == null)
            {
                // Max with 1 means this never lowers throttle; with steer 1, ramp at 1 and
                // multiplier 1.1 it exceeds 1 only above about 1.36 times top speed.
                throttle *= Mathf.Max(v3RelativeVelocity.z / (m_gearsInfo.m_topSpeed * 1.5f) * Mathf.Min(Mathf.Abs(m_timeSinceSteering * 5f), 1f) * m_turnTorqueMultiplier * Mathf.Abs(m_vehicleCommand.steer), 1f);
            }

            if (m_isDrifting && m_fieldType == null)
            {
                // Drift boost lerps from 1 toward its target at m_driftLerpCoef per second since
                // the drift began.
                float driftCoef = Mathf.Max(1f, v3RelativeVelocity.z / m_gearsInfo.m_topSpeed * m_driftInfo.m_driftMotorForceMultiplier * Mathf.Abs(m_vehicleCommand.steer));
                throttle *= Mathf.Lerp(1f, driftCoef, (Time.time - m_timeSinceDrifting) * m_driftInfo.m_driftLerpCoef);
            }

            if (m_fieldType == null && m_useAspiration && m_aspirationInfo.isAspired && !m_isDrifting)
            {
                throttle *= m_aspirationInfo.currentAspirationCoef;
                // Aspiration raises throttle and lifts the speed cap by 10%, on-road and not
                // drifting.
                maxSpeed *= 1.1f;
            }
        }

        // Above 10 speed, while steering, thrust is rotated by the last steer angle toward the
        // steer side, so the boat is pushed into the turn.
        if (Mathf.Abs(v3RelativeVelocity.z) > 10f && m_vehicleCommand.steer != 0)
        {
            float x = thrustDirection.x;
            float z = thrustDirection.z;
            // Sign of steer picks the rotation side; the angle is the last one ApplySteering
            // computed.
            float angleRad = m_lastSteerAngle * Mathf.Deg2Rad * Mathf.Sign(m_vehicleCommand.steer);
            thrustDirection.x = x * Mathf.Cos(angleRad) - z * Mathf.Sin(angleRad);
            thrustDirection.z = x * Mathf.Sin(angleRad) + z * Mathf.Cos(angleRad);
        }

        // Force scales with mass, so the resulting acceleration does not depend on mass.
        Vector3 motorForce = thrustDirection * (m_currentTorque * throttle * m_power) * m_mass;

        if (m_isInTurboMode)
        {
            maxSpeed *= m_turboInfo.maxSpeedCoef;
        }

        // Lerp clamps its factor, so grip stays at m_maxSpeedCarGrip at or above the cap.
        float gripValue = Mathf.Lerp(m_minSpeedCarGrip, m_maxSpeedCarGrip, heightlessSpeed / maxSpeed);

        // Side force opposes sideways speed in proportion to grip and mass.
        Vector3 antiDrift = carRight * (-lateralSpeed * m_mass * gripValue);

        // Thrust stops at the speed cap, but grip keeps acting.
        if (heightlessSpeed < maxSpeed)
        {
            m_rigidBody.AddForce(motorForce * fixedDeltaTime);
        }
        m_rigidBody.AddForce(antiDrift * fixedDeltaTime);
    }

    //Turns the car
    void ApplySteering(Vector3 v3RelativeVelocity, float fixedDeltaTime)
    {
        // Below 2 speed, or below 1 with no throttle, no turn is applied; yaw is damped and the
        // release time refreshed.
        if (Mathf.Abs(v3RelativeVelocity.z) < 2f || (m_vehicleCommand.throttle == 0f && Mathf.Abs(v3RelativeVelocity.z) < 1f))
        {
            m_timeSinceNoSteering = Time.time;
            ReduceAngularVelocity(v3RelativeVelocity, fixedDeltaTime);
            return;
        }

        // Sign(0) is 1, so a first steer to the negative side also resets to 0 before counting.
        if (Mathf.Sign(m_vehicleCommand.steer) != Mathf.Sign(m_timeSinceSteering))
        {
            m_timeSinceSteering = 0; // turning sides
        }

        m_timeSinceSteering += fixedDeltaTime * Mathf.Sign(m_vehicleCommand.steer);

        float handicap = 1f;
        if (m_fieldType != null)
        {
            handicap = m_fieldType.steerHandicap;
        }

        // Ratio of this angle to m_maxTurnDegrees, clamped to 0..1, scales both the yaw target and
        // its cap.
        float speedToTurnAngle = EvaluateSpeedToTurn(Mathf.Abs(v3RelativeVelocity.z));
        m_lastSteerAngle = speedToTurnAngle;
        float angleCoef = Mathf.Clamp01(speedToTurnAngle / m_gearsInfo.m_maxTurnDegrees);

        float brakingMultiplier = 1f;

        if (m_vehicleCommand.isBraking && !m_vehicleCommand.isMovingBack)
        {
            // Braking changes the turn rate by the brake turn multiplier.
            brakingMultiplier = m_brakeInfo.m_turnMuliplier;

        }

        if (m_isDrifting)
        {
            // While drifting the multiplier lerps toward the drift steer multiplier over time
            // since the drift began.
            brakingMultiplier *= Mathf.Lerp(1f, m_driftInfo.m_steerAngleMultiplier, (Time.time - m_timeSinceDrifting) * m_driftInfo.m_driftLerpCoef);
        }

        float steerAngleModifier = speedToTurnAngle * brakingMultiplier * handicap;

        // Reversing turns the other way.
        if (m_vehicleCommand.isMovingBack)
        {
            steerAngleModifier = -steerAngleModifier;
        }

        Vector3 currentAngularVelocity = m_rigidBody.angularVelocity;

        Vector3 localCurrentAngularVelocity = m_transform.InverseTransformDirection(currentAngularVelocity);

        float steerSide = Mathf.Sign(m_vehicleCommand.steer);

        if (m_vehicleCommand.isMovingBack)
        {
            steerSide = -steerSide;
        }

        float currentMaxAngularVelocity = m_realMaxAngularVelocity * angleCoef;
        float actualSteerCoef = Mathf.Abs(m_vehicleCommand.steer);
        float timeSinceSteeringCoef = Mathf.Abs(m_timeSinceSteering * m_carTurnInverseInertia);
        // Steering toward the current yaw direction: the ramp is clamped to 0.01..1 and the raw
        // target is clamped to the cap.
        if (Mathf.Sign(localCurrentAngularVelocity.y) == steerSide || localCurrentAngularVelocity.y == 0)
        {
            timeSinceSteeringCoef = Mathf.Clamp(timeSinceSteeringCoef, 0.01f, 1f);

            // Within 0.2 s of a release the ramp jumps to 0.4 and m_timeSinceSteering is set to
            // match (0.4 / 3 = 0.133 s at inverse inertia 3), so quick re-steers do not start from
            // zero.
            if (Time.time - m_timeSinceNoSteering < 0.2f)
            {
                m_timeSinceSteering = Mathf.Sign(m_timeSinceSteering) * 0.4f / m_carTurnInverseInertia;
                timeSinceSteeringCoef = 0.4f;
            }

            currentMaxAngularVelocity *= actualSteerCoef * timeSinceSteeringCoef * brakingMultiplier;

            float rawAngularY = steerAngleModifier * m_vehicleCommand.steer * timeSinceSteeringCoef * m_carTurn * actualSteerCoef * angleCoef;
            localCurrentAngularVelocity.y = Mathf.Clamp(rawAngularY, -currentMaxAngularVelocity, currentMaxAngularVelocity);

            // Blends 80% toward the new yaw from last step's stored value, which smooths jumps.
            localCurrentAngularVelocity = Vector3.Lerp(m_lastAngularVelocity, localCurrentAngularVelocity, 0.8f);
        }
        else
        {
            // Steering against the current yaw: the ramp is clamped to 0.1..0.8 and the existing
            // yaw is capped.
            timeSinceSteeringCoef = Mathf.Clamp(timeSinceSteeringCoef, C_FIXED_Y_RAYCAST_PERIOD, 0.8f);
            float rawAngularY = steerAngleModifier * m_vehicleCommand.steer * timeSinceSteeringCoef * m_carTurn * actualSteerCoef * angleCoef;

            currentMaxAngularVelocity *= actualSteerCoef * timeSinceSteeringCoef;
            localCurrentAngularVelocity.y = Mathf.Clamp(localCurrentAngularVelocity.y, -currentMaxAngularVelocity, currentMaxAngularVelocity);

            // The counter-turn added per step is limited: steer 1, angle factor 1 and ramp 0.8
            // allow at most 0.56.
            localCurrentAngularVelocity.y = localCurrentAngularVelocity.y + Mathf.Clamp(rawAngularY, -0.7f * actualSteerCoef * angleCoef * timeSinceSteeringCoef, 0.7f * actualSteerCoef * angleCoef * timeSinceSteeringCoef);
        }

        m_lastAngularVelocity = localCurrentAngularVelocity;
        m_rigidBody.angularVelocity = m_transform.TransformDirection(localCurrentAngularVelocity);
    }

    /// <summary>
    /// Damps yaw only, leaving pitch and roll spin as they are.
    /// </summary>
    void ReduceAngularVelocity(Vector3 relativeVelocity, float fixedDeltaTime)
    {
        Vector3 currentAngularVelocity = m_rigidBody.angularVelocity;

        Vector3 localCurrentAngularVelocity = m_transform.InverseTransformDirection(currentAngularVelocity);
        float speedToTurnAngle = EvaluateSpeedToTurn(Mathf.Abs(relativeVelocity.z));
        // Time since release is normally not negative, so this usually clamps to -0.1, giving the
        // factor 1.1 - 10 * step; at a 0.02 step that is 0.9.
        float timecoef = Mathf.Clamp(Time.time - m_timeSinceNoSteering, -0.8f, -.1f);
        float angleCoef = Mathf.Clamp01(speedToTurnAngle / m_gearsInfo.m_maxTurnDegrees);

        // Yaw is first clamped to 20% of the speed-scaled cap, then multiplied by that factor.
        localCurrentAngularVelocity.y = Mathf.Clamp(localCurrentAngularVelocity.y, -m_realMaxAngularVelocity * angleCoef * 0.2f, m_realMaxAngularVelocity * angleCoef * 0.2f) * (1f - timecoef - 10f * fixedDeltaTime);

        m_rigidBody.angularVelocity = m_transform.TransformDirection(localCurrentAngularVelocity);
    }

    public override bool IsWheelGrounded(int wheelIdx)
    {
        // The boat has no wheels; every index reports the hull's grounded state.
        return m_isOnTheGround;
    }

    /// <summary>
    /// Constant-height mode: moves the transform along its up to the target height above the last
    /// hit and re-aims forward from the PlaneUtils projection of forward, keeping up as the look-at
    /// up vector.
    /// </summary>
    private void UpdateHeight()
    {
        if (!m_lastRaycastWasHit)
        {
            return;
        }

        Vector3 up = m_transform.up;
        float distance = Vector3.Dot(m_transform.localPosition - m_lastRaycastHit.point, up);

        if (distance != m_heightFromRoad)
        {
            Vector3 newLocalPosition = m_transform.localPosition + (m_heightFromRoad - distance) * up;
            m_transform.localPosition = newLocalPosition;

            Vector3 forwardTangent = PlaneUtils.ProjectVectorOnPlane(up, m_lastRaycastHit.point, m_transform.forward);
            m_transform.LookAt(newLocalPosition + forwardTangent.normalized, up);
        }
    }

    /// <summary>
    /// Passes the speed fraction to each velocity effect that can be displayed.
    /// </summary>
    void UpdateVelocityFX(float velocityCoef)
    {
        for (int i = 0; i < m_velocityFX.Length; i++)
        {
            if (m_velocityFX[i] != null && m_velocityFX[i].m_canBeDisplayed)
            {
                m_velocityFX[i].UpdateFx(velocityCoef);
            }
            else
            {
                Debug.LogError("velocity fx null");
            }
        }
    }

    /// <summary>
    /// Animates the model relative to its rest pose: a random pitch hop that rebounds with decaying
    /// speed, a random side roll that swings back and forth with decaying speed, and a lean that
    /// follows steering. Position and rotation offsets are rebuilt from scratch and written at the
    /// end.
    /// </summary>
    void UpdateRendererHeight(float velocityCoef, float deltaTime)
    {
        bool needToJump = true;
        // A hop can begin only when the previous one has fully settled; slow speed stops this
        // frame from advancing, and a random roll against chancesToJump picks a start speed from
        // speed and a 0.7..1 factor.
        if (m_rendererMoveInfo.currentJumpTime == 0f && m_rendererMoveInfo.currentRotationSpeed.x == 0f && m_rendererMoveInfo.currentRendererPositionOffset.y >= 0f && !m_rendererMoveInfo.isGoingUp)
        {
            if (velocityCoef < m_rendererMoveInfo.minSpeedCoefToJump)
            {
                needToJump = false;
            }

            if (UnityEngine.Random.Range(0f, 1f) < m_rendererMoveInfo.chancesToJump)
            {
                m_rendererMoveInfo.currentRotationSpeed.x = m_rendererMoveInfo.maxRotationSpeed.x * m_rendererMoveInfo.rotationVelocityCoefs.x * velocityCoef * UnityEngine.Random.Range(.7f, 1f);
            }
            else
            {
                needToJump = false;
            }
        }

        if (needToJump)
        {
            m_rendererMoveInfo.currentJumpTime += deltaTime;

            m_rendererMoveInfo.currentRendererRotationOffset.x *= 1f - deltaTime;

            if (m_rendererMoveInfo.currentRotationSpeed.x <= 0)
            {
                // Pitch is rest + speed * t plus a t² term whose sign opposes the speed, so the
                // hop slows and turns back.
                m_rendererMoveInfo.currentRendererRotationOffset.x = m_rendererMoveInfo.defaultRendererLocalRotation.x + m_rendererMoveInfo.currentRotationSpeed.x * m_rendererMoveInfo.currentJumpTime + m_rendererMoveInfo.currentJumpTime * m_rendererMoveInfo.currentJumpTime * m_rendererMoveInfo.upMoveAcceleration;
            }
            else
            {
                m_rendererMoveInfo.currentRendererRotationOffset.x = m_rendererMoveInfo.defaultRendererLocalRotation.x + m_rendererMoveInfo.currentRotationSpeed.x * m_rendererMoveInfo.currentJumpTime - m_rendererMoveInfo.currentJumpTime * m_rendererMoveInfo.currentJumpTime * m_rendererMoveInfo.upMoveAcceleration;
            }

            // Vertical offset follows the sine of the pitch, scaled by vehicle height and
            // verticalCoef.
            m_rendererMoveInfo.currentRendererPositionOffset.y = -Mathf.Sin(m_rendererMoveInfo.currentRendererRotationOffset.x * Mathf.Deg2Rad) * m_vehicle.m_geometryInfo.m_vehicleSize.y * m_rendererMoveInfo.verticalCoef;
            if (!m_rendererMoveInfo.isGoingUp)
            {
                if (m_rendererMoveInfo.currentRendererRotationOffset.x > 0f && m_rendererMoveInfo.currentRotationSpeed.x <= 0f)
                {
                    // Passing back over zero pitch rebounds at 60% of the speed in the other
                    // direction.
                    m_rendererMoveInfo.currentRotationSpeed.x = m_rendererMoveInfo.currentRotationSpeed.x * -.6f;
                    m_rendererMoveInfo.currentJumpTime = 0f;

                    m_rendererMoveInfo.isGoingUp = true;
                }
            }
            else if (m_rendererMoveInfo.currentRendererRotationOffset.x <= 0f && m_rendererMoveInfo.currentRotationSpeed.x >= 0f)
            {
                m_rendererMoveInfo.isGoingUp = false;
                // After each up phase the hop repeats while speed exceeds minVelocityToBounce,
                // then settles: -10 gives 6, -6, 3.6, -3.6, 2.16 and so on.
                if (m_rendererMoveInfo.currentRotationSpeed.x > m_rendererMoveInfo.minVelocityToBounce)
                {
                    m_rendererMoveInfo.currentRotationSpeed.x *= -1f;
                }
                else
                {
                    m_rendererMoveInfo.currentRotationSpeed.x = 0f;
                    m_rendererMoveInfo.currentRendererPositionOffset.y = 0f;
                }
                m_rendererMoveInfo.currentJumpTime = 0f;
            }

            // Below 5% of top speed the hop is reset.
            if(velocityCoef < 0.05f)
            {
                m_rendererMoveInfo.currentRotationSpeed.x = 0.0f;
                m_rendererMoveInfo.currentRendererPositionOffset.y = 0f;

                m_rendererMoveInfo.currentJumpTime = 0f;

                m_rendererMoveInfo.isGoingUp = false;
            }
        }

        bool addLateralRotation = true;
        // When no roll is running, a random roll against lateralRotationFreq starts one toward a
        // random side with speed scaled by forward speed.
        if (m_rendererMoveInfo.currentRotationTime == 0f && m_rendererMoveInfo.currentRotationSpeed.z == 0f)
        {
            if (UnityEngine.Random.Range(0f, 1f) < m_rendererMoveInfo.lateralRotationFreq)
            {
                m_rendererMoveInfo.lastLateralRotationSide = UnityEngine.Random.Range(0, 2) >= 1 ? 1f : -1f;
                m_rendererMoveInfo.currentRotationSpeed.z = m_rendererMoveInfo.maxRotationSpeed.z * m_rendererMoveInfo.rotationVelocityCoefs.z * velocityCoef * m_rendererMoveInfo.lastLateralRotationSide;
            }
            else
            {
                addLateralRotation = false;
            }
        }

        if (addLateralRotation)
        {
            m_rendererMoveInfo.currentRotationTime += deltaTime;

            // centerForce pulls the roll back toward zero from the side it started on.
            m_rendererMoveInfo.currentRendererRotationOffset.z = m_rendererMoveInfo.defaultRendererLocalRotation.z + m_rendererMoveInfo.currentRotationSpeed.z * m_rendererMoveInfo.currentRotationTime - m_rendererMoveInfo.currentRotationTime * m_rendererMoveInfo.currentRotationTime * m_rendererMoveInfo.centerForce * m_rendererMoveInfo.lastLateralRotationSide;
            // Crossing zero either stops the roll below 0.1 speed or reverses it scaled by
            // lateralBounceDecreaseCoef: 2 with 0.5 gives -1, 0.5, -0.25, then stops.
            if (-Mathf.Sign(m_rendererMoveInfo.currentRendererRotationOffset.z) == m_rendererMoveInfo.lastLateralRotationSide)
            {
                if (Mathf.Abs(m_rendererMoveInfo.currentRotationSpeed.z) < C_FIXED_Y_RAYCAST_PERIOD)
                {
                    m_rendererMoveInfo.currentRotationSpeed.z = 0;
                    m_rendererMoveInfo.currentRotationTime = 0;
                    m_rendererMoveInfo.currentRendererRotationOffset.z = 0;
                }
                else
                {
                    m_rendererMoveInfo.currentRotationSpeed.z *= -m_rendererMoveInfo.lateralBounceDecreaseCoef;
                    m_rendererMoveInfo.lastLateralRotationSide *= -1f;
                    m_rendererMoveInfo.currentRotationTime = 0;
                    m_rendererMoveInfo.currentRendererRotationOffset.z = 0;
                }
            }
        }

        if (m_vehicleCommand.steer != 0f)
        {
            // Lean builds opposite to steer at steerRotationSpeed per second and is clamped to
            // maxSteerAngle.
            m_rendererMoveInfo.currentSteerAngle = Mathf.Clamp(m_rendererMoveInfo.currentSteerAngle + m_rendererMoveInfo.steerRotationSpeed * deltaTime * -m_vehicleCommand.steer, -m_rendererMoveInfo.maxSteerAngle, m_rendererMoveInfo.maxSteerAngle);
        }
        else if(m_rendererMoveInfo.currentSteerAngle != 0f)
        {
            float currentSign = Mathf.Sign(m_rendererMoveInfo.currentSteerAngle);
            m_rendererMoveInfo.currentSteerAngle -= m_rendererMoveInfo.steerRotationSpeed * deltaTime * currentSign;

            // Returning lean snaps to zero once a step would cross it.
            if(Mathf.Sign(m_rendererMoveInfo.currentSteerAngle) != currentSign)
            {
                m_rendererMoveInfo.currentSteerAngle = 0f;
            }
        }

        // Offsets are added to the stored rest pose; lean is added on the z rotation.
        m_renderers.localPosition = m_rendererMoveInfo.defaultRendererLocalPosition + m_rendererMoveInfo.currentRendererPositionOffset;
        m_renderers.localEulerAngles = m_rendererMoveInfo.defaultRendererLocalRotation + m_rendererMoveInfo.currentRendererRotationOffset + Vector3.forward * m_rendererMoveInfo.currentSteerAngle;
    }
}
