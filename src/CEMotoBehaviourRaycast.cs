/*
 * Moves a motorcycle-style Rigidbody without wheel colliders. A single downward raycast finds the
 * ground, and engine, brake, steering and grip act as forces or as direct edits of velocity and
 * angular velocity. FixedUpdate runs the physics in a fixed order: raycast, grounded state,
 * lateral alignment, brake and drift, engine torque from gear curves, steering or yaw damping,
 * then the throttle force. Update handles per-frame visuals: body lean, pilot lean animations,
 * wheel spin, speed effects and gear. InitializeComponent has to run before either loop, because
 * it caches the mass and the road layer mask and builds the wheel array. Fields such as
 * m_currentTorque, m_brakeTorque, m_lastSteerAngle and m_lastAngularVelocity carry results from
 * one method to the next inside a step.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Physic manager for Motorcycle
/// </summary>
public class CEMotoBehaviourRaycast : CEIVehicleBehaviour
{

    /// <summary>
    /// Provides the front and rear skid smoke systems that SetupWheels assigns to the wheels, and
    /// the smoke speed and size ranges used by UpdateSkidmarks.
    /// </summary>
    [SerializeField]
    private MotoFxInfo m_motoFxInfo;

    /// <summary>
    /// fixedDelta time of rigidbody (in seconds)
    /// </summary>
    public const float C_DEFAULT_FIXED_DELTA_TIME = 0.02f;

    /// <summary>
    /// period (in seconds) to calculate height from ground
    /// </summary>
    public const float C_FIXED_Y_RAYCAST_PERIOD = 0.1f;

    /// <summary>
    /// value to align the velocity with vehicle
    /// </summary>
    public const float C_ALIGN_VELOCITY_COEF = 2.5f;

    /// <summary>
    /// current force applied in acceleration - calculated before each fixed update
    /// </summary>
    private float m_currentTorque = 0f;

    /// <summary>
    /// array of graphical wheels
    /// </summary>
    private CENoColliderWheel[] m_aWheels;

    /// <summary>
    /// mass of the rigid body
    /// </summary>
    private float m_mass = 0f;

    /// <summary>
    /// Lower end of the lateral grip coefficient that ApplyThrottle lerps by speed over top speed.
    /// With both ends at the default 70, grip stays at 70 at every speed.
    /// </summary>
    [SerializeField]
    private float m_minSpeedCarGrip = 70;

    /// <summary>
    /// Upper end of the grip lerp, reached at top speed or above because Mathf.Lerp clamps its
    /// factor to 1.
    /// </summary>
    [SerializeField]
    private float m_maxSpeedCarGrip = 70;

    /// <summary>
    /// Scales the forward push in ApplyThrottle. The force is also multiplied by the mass, so the
    /// resulting acceleration does not depend on the Rigidbody mass.
    /// </summary>
    [SerializeField]
    private float m_power = 1500;

    /// <summary>
    /// player gravity center
    /// </summary>
    [SerializeField]
    private Transform m_centerOfMass;

    /// <summary>
    /// current velocity of the vehicle at the current frame
    /// </summary>
    private Vector3 m_vehicleCurrentVelocity;

    /// <summary>
    /// Torque to apply to the moto on steer
    /// </summary>
    [SerializeField]
    private float m_vehicleTurn = 3f;

    /// <summary>
    /// Sets how fast held steering ramps the turn: offsetSteer is the absolute signed steering
    /// duration times this value. At the default 3, the ramp reaches its cap of 1 after about 0.33
    /// s of steering one way.
    /// </summary>
    [SerializeField]
    private float m_vehicleTurnInverseInertia = 3f;

    /// <summary>
    /// curent angle of the steer value (depending on the speed)
    /// </summary>
    private float m_lastSteerAngle = 0;

    /// <summary>
    /// radius of wheels
    /// </summary>
    [SerializeField]
    private float m_wheelRadius = 0.4f;

    /// <summary>
    /// last ground raycast hit information
    /// </summary>
    private RaycastHit m_lastRaycastHit;

    /// <summary>
    /// bool to know if the last raycast hit somthing or not
    /// </summary>
    private bool m_lastRaycastWasHit;

    /// <summary>
    /// last raycast time time
    /// </summary>
    private float m_lastRaycastTime;

    /// <summary>
    /// Raycast layer that correspond to Road
    /// N.B. : we must add road collidr to this layer
    /// </summary>
    private int m_raycastLayer;

    #region states variables

    /// <summary>
    /// Brake torque force of the car
    /// </summary>
    private float m_brakeTorque = 0f;

    /// <summary>
    /// current bool indicating if the vehicle is immobile
    /// </summary>
    private bool m_isImmobile = false;

    /// <summary>
    /// time at which the vehicle became immobile (-1 when moving)
    /// </summary>
    private float m_immobileBeginTime = -1f;
    /// <summary>
    /// Holds a signed steering duration rather than a timestamp. ApplySteering adds plus or minus
    /// the step time in the steer direction, and it is reset to 0 on a change of direction or on
    /// release, so its sign gives the current steer side.
    /// </summary>
    private float m_timeSinceSteering = 0;
    /// <summary>
    /// Holds the Time.time at which steering last stopped or was ignored for low speed.
    /// ApplySteering uses it for the 0.2 s quick re-steer window, and ReduceAngularVelocity also
    /// reads it.
    /// </summary>
    private float m_timeSinceNoSteering = 0;
    /// <summary>
    /// Time.time at which the current drift began, set 0.1 s in the past. The drift lerps in
    /// ApplyThrottle and ApplySteering therefore start slightly above zero instead of at exactly
    /// zero.
    /// </summary>
    private float m_timeSinceDrifting = 0;
    #endregion

    #region avoidTilt

    /// <summary>
    /// The expected height of the moto center of mass 
    /// </summary>
    [SerializeField]
    private float m_heightFromRoad = .1f;

    /// <summary>
    /// The force that pushes the moto off the ground
    /// </summary>
    [SerializeField]
    private float m_floatingForce = 20.0f;

    /// <summary>
    /// The amount and direction that the floating force is dependent on slope
    /// </summary>
    [SerializeField]
    private float m_floatingStiffness = 1.0f;

    /// <summary>
    /// The fraction that the force is dependent on the distance to the ground
    /// </summary>
    [SerializeField]
    private float m_influenceLengthPct = 0.3f;

    /// <summary>
    /// When true, InitializeComponent freezes Y position and X/Z rotation and turns gravity off.
    /// RaycastAgainstGround then snaps the height instead of applying hover forces, and
    /// CalculateState always reports grounded.
    /// </summary>
    [SerializeField]
    private bool m_useConstantHeight = false;

    /// <summary>
    /// Value for turn torque multiplier when accelerate
    /// </summary>
    [SerializeField]
    private float m_turnTorqueMultiplier = 1.1f;

    /// <summary>
    /// penalisation coefficient for the car influence on a road (mud / offroad)
    /// </summary>
    [SerializeField]
    private float m_offRoadPenaltyCoef = 1.5f;

    /// <summary>
    /// Speed of visual rotation
    /// </summary>
    [SerializeField]
    private float m_visualRotationSpeed = 1f;
    #endregion

    #region Wheeling

    /// <summary>
    /// Current wheeling angle (> 0 means behind back wheel and < means front wheel)
    /// </summary>
    private float m_currentWheelingAngle = -1f;

    /// <summary>
    /// Maximum wheeling angle (positive)
    /// </summary>
    [SerializeField]
    private float m_maxWheelingAngle = 40f;

    /// <summary>
    /// Wheeling speed 
    /// </summary>
    [SerializeField]
    private float m_wheelingSpeed = 1f;

    /// <summary>
    /// last angular velocity of rigidbody
    /// </summary>
    private Vector3 m_lastAngularVelocity = Vector3.zero;

    /// <summary>
    /// The maximum angular Velocity applied on side move (set by speed)
    /// </summary>
    private float m_realMaxAngularVelocity;

    /// <summary>
    /// base max angular velocity for animation (modified by turbo)
    /// </summary>
    public const float C_MAX_ANGULAR_VELOCITY_BASE = 1.7f;

    /// <summary>
    /// last rotation angle of the visual
    /// </summary>
    private float m_lastVisualRotationAngle = 0f;
    #endregion
    #region Animation
    /// <summary>
    /// Rider animator assigned through SetPilotAnimator. UpdateWheelGraphics (only while
    /// m_useAnimations is true), OnRaceBegin and PlayEndAnimDelayed dereference it, so it must be
    /// set before those run.
    /// </summary>
    private CEVehicleAnimator m_pilotAnimations;

    /// <summary>
    /// Animation ids are cast to int for the pilot animator, so the declaration order fixes the
    /// numbers (SIT is 0 through RIGHT_BACK at 4), and reordering would change which clip plays.
    /// </summary>
    public enum AnimToPlay
    {
        /// <summary>
        /// Played at race start, and played reversed at race end.
        /// </summary>
        SIT,
        /// <summary>
        /// Played while steering left once the visual lean goes past 10 degrees.
        /// </summary>
        LEFT,
        /// <summary>
        /// Returns the pilot from LEFT once steering is released or the lean drops back within 10
        /// degrees.
        /// </summary>
        LEFT_BACK,
        /// <summary>
        /// Played while steering right once the visual lean goes below -10 degrees.
        /// </summary>
        RIGHT,
        /// <summary>
        /// Returns the pilot from RIGHT, mirroring LEFT_BACK.
        /// </summary>
        RIGHT_BACK
    }

    /// <summary>
    /// Set false when the quality level is 0 or lower, which skips every pilot lean animation in
    /// UpdateWheelGraphics.
    /// </summary>
    private bool m_useAnimations = true;

    #endregion

    #region Monobehviour-like functions

    /// <summary>
    /// set componenets before drive
    /// </summary>
    public override void InitializeComponent()
    {
        InitCommon();

        m_useAnimations = CEQualityManager.GetQualitySettings() > 0;

        if (m_speedFx != null)
            m_speedFx.InitFx(m_gearsInfo.m_topSpeed);

        m_isDisplayingEffects = CEQualityManager.IsUsingEffects();

        //set default local position when the player was not instantiate at the right position
        Vector3 v3Pos = m_transform.localPosition;
        m_transform.localPosition = v3Pos;

        m_timeSinceSteering = 0;
        m_timeSinceNoSteering = 0;

        m_mass = m_rigidBody.mass;

        m_rigidBody.centerOfMass = m_centerOfMass.localPosition;

        if (m_useConstantHeight)
        {
            m_rigidBody.constraints = RigidbodyConstraints.FreezePositionY | RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ;
			m_rigidBody.useGravity = false;
        }
        else
        {
            m_rigidBody.constraints = RigidbodyConstraints.None;
        }

        m_raycastLayer = 1 << Singleton<CEVehiclePhysicsManager>.Instance.RoadLayer;

        m_brakeTorque = 0;
        SetupWheels();

        m_realMaxAngularVelocity = C_MAX_ANGULAR_VELOCITY_BASE;
    }

    /// <summary>
    /// Drops references to the wheel wrappers, center of mass, fx info and animator, then hands
    /// over to the shared OnDestroyCommon teardown.
    /// </summary>
    private void OnDestroy()
    {
        // The null check covers destruction before InitializeComponent has built the wheel array.
        if (m_aWheels != null)
        {
            for (int i = 0; i < m_aWheels.Length; i++)
            {
                m_aWheels[i] = null;
            }
            m_aWheels = null;
        }

        m_centerOfMass = null;

        m_motoFxInfo = null;

        m_pilotAnimations = null;
        
        OnDestroyCommon();
    }

    /// <summary>
    /// initialize m_aWheels with graphical wheels of the vehicle
    /// </summary>
    private void SetupWheels()
    {
        // One write index is shared by both loops, so rear wheels follow the front wheels in
        // m_aWheels. With one of each, index 0 is the front wheel and index 1 the rear.
        int iCurrentWheel = 0;
        m_aWheels = new CENoColliderWheel[m_frontWheels.Length + m_rearWheels.Length];

        foreach (Transform trWheel in m_frontWheels)
        {
            m_aWheels[iCurrentWheel] = SetupWheel(trWheel, true);
            // Every front wheel gets the same single front smoke system from m_motoFxInfo.
            m_aWheels[iCurrentWheel].skidmarkSmoke = m_motoFxInfo.skidmarkSmokeFront;
            iCurrentWheel++;
        }

        foreach (Transform trWheel in m_rearWheels)
        {
            m_aWheels[iCurrentWheel] = SetupWheel(trWheel, false);
            // Every rear wheel likewise shares the single rear smoke system.
            m_aWheels[iCurrentWheel].skidmarkSmoke = m_motoFxInfo.skidmarkSmokeRear;
            iCurrentWheel++;
        }
    }

    /// <summary>
    /// initialize a NoColliderWheel
    /// </summary>
    /// <param name="trWheel"></param>
    /// <param name="bIsFrontWheel"></param>
    /// <returns></returns>
    private CENoColliderWheel SetupWheel(Transform trWheel, bool bIsFrontWheel)
    {
        // The wrapper holds only graphic transforms and flags; it has no collider, since grounding
        // comes from the body raycast.
        CENoColliderWheel wheel = new CENoColliderWheel();
        wheel.wheelGraphicTransform = trWheel;
        wheel.wheelGraphicTransformParent = trWheel.parent;
        // Tire and wheel point to the same transform, so the spin in UpdateWheelGraphics turns the
        // whole wheel graphic.
        wheel.tireGraphicTransform = wheel.wheelGraphicTransform;

        // Front wheels are flagged for steering and rear wheels for driving. UpdateSkidmarks only
        // counts brake skid on drive wheels.
        if (bIsFrontWheel)
        {
            wheel.isSteerWheel = true;
        }
        else
        {
            wheel.isDriveWheel = true;
        }
        return wheel;
    }

    /// <summary>
    /// MonoBehaviour life cycle
    /// </summary>

    private void Update()
    {
        // Before the race begins no visuals, turbo timing or gear updates run, and
        // m_lastRelativeVelocity keeps its previous value.
        if (m_drivingState == DrivingState.RACE_BEGIN)
            return;

        // FixedUpdate refreshes this cached velocity again before the physics methods read it.
        m_vehicleCurrentVelocity = m_rigidBody.velocity;

        // Velocity in the bike's own frame: z is forward speed, x sideways and y vertical.
        Vector3 v3RelativeVelocity = m_transform.InverseTransformDirection(m_vehicleCurrentVelocity);

        float deltaTime = Time.deltaTime;

        // A zero frame time, as when the game is paused, skips turbo, visuals and gear for that
        // frame.
        if (deltaTime == 0)
        {
            return;
        }

        // Turbo expiry is only checked while turbo is active.
        if (m_isInTurboMode)
        {
            CheckTurboTime();
        }

        // Wheel spin, lean and speed effects are skipped for invisible bikes, but the gear still
        // updates below.
        if (m_isVisible)
        {
            UpdateWheelGraphics(v3RelativeVelocity, deltaTime);

            if (m_speedFx != null)
                m_speedFx.UpdateFX(v3RelativeVelocity.z);
        }

        // The gear is kept current every frame because CalculateEnginePower reads m_iCurrentGear
        // to pick the torque curve.
        UpdateGear(v3RelativeVelocity);

        // Stored for use by the base class.
        m_lastRelativeVelocity = v3RelativeVelocity;
    }

    /// <summary>
    /// The call order inside is load-bearing: each step writes fields or velocities that the next
    /// one reads.
    /// </summary>
    private void FixedUpdate()
    {
        // The step length is built from the 0.02 constant times timeScale instead of the engine's
        // fixed step. At timeScale 0.5 forces use 0.01; at 0 the whole step is skipped.
        float fixedDeltaTime = C_DEFAULT_FIXED_DELTA_TIME * Time.timeScale;

        if (fixedDeltaTime == 0)
        {
            return;
        }

        // With varying height, the raycast runs every step. With constant height it runs when 0.1
        // s times a random factor between 0.8 and 1.2 has passed, so roughly every 0.08 to 0.12 s.
        if (!m_useConstantHeight || Time.time - m_lastRaycastTime > C_FIXED_Y_RAYCAST_PERIOD * (1 + Random.Range(-0.2f, 0.2f)))
        {
            RaycastAgainstGround();
        }

        // The raycast sits before this check, so during RACE_BEGIN its hover branch still settles
        // the bike while driving is blocked.
        if (m_drivingState == DrivingState.RACE_BEGIN)
            return;

        m_vehicleCurrentVelocity = m_rigidBody.velocity;

        Vector3 v3RelativeVelocity = m_transform.InverseTransformDirection(m_vehicleCurrentVelocity);

        // Must follow the raycast, because it reads the hit flag and distance that the raycast
        // just stored.
        CalculateState();

        if (m_isOnTheGround)
        {
            // Passed by reference so that brake, engine, steering and throttle all see the reduced
            // sideways and vertical speed.
            AlignVelocityWithVehicle(ref v3RelativeVelocity, fixedDeltaTime);

            // Runs before the engine step because it can set isMovingBack and m_isDrifting, and
            // Drift overwrites the throttle command that the later steps read.
            CheckBrake(v3RelativeVelocity, fixedDeltaTime);

            if (m_useAspiration)
            {
                // Aspiration is updated before ApplyThrottle reads m_aspirationInfo.
                ComputeAspiration(v3RelativeVelocity.z);
             }

            CalculateEnginePower(v3RelativeVelocity, fixedDeltaTime);

            // Any nonzero steer value drives the turn; otherwise the yaw is damped.
            if (m_vehicleCommand.steer != 0)
            {
                ApplySteering(v3RelativeVelocity, fixedDeltaTime);
            }
            else
            {
                // On the first step without steer after steering, the signed steering duration is
                // zeroed and the release time recorded, which opens the 0.2 s re-steer window in
                // ApplySteering.
                if (m_timeSinceSteering != 0)
                {
                    m_timeSinceSteering = 0;
                    m_timeSinceNoSteering = Time.time;
                }

                ReduceAngularVelocity(v3RelativeVelocity, fixedDeltaTime);
            }

            // Runs last because it consumes m_currentTorque from CalculateEnginePower and
            // m_lastSteerAngle from ApplySteering.
            ApplyThrottle(v3RelativeVelocity, fixedDeltaTime);
        }
        else if (m_timeSinceSteering != 0)
        {
            // Leaving the ground also ends steering, so the turn ramp restarts from zero after
            // landing.
            m_timeSinceSteering = 0;
            m_timeSinceNoSteering = Time.time;
        }

        // Saves the aligned velocity for the base class.
        m_lastRelativeVelocity = v3RelativeVelocity;
    }

    /// <summary>
    /// Real height calculation for non constant height race
    /// </summary>
    private void RaycastAgainstGround()
    {

        // Up is taken from the bike's own transform, so the ray follows the bike's tilt rather
        // than world down.
        Vector3 v3Up = m_transform.up;

        // The ray starts one unit above the transform along up, so the ground is found even when
        // the bike sits slightly into it.
        Vector3 v3StartPosition = m_transform.localPosition + v3Up;

        bool bHitSomething;

        // Timestamp that FixedUpdate compares with the period for the constant-height throttle.
        m_lastRaycastTime = Time.time;

        // Casts up to 10 units against the road layer mask only. The hit distance includes the
        // one-unit start offset, which CalculateState relies on.
        bHitSomething = Physics.Raycast(v3StartPosition, -v3Up, out m_lastRaycastHit, 10f, m_raycastLayer);

        m_lastRaycastWasHit = bHitSomething;

        if (bHitSomething)
        {
            // In constant-height mode the transform is snapped instead of pushed by forces.
            if (m_useConstantHeight)
            {
                UpdateHeight();
            }
            else
            {
                float fCurrentHeight;
                float fVerticalDiff;
                Vector3 v3Perpendicular;
                float fAngle;


                // Surface normal of the hit, used both to measure height and as the direction of
                // the hover force.
                Vector3 v3GroundNormal = m_lastRaycastHit.normal;

                // The factor 'amount' indicates how much the force should be pushing up.
                // So when the moto is exactly at hoverHeight, we do not nudge it up or down,
                // and when it is at hoverHeight - influenceLength we push it with full force.
                fCurrentHeight = Vector3.Dot(m_transform.localPosition - m_lastRaycastHit.point, v3GroundNormal);

                // Height error normalised by the target height. With a target of 0.1 and a
                // measured 0.05 this gives 0.5, pushing up; at 0.13 it gives -0.3, pulling down.
                fVerticalDiff = (m_heightFromRoad - fCurrentHeight) / m_heightFromRoad;

                // calculate the slope of the terrain
                v3Perpendicular = Vector3.Cross(v3GroundNormal, v3Up);
                // The cross of the normal and the bike's up lies along the tilt axis, so this is
                // nonzero when the bike rolls sideways relative to the ground and near zero when
                // it is aligned or only pitched.
                fAngle = Vector3.Dot(m_transform.forward, v3Perpendicular);

                if (m_drivingState != DrivingState.RACE_BEGIN)
                {
                    // Forces only act while the error is above -m_influenceLengthPct. With the
                    // defaults the bike must be below 0.13 (1.3 times the target height); above
                    // that it falls under gravity alone.
                    if (fVerticalDiff > -m_influenceLengthPct)
                    {
                        // Calulate extra height to add to terrain vehicle is driving over
                        float fLeftDifference = 1.0f - (fAngle * 0.5f);
                        // The force at plus right is weighted by 1 - 0.5*fAngle and the force at
                        // minus right by 1 + 0.5*fAngle. With fAngle 0.2 that gives 0.9 and 1.1,
                        // and the imbalance produces a roll torque.
                        float fRightDifference = 1.0f + (fAngle * 0.5f);

                        // Magnitude is mass times error times stiffness times force. For mass 200,
                        // error 0.5 and the defaults that is 2000 per side before tilt weighting;
                        // a negative error pulls toward the ground instead.
                        m_rigidBody.AddForceAtPosition(m_mass * fVerticalDiff * m_floatingStiffness * m_floatingForce * v3GroundNormal * fLeftDifference,
                                                       m_transform.localPosition + m_transform.right, ForceMode.Force);

                        m_rigidBody.AddForceAtPosition(m_mass * fVerticalDiff * m_floatingStiffness * m_floatingForce * v3GroundNormal * fRightDifference,
                                                       m_transform.localPosition - m_transform.right, ForceMode.Force);
                    }
                }
                else
                {
                    // Calulate extra height to add to terrain vehicle is driving over
                    float fLeftDifference = 1.0f - fAngle;
                    // Before the race the full fAngle weighting applies and there is no influence
                    // cutoff, so the bike is pushed at any height.
                    float fRightDifference = 1.0f + fAngle;

                    m_rigidBody.AddForceAtPosition(m_mass * fVerticalDiff * m_floatingStiffness * m_floatingForce * v3GroundNormal * fLeftDifference,
                                                   m_transform.localPosition + m_transform.right, ForceMode.Force);

                    m_rigidBody.AddForceAtPosition(m_mass * fVerticalDiff * m_floatingStiffness * m_floatingForce * v3GroundNormal * fRightDifference,
                                                   m_transform.localPosition - m_transform.right, ForceMode.Force);

                    // Each raycast before the race also clears spin and scales velocity by 0.1,
                    // which quickly settles the bike in place.
                    m_rigidBody.angularVelocity = Vector3.zero;
                    m_rigidBody.velocity = m_rigidBody.velocity * C_FIXED_Y_RAYCAST_PERIOD;
                }
            }

            // The surface type comes from the hit collider's physic material. A null field type
            // means normal road, and CheckBrake, ApplyThrottle and ApplySteering only apply
            // off-road handicaps when it is non-null.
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
            // With no hit, the field type is cleared, so an airborne bike carries no off-road
            // penalty.
            m_fieldType = null;
        }
    }

    /// <summary>
    /// Calculation of the current state of the vehicle : airbone or grounded
    /// </summary>
    private void CalculateState()
    {
        // Starts as airborne; only a near hit or constant-height mode clears it.
        bool bIsCurrentStateAirbone = true;

        if (!m_useConstantHeight)
        {
            if (m_lastRaycastWasHit)
            {
                // The distance is measured from the start point one unit up, so below 1.2 means
                // ground within about 0.2 beneath the transform.
                if (m_lastRaycastHit.distance < 1.2f)
                {
                    bIsCurrentStateAirbone = false;
                }
            }
        }
        else
        {
            // Constant-height bikes are always treated as grounded.
            bIsCurrentStateAirbone = false;
        }

        if (!bIsCurrentStateAirbone)
        {
            //Not flying anymore - stop the flight tiemr
            m_isOnTheGround = true;

            // m_airTime is -1 while grounded. Otherwise it holds the Time.time of takeoff, and it
            // is only set on the transition so the takeoff time is kept through the flight.
            if (m_airTime >= 0f)
            {
                m_airTime = -1f;
            }
        }
        else
        {
            //   In the air : start the flight timer
            m_isOnTheGround = false;
            if (m_airTime < 0f)
            {
                m_airTime = Time.time;
            }
        }
    }

    /// <summary>
    /// calculate the brake torque force that will be applied to the vehicle
    /// </summary>
    /// <param name="v3RelativeVelocity">vehicle relative velocity</param>
    /// <param name="deltaTime">fixed time step</param>
    private void CheckBrake(Vector3 v3RelativeVelocity, float deltaTime)
    {
        // Throttle input cancels reverse mode before any brake logic runs.
        if (m_vehicleCommand.throttle > 0 && m_vehicleCommand.isMovingBack)
        {
            m_vehicleCommand.isMovingBack = false;
        }

        // The brake only acts when not already reversing; holding brake while reversing goes to
        // the release branch below.
        if (m_vehicleCommand.isBraking && !m_vehicleCommand.isMovingBack)
        {
            if (m_isImmobile)
            {
                // At race end a stopped, braking bike is frozen outright, and the drift, off-road
                // and brake-force steps are skipped for this step.
                if (m_drivingState == DrivingState.RACE_END)
                {
                    m_brakeTorque = 0;
                    m_rigidBody.velocity = Vector3.zero;
                    m_rigidBody.angularVelocity = Vector3.zero;
                    return;
                }

                // Holds the bike with the minimum brake force while it stays stopped.
                m_brakeTorque = m_brakeInfo.m_minBrakeForce;

                /// Begins reverse animation etc
                if (Time.time - m_immobileBeginTime > m_brakeInfo.m_timeBeforeReverse)
                {
                    // After the brake has been held for m_timeBeforeReverse seconds while stopped,
                    // reverse mode starts, but only during DRIVE; in any other state the brake is
                    // simply released.
                    if (m_drivingState == DrivingState.DRIVE)
                    {
                        m_vehicleCommand.isMovingBack = true;
                    }
                    m_isImmobile = false;
                    m_brakeTorque = 0;
                }
            }
            else
            {
                // Below the stop speed the bike counts as immobile, and the start time is recorded
                // only on the first such step.
                if (Mathf.Abs(v3RelativeVelocity.z) < m_brakeInfo.m_stopMovingSpeed)
                {
                    //vehicle is immobile
                    m_isImmobile = true;
                    if (m_immobileBeginTime < 0)
                    {
                        m_immobileBeginTime = Time.time;
                    }

                    m_brakeTorque = m_brakeInfo.m_minBrakeForce;
                }
                else
                {
                    m_immobileBeginTime = -1;
                    m_isImmobile = false;
                    // Braking while already rolling backwards is treated as reverse input, with no
                    // brake force.
                    if (v3RelativeVelocity.z < 0)
                    {
                        //vehicle is reversing
                        m_vehicleCommand.isMovingBack = true;
                        m_brakeTorque = 0.0f;
                    }
                    else
                    {
                        //brake torque
                        m_brakeTorque = Mathf.Max(m_brakeInfo.m_brakeForceMultiplier, m_brakeInfo.m_minBrakeForce * Mathf.Sign(v3RelativeVelocity.z));
                    }
                }
            }
        }
        else
        {
            m_isImmobile = false;
            m_brakeTorque = 0.0f;
            m_immobileBeginTime = -1;
        }

        // A drift needs all of: a brake force, drifting allowed, speed above the minimum, steer
        // input, and more than 0.1 s of steering held in the same direction.
        if(m_brakeTorque != 0 
            && m_driftInfo.m_canDrift 
            && Mathf.Abs(v3RelativeVelocity.z) > m_driftInfo.m_minSpeedToDrift
            && m_vehicleCommand.steer != 0
            && Mathf.Abs(m_timeSinceSteering) > C_FIXED_Y_RAYCAST_PERIOD)
        {
            // A drift only starts with steer above 0.3, but once started it continues at lower
            // steer while the other conditions hold.
            if(!m_isDrifting && Mathf.Abs(m_vehicleCommand.steer) > 0.3f)
            {
                m_isDrifting = true;
                m_timeSinceDrifting = Time.time - C_FIXED_Y_RAYCAST_PERIOD;
            }

            if(m_isDrifting)
                Drift(v3RelativeVelocity);
        }
        else if(m_isDrifting)
        {
            // Any failed condition ends the drift on the next step.
            m_isDrifting = false;
        }

        // Off-road surfaces add the field's brake force times 1.5, but only above gear 1.
        if (m_fieldType != null && m_iCurrentGear > 1)
        {
            m_brakeTorque += m_fieldType.brakeForce * m_offRoadPenaltyCoef;
        }

        if (m_brakeTorque != 0.0f)
        {
            // At race end any brake force is tripled.
            if (m_drivingState == DrivingState.RACE_END)
            {
                m_brakeTorque *= 3;
            }

            // Applied as a backward acceleration in the bike's frame, independent of mass. A brake
            // value of 50 at a 0.02 step gives 50*0.02*0.3 = 0.3 units/s² for this step.
            m_rigidBody.AddRelativeForce(-m_brakeTorque * deltaTime * Vector3.forward * 0.3f, ForceMode.Acceleration);
        }
    }

    /// <summary>
    /// Special drifting algorithm
    /// </summary>
    /// <param name="v3RelativeVelocity"></param>
    private void Drift(Vector3 v3RelativeVelocity)
    {
        // Scales this step's brake force by the drift modifier.
        m_brakeTorque *= m_driftInfo.m_driftingBrakeModifier;

        // Overwrites the throttle command itself. ApplyThrottle therefore pushes during the drift
        // even with the brake held, and CalculateEnginePower keeps the torque because braking only
        // zeroes it when not drifting.
        m_vehicleCommand.throttle = m_driftInfo.m_driftMotorForceMultiplier;
    }

    /// <summary>
    /// calculate velocity torque depending on throttle, game state and turbo state
    /// </summary>
    /// <param name="v3RelativeVelocity">vehicle relative velocity</param>
    /// <param name="deltaTime">fixed time step</param>
    private void CalculateEnginePower(Vector3 v3RelativeVelocity, float deltaTime)
    {
        //vehicle is reversing
        if (m_vehicleCommand.isMovingBack)
        {
            // Reverse speed is capped at the first gear's max speed; past that no reverse torque
            // is given. The early return also skips the turbo scaling.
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
        else if (m_vehicleCommand.isBraking && !m_isDrifting)
        {
            // Braking without a drift gives no engine torque.
            m_currentTorque = 0;
        }
        else
        {
            if (m_iCurrentGear > 0)
            {
                // Previous gear's top speed, used as the lower edge of this gear's band.
                float previousGearMaxSpeed = m_gearsInfo.m_gears[m_iCurrentGear - 1].maxGearSpeed;
                // Width of this gear's speed band.
                float gearSpeedRange = m_gearsInfo.m_gears[m_iCurrentGear].maxGearSpeed - previousGearMaxSpeed;
                // Position within the band, 0 to 1. Example: previous max 20, current max 40,
                // next-gear percent 0.8 and speed 26 give (26 - 16) / 20 = 0.5.
                float velocityRatio = Mathf.Clamp01((v3RelativeVelocity.z - previousGearMaxSpeed * m_gearsInfo.m_maxSpeedPercentNextGear) / gearSpeedRange);
                // The curve value at that ratio is scaled by the global acceleration multiplier
                // and the gear's own multiplier.
                m_currentTorque = m_gearsInfo.m_gears[m_iCurrentGear].torque.Evaluate(velocityRatio) * m_gearsInfo.m_accelerationMultiplier * m_gearsInfo.m_gears[m_iCurrentGear].torqueMultiplier;
            }
            else if (m_iCurrentGear == 0)
            {
                // Gear 0 reads gear 1's curve, with the ratio floored at m_accelerationAtStart so
                // a standing start does not evaluate at zero, but uses gear 0's multiplier.
                float velocityRatio = v3RelativeVelocity.z / m_gearsInfo.m_gears[1].maxGearSpeed;
                m_currentTorque = m_gearsInfo.m_gears[1].torque.Evaluate(Mathf.Max(velocityRatio, m_gearsInfo.m_accelerationAtStart)) * m_gearsInfo.m_accelerationMultiplier * m_gearsInfo.m_gears[m_iCurrentGear].torqueMultiplier;
                // When rolling backwards in gear 0, torque is doubled and the current brake value
                // is applied again along local minus forward, without the 0.3 factor used in
                // CheckBrake.
                if (v3RelativeVelocity.z < 0.0f)
                {
                    m_currentTorque *= 2.0f;
                    m_rigidBody.AddRelativeForce(-m_brakeTorque * deltaTime * Vector3.forward, ForceMode.Acceleration);
                }
            }
            else if (m_iCurrentGear < 0)
            {
                // A negative gear gives no torque.
                m_currentTorque = 0.0f;
            }
        }

        if (m_isInTurboMode)
        {
            if (!m_isDrifting)
            {
                // Without a drift, turbo multiplies the full coefficient.
                m_currentTorque *= m_turboInfo.accelerationCoef;
            }
            else
            {
                // While drifting only a tenth of the coefficient is added: a coefficient of 1.5
                // gives a factor of 1.15.
                m_currentTorque *= 1 + m_turboInfo.accelerationCoef * C_FIXED_Y_RAYCAST_PERIOD;
            }
        }
    }
    #endregion

    /// <summary>
    /// In order to avoid a drift like in 4 wheels vehicle, we reduce the Lateral velocity
    /// </summary>
    /// <param name="v3RelativeVelocity"></param>
    /// <param name="fixedDeltaTime"></param>
    private void AlignVelocityWithVehicle(ref Vector3 v3RelativeVelocity, float fixedDeltaTime)
    {
        // Each step shrinks sideways and vertical local speed by 2.5 times the step. At 0.02 that
        // is 5 percent, so a lateral 4 m/s becomes 3.8; forward speed is untouched.
        v3RelativeVelocity.x *= (1.0f - C_ALIGN_VELOCITY_COEF * fixedDeltaTime);
        v3RelativeVelocity.y *= (1.0f - C_ALIGN_VELOCITY_COEF * fixedDeltaTime);
        // The damped velocity is written back in world space.
        m_rigidBody.velocity = m_transform.TransformDirection(v3RelativeVelocity);
    }

    /// <summary>
    /// change the rigidbody velocity depending on the throttle input
    /// </summary>
    /// <param name="v3RelativeVelocity">vehicle relative velocity</param>
    /// <param name="fixedDeltaTime">fixed time step</param>
    private void ApplyThrottle(Vector3 v3RelativeVelocity, float fixedDeltaTime)
    {
        // Modify the torque if we are off road
        if (m_fieldType != null)
        {
            // Off-road torque is scaled by the field's handicap times 1.5, so a handicap of 0.5
            // leaves 0.75 of the torque.
            m_currentTorque = m_fieldType.throttleHandicap * m_currentTorque * m_offRoadPenaltyCoef;
        }

        // The late speed bonus scales both the torque here and the top speed below.
        m_currentTorque *= m_lateSpeedBonus;

        Vector3 v3right = m_transform.right;
        // Horizontal world velocity with the vertical part dropped; it feeds the grip and the
        // speed cap.
        Vector3 v3GroundPlaneVelocity = new Vector3(m_vehicleCurrentVelocity.x, 0f, m_vehicleCurrentVelocity.z);
        Vector3 v3MotoVelocity = v3GroundPlaneVelocity;

        Vector3 vehicleForward = m_transform.forward;
        // The same variable is reused for the bike's forward direction flattened onto the
        // horizontal plane.
        v3GroundPlaneVelocity = new Vector3(vehicleForward.x, 0f, vehicleForward.z);

        // Unity's Normalize returns zero for a near-zero vector, so a bike pointing straight up
        // gets no forward push.
        Vector3 v3ForwardDir = Vector3.Normalize(v3GroundPlaneVelocity);

        // Sideways component of the horizontal velocity along the bike's right axis, which the
        // grip force opposes.
        float fDotLateralMotoVelocity = Vector3.Dot(v3right, v3MotoVelocity);

        float fVelocityMagnitude = v3MotoVelocity.magnitude;

        float fThrottle = m_vehicleCommand.throttle;

        float fTopSpeed = m_gearsInfo.m_topSpeed * m_lateSpeedBonus;

        if (m_vehicleCommand.isMovingBack)
        {
            // In reverse the throttle is forced to 1, and the push comes from m_reverseForce set
            // in CalculateEnginePower.
            fThrottle = 1f;
        }
        else
        {
            //cornering boost and car GRIP
            if (Mathf.Abs(m_vehicleCommand.steer) > 0.6f && !m_isDrifting && m_fieldType == null)
            {
                // Example: speed 30 with top speed 40 gives 30/60 = 0.5; with steer held for 0.2 s
                // or more (factor 1), a multiplier of 1.1 and full steer the product is 0.55, so
                // the max with 1 leaves the throttle unchanged. With those settings the product
                // passes 1 only above about 1.36 times top speed.
                fThrottle *=
                    Mathf.Max(
                        (v3RelativeVelocity.z / (m_gearsInfo.m_topSpeed * 1.5f)) *
                        Mathf.Min(Mathf.Abs(m_timeSinceSteering * 5), 1) *
                        m_turnTorqueMultiplier *
                        Mathf.Abs(m_vehicleCommand.steer),
                       1);
            }

            if (m_isDrifting && m_fieldType == null)
            {
                // Drift target factor, at least 1, which grows with speed relative to top speed
                // and with steer.
                float fDrifting = Mathf.Max(1, (v3RelativeVelocity.z / m_gearsInfo.m_topSpeed) * m_driftInfo.m_driftMotorForceMultiplier * Mathf.Abs(m_vehicleCommand.steer));
                // The throttle moves from 1 toward that target as drift time grows; Lerp clamps
                // its factor, so the full value is reached after 1 / m_driftLerpCoef seconds.
                fThrottle *= Mathf.Lerp(1, fDrifting, (Time.time - m_timeSinceDrifting) * m_driftInfo.m_driftLerpCoef);
            }

            // aspiration bonus
            if (m_fieldType == null && m_useAspiration && m_aspirationInfo.isAspired && !m_isDrifting)
            {
                // Aspiration raises the throttle by its coefficient and the speed cap by 10
                // percent.
                fThrottle *= m_aspirationInfo.currentAspirationCoef;
                fTopSpeed *= 1.1f;
            }
        }

        if (Mathf.Abs(v3RelativeVelocity.z) > 10f && m_vehicleCommand.steer != 0)
        {
            // Original components are saved because both rotated components need them.
            float oldX = v3ForwardDir.x;
            float oldZ = v3ForwardDir.z;
            // Above 10 m/s, while steering, the push direction is turned by the last steer angle
            // toward the steer side, so thrust follows the turn.
            float angle = m_lastSteerAngle * Mathf.Deg2Rad * Mathf.Sign(m_vehicleCommand.steer);
            // Rotation in the horizontal plane: for a forward of (0, 0, 1) and angle a the result
            // is (-sin a, 0, cos a).
            v3ForwardDir.x = oldX * Mathf.Cos(angle) - oldZ * Mathf.Sin(angle);
            v3ForwardDir.z = oldX * Mathf.Sin(angle) + oldZ * Mathf.Cos(angle);
        }

        // The force is direction times torque times throttle times power times mass. It is applied
        // with the step length in ForceMode.Force, so mass cancels: torque 1, throttle 1 and power
        // 1500 at 0.02 give 30 units/s².
        Vector3 v3force = v3ForwardDir * (m_currentTorque * fThrottle * m_power) * m_mass;

        if (m_isInTurboMode)
        {
            // Turbo raises the speed cap only; the torque was already scaled in
            // CalculateEnginePower.
            fTopSpeed *= m_turboInfo.maxSpeedCoef;
        }

        // Grip coefficient between the min and max by speed fraction, clamped at top speed.
        float fLateralVelocityReduction = Mathf.Lerp(m_minSpeedCarGrip, m_maxSpeedCarGrip, fVelocityMagnitude / fTopSpeed);
        // Opposes sideways speed in proportion to mass and grip. Lateral 2 m/s with grip 70 at a
        // 0.02 step gives 2*70*0.02 = 2.8 units/s² of correction.
        Vector3 lateralForce = v3right * (- fDotLateralMotoVelocity * m_mass * fLateralVelocityReduction);

        // Below the cap the bike is pushed; above it a reverse push of a tenth of the force
        // applies; exactly at the cap neither.
        if (fVelocityMagnitude < fTopSpeed)
        {
            m_rigidBody.AddForce(v3force * fixedDeltaTime);
        }
        else if (fVelocityMagnitude > fTopSpeed)
        {
            m_rigidBody.AddForce(-0.1f * v3force * fixedDeltaTime);
        }

        // Grip is applied at every speed, including above the cap.
        m_rigidBody.AddForce(lateralForce * fixedDeltaTime);
    }

    /// <summary>
    /// apply steering force depending on steering
    /// </summary>
    /// <param name="v3RelativeVelocity">relative velocity of the vehicle</param>
    /// <param name="fixedDeltaTime">fixed time at the current frame</param>
    private void ApplySteering(Vector3 v3RelativeVelocity, float fixedDeltaTime)
    {
        // At low speed a steer input acts like no steering: the release time is recorded and the
        // yaw is damped instead of turned.
        if (Mathf.Abs(v3RelativeVelocity.z) < 2.0f || (m_vehicleCommand.throttle == 0.0f && Mathf.Abs(v3RelativeVelocity.z) < 1.0f))
        {
            m_timeSinceNoSteering = Time.time;
            ReduceAngularVelocity(v3RelativeVelocity, fixedDeltaTime);
            return;
        }

        // Reversing the steer direction restarts the ramp from zero. Mathf.Sign returns 1 for 0,
        // so a fresh zero counts as the right side.
        if (Mathf.Sign(m_vehicleCommand.steer) != Mathf.Sign(m_timeSinceSteering))
        {
            m_timeSinceSteering = 0;
        }

        // Five steps of right steer at 0.02 give 0.1; the same for left gives -0.1.
        m_timeSinceSteering += fixedDeltaTime * Mathf.Sign(m_vehicleCommand.steer);

        float fSteerHandicap = 1f;

        if (m_fieldType != null)
        {
            fSteerHandicap = m_fieldType.steerHandicap;
        }

        // The steer angle is taken from the speed and kept for ApplyThrottle, which rotates the
        // thrust by it.
        float fSteerAngle = EvaluateSpeedToTurn(Mathf.Abs(v3RelativeVelocity.z));
        m_lastSteerAngle = fSteerAngle;

        // Fraction of the maximum turn, clamped from 0 to 1; it caps both the turn strength and
        // the angular velocity.
        float wheelRatio = Mathf.Clamp01(fSteerAngle / m_gearsInfo.m_maxTurnDegrees);

        // handling brake multiplier
        float brakeMultiplier = (m_vehicleCommand.isBraking && !m_vehicleCommand.isMovingBack) ? m_brakeInfo.m_turnMuliplier : 1f;

        // handling drift multiplier
        if (m_isDrifting)
        {
            // During a drift the multiplier moves toward the drift steer multiplier at the same
            // rate as the drift throttle.
            brakeMultiplier *= Mathf.Lerp(1, m_driftInfo.m_steerAngleMultiplier, (Time.time - m_timeSinceDrifting) * m_driftInfo.m_driftLerpCoef);
        }

        // Turn angle after the brake and drift multipliers and the off-road steer handicap.
        float fFinalTurnAngle = fSteerAngle * brakeMultiplier * fSteerHandicap;
        if (m_vehicleCommand.isMovingBack)
        {
            // Reversing mirrors the turn.
            fFinalTurnAngle *= -1;
        }

        Vector3 angularVelocity = m_rigidBody.angularVelocity;
        // Yaw rate in the bike's frame is in y.
        Vector3 v3RelativeAngularVelocity = m_transform.InverseTransformDirection(angularVelocity);
        float turnSign = Mathf.Sign(m_vehicleCommand.steer);
        if (m_vehicleCommand.isMovingBack)
        {
            turnSign *= -1;
        }

        // Angular velocity cap scaled by how much turn the current speed allows.
        float maxAngularVelocity = m_realMaxAngularVelocity * wheelRatio;
        float offsetTurn = Mathf.Abs(m_vehicleCommand.steer);
        // Ramp factor from held steering time.
        float offsetSteer = Mathf.Abs(m_timeSinceSteering * m_vehicleTurnInverseInertia);

        // When already yawing toward the steer side, or not yawing, the yaw is set directly;
        // otherwise the opposite yaw is clamped and a correction is added.
        if (Mathf.Sign(v3RelativeAngularVelocity.y) == turnSign || v3RelativeAngularVelocity.y == 0)
        {
            // The ramp is kept between 0.01 and 1.
            offsetSteer = Mathf.Clamp(offsetSteer, 0.01f, 1);
            // Within 0.2 s of a release, the ramp jumps to 0.4 and the signed duration is set to
            // match (0.4/3 = 0.133 with the default), so quick re-steers do not start from zero.
            if (Time.time - m_timeSinceNoSteering < 0.2f)
            {
                m_timeSinceSteering = Mathf.Sign(m_timeSinceSteering) * 0.4f / m_vehicleTurnInverseInertia;
                offsetSteer = 0.4f;
            }
            // Cap scaled by steer amount, ramp and brake multiplier.
            maxAngularVelocity *= offsetTurn * offsetSteer * brakeMultiplier;
            // Example: angle 20, steer 1, ramp 0.5, turn 3, ratio 0.5 gives 20*1*0.5*3*1*0.5 = 15,
            // which the cap then clamps.
            float fDampenOut = fFinalTurnAngle * m_vehicleCommand.steer * offsetSteer * m_vehicleTurn * offsetTurn * wheelRatio;
            v3RelativeAngularVelocity.y = Mathf.Clamp(fDampenOut, -maxAngularVelocity, maxAngularVelocity);
            // Blends 80 percent toward the new value from last step's stored vector, which smooths
            // all three axes.
            v3RelativeAngularVelocity = Vector3.Lerp(m_lastAngularVelocity, v3RelativeAngularVelocity, 0.8f);
        }
        else
        {
            // Same turn strength as the branch above, used here as a bounded correction.
            float fDampenOut = fFinalTurnAngle * m_vehicleCommand.steer * offsetSteer * m_vehicleTurn * offsetTurn * wheelRatio;
            maxAngularVelocity *= offsetTurn * offsetSteer;
            // The opposing yaw is first limited to the scaled cap.
            v3RelativeAngularVelocity.y = Mathf.Clamp(v3RelativeAngularVelocity.y, -maxAngularVelocity, maxAngularVelocity);


            // The correction is limited to 0.9 times steer, ratio and ramp, so reversing a turn
            // swings over a few steps.
            v3RelativeAngularVelocity.y += Mathf.Clamp(fDampenOut, -0.9f * offsetTurn * wheelRatio * offsetSteer, 0.9f * offsetTurn * wheelRatio * offsetSteer);
        }

        // Stored for the next step's blend and for the visual lean in UpdateWheelGraphics.
        m_lastAngularVelocity = v3RelativeAngularVelocity;
        //apply angular velocity in world coordinate
        m_rigidBody.angularVelocity = m_transform.TransformDirection(v3RelativeAngularVelocity);
    }

    /// <summary>
    /// reduce the yaw angular velocity when the vehicle is not steering
    /// </summary>
    /// <param name="relativeVelocity"></param>
    /// <param name="fixedDeltaTime"></param>
    private void ReduceAngularVelocity(Vector3 relativeVelocity, float fixedDeltaTime)
    {
        Vector3 angularVelocity = m_rigidBody.angularVelocity;
        // Yaw rate in the bike's frame is in y.
        Vector3 v3RelativeAngularVelocity = m_transform.InverseTransformDirection(angularVelocity);

        // The speed-based turn angle sets the damped yaw cap below.
        float fSteerAngle = EvaluateSpeedToTurn(Mathf.Abs(relativeVelocity.z));

        // m_timeSinceNoSteering holds 0 or a past Time.time, so the difference is not negative and
        // this clamp gives -0.1.
        float fDampingSeconds = Mathf.Clamp(Time.time - m_timeSinceNoSteering, -0.8f, -0.1f);

        // Same turn fraction as in ApplySteering.
        float wheelRatio = Mathf.Clamp01(fSteerAngle / m_gearsInfo.m_maxTurnDegrees);

        // Yaw is clamped to a fifth of the cap and then scaled. Example: ratio 0.5 and cap 1.7
        // give plus or minus 0.17, then a factor of 1 + 0.1 - 0.2 = 0.9 at a 0.02 step.
        v3RelativeAngularVelocity.y = Mathf.Clamp(v3RelativeAngularVelocity.y, -m_realMaxAngularVelocity * wheelRatio * 0.2f, m_realMaxAngularVelocity * wheelRatio * 0.2f) * (1 - fDampingSeconds - fixedDeltaTime * 10);

        //apply angular velocity in world coordinate
        m_rigidBody.angularVelocity = m_transform.TransformDirection(v3RelativeAngularVelocity);
    }

    /// <summary>
    /// expose to know if the vehicle is on the ground that it can be controlled
    /// </summary>
    /// <param name="wheelIdx"></param>
    /// <returns></returns>
    public override bool IsWheelGrounded(int wheelIdx)
    {
        // Reports the body's grounded state, the same for every wheel index.
        return m_isOnTheGround;
    }

    /// <summary>
    /// UPdate graphical wheels
    /// </summary>
    /// <param name="v3RelativeVelocity"></param>
    /// <param name="deltaTime"></param>
    private void UpdateWheelGraphics(Vector3 v3RelativeVelocity, float deltaTime)
    {
        float brakeMultiplier = 1f;

        if (m_vehicleCommand.isBraking && !m_vehicleCommand.isMovingBack)
        {
            brakeMultiplier /= m_brakeInfo.m_turnMuliplier;
        }

        // Process Visual rotation
        float fRotationSpeed = Mathf.Abs((v3RelativeVelocity.z * m_vehicleCommand.steer) / m_gearsInfo.m_topSpeed);
        // Lean target in degrees. Speed 20, full steer and top speed 40 give 0.5; with a yaw of 1
        // the target is 5.
        float fRotationValue = Mathf.Abs(m_lastAngularVelocity.y * fRotationSpeed * 10);

        // Boost the rotation at high speed
        if (v3RelativeVelocity.z > 10f)
        {
            // Above 10 m/s the target is tripled and a half: 5 becomes 17.5.
            fRotationValue *= 3.5f;
        }

        //we need to save the current value before modifiung it to lerp the rotation later
        float fLastFrameVisualRotationAngle = m_lastVisualRotationAngle;

        bool bIsNotSteering = false;

        // Steering left moves the lean toward plus target.
        if (m_vehicleCommand.steer < 0)
        {
            // Partial steer slows the lean by the same fraction.
            deltaTime *= Mathf.Abs(m_vehicleCommand.steer);

            if (m_lastVisualRotationAngle < fRotationValue)
            {
                // Coming back from more than 5 degrees on the other side is 1.5 times faster.
                if (m_lastVisualRotationAngle < -5)
                {
                    deltaTime *= 1.5f;
                }

                m_lastVisualRotationAngle = Mathf.Min(m_lastVisualRotationAngle + m_visualRotationSpeed * deltaTime, fRotationValue);
            }
            else if (m_lastVisualRotationAngle > fRotationValue * 1.2f)
            {
                // Past 1.2 times the target, the lean eases back at a fixed rate using the 0.02
                // constant.
                m_lastVisualRotationAngle = Mathf.Max(m_lastVisualRotationAngle - m_visualRotationSpeed * C_DEFAULT_FIXED_DELTA_TIME, fRotationValue);
            }
        }
        else if (m_vehicleCommand.steer > 0)
        {
            // Steering right mirrors the left case, moving the lean toward minus target.
            deltaTime *= Mathf.Abs(m_vehicleCommand.steer);

            if (m_lastVisualRotationAngle > -fRotationValue)
            {
                if (m_lastVisualRotationAngle > 5)
                {
                    deltaTime *= 1.5f;
                }

                m_lastVisualRotationAngle = Mathf.Max(m_lastVisualRotationAngle - m_visualRotationSpeed * deltaTime, -fRotationValue);
            }
            else if (m_lastVisualRotationAngle < -fRotationValue * 1.2f)
            {
                // Past 1.2 times the negative target, the lean moves back up at the fixed rate.
                m_lastVisualRotationAngle = Mathf.Min(m_lastVisualRotationAngle + m_visualRotationSpeed * C_DEFAULT_FIXED_DELTA_TIME, fRotationValue);
            }
        }
        else
        {
            // With no steer the lean returns to 0 at m_visualRotationSpeed per second.
            bIsNotSteering = true;
            if (m_lastVisualRotationAngle != 0)
            {
                if (m_lastVisualRotationAngle > 0)
                {
                    m_lastVisualRotationAngle = Mathf.Max(m_lastVisualRotationAngle - m_visualRotationSpeed * deltaTime, 0);
                }
                else if (m_lastVisualRotationAngle < 0)
                {
                    m_lastVisualRotationAngle = Mathf.Min(m_lastVisualRotationAngle + m_visualRotationSpeed * deltaTime, 0);
                }
            }
        }

        // we need to lerp m_lastVisualRotationAngle and Renderer rotation to have less brutal side moves
        if (m_lastVisualRotationAngle != 0)
        {
            // Averages with this frame's starting lean, halving each change.
            m_lastVisualRotationAngle = Mathf.Lerp(fLastFrameVisualRotationAngle, m_lastVisualRotationAngle, 0.5f);

            //finally set renderer rotation
            Vector3 euler = m_renderers.eulerAngles;
            // Only the world roll angle of the renderer is replaced.
            euler.z = m_lastVisualRotationAngle;

            m_renderers.eulerAngles = euler;

            // Beyond -10 degrees: RIGHT plays while steering right, and RIGHT_BACK plays once
            // steering is released after RIGHT.
            if (m_lastVisualRotationAngle < -10)
            {
                if (m_useAnimations)
                {
                    if (bIsNotSteering)
                    {
                        if (m_pilotAnimations.m_lastAnimationPlayed == (int)AnimToPlay.RIGHT)
                        {
                            m_pilotAnimations.TryPlayAnimationWithLastAnimCompletion((int)AnimToPlay.RIGHT_BACK, false, false, AnimationPlayMode.Stop);
                        }
                    }
                    else if (m_vehicleCommand.steer> 0)
                    {
                        m_pilotAnimations.TryPlayAnimation((int)AnimToPlay.RIGHT, false, true, AnimationPlayMode.Stop);
                    }
                }
            }
            else if (m_lastVisualRotationAngle > 10)
            {
                if (m_useAnimations)
                {
                    if (bIsNotSteering)
                    {
                        if (m_pilotAnimations.m_lastAnimationPlayed == (int)AnimToPlay.LEFT)
                        {
                            m_pilotAnimations.TryPlayAnimationWithLastAnimCompletion((int)AnimToPlay.LEFT_BACK, false, false, AnimationPlayMode.Stop);
                        }
                    }
                    else if (m_vehicleCommand.steer< 0)
                    {
                        m_pilotAnimations.TryPlayAnimation((int)AnimToPlay.LEFT, false, true, AnimationPlayMode.Stop);
                    }
                }
            }
            else if (m_useAnimations)
            {
                if (m_pilotAnimations.m_lastAnimationPlayed == (int)AnimToPlay.LEFT)
                {
                    m_pilotAnimations.TryPlayAnimationWithLastAnimCompletion((int)AnimToPlay.LEFT_BACK, false, false, AnimationPlayMode.Stop);
                }
                else if (m_pilotAnimations.m_lastAnimationPlayed == (int)AnimToPlay.RIGHT)
                {
                    m_pilotAnimations.TryPlayAnimationWithLastAnimCompletion((int)AnimToPlay.RIGHT_BACK, false, false, AnimationPlayMode.Stop);
                }
            }
        }
        else if (m_useAnimations)
        {
            if (m_pilotAnimations.m_lastAnimationPlayed == (int)AnimToPlay.LEFT)
            {
                m_pilotAnimations.TryPlayAnimationWithLastAnimCompletion((int)AnimToPlay.LEFT_BACK, false, false, AnimationPlayMode.Stop);
            }
            else if (m_pilotAnimations.m_lastAnimationPlayed == (int)AnimToPlay.RIGHT)
            {
                m_pilotAnimations.TryPlayAnimationWithLastAnimCompletion((int)AnimToPlay.RIGHT_BACK, false, false, AnimationPlayMode.Stop);
            }
        }

        // Each wheel turns by speed times 1.6 times frame time in radians converted to degrees; at
        // 10 m/s and 1/60 s that is about 15.3 degrees.
        foreach (CENoColliderWheel wheel in m_aWheels)
        {
            //Process tires graphics
            wheel.tireGraphicTransform.Rotate(v3RelativeVelocity.z * 1.6f * Time.deltaTime * 360 / (2 * Mathf.PI), 0, 0);
        }
    }

    /// <summary>
    /// Process skid marks for drift and braking
    /// </summary>
    /// <param name="currentWheel"></param>
    /// <param name="wheelCount"></param>
    /// <param name="isGrounded"></param>
    /// <param name="wheelTransform"></param>
    /// <param name="v3RelativeVelocity"></param>
    private void UpdateSkidmarks(CENoColliderWheel currentWheel, int wheelIndex, bool isGrounded, Transform wheelTransform, Vector3 v3RelativeVelocity)
    {
        // Uses the real frame time, not a physics step.
        float deltaTime = Time.deltaTime;
        if (isGrounded)
        {
            // The wheel shares the body's last ground normal.
            currentWheel.lastGroundNormal = m_lastRaycastHit.normal;

            // Contact point one wheel radius below the wheel, along the bike's down.
            Vector3 v3SkidStart = wheelTransform.position - m_transform.up * m_wheelRadius;

            // Point velocity includes the body's spin, not just its linear velocity.
            currentWheel.wheelVelocity = m_rigidBody.GetPointVelocity(v3SkidStart);
            currentWheel.groundSpeed = currentWheel.wheelGraphicTransform.InverseTransformDirection(currentWheel.wheelVelocity);
            if (m_skidmarks != null)
            {
                currentWheel.lastEmitDuration += deltaTime;

                // For a wheel already in a mark, time is gathered for 0.025 s before the next
                // segment is added, keeping the smoke looping.
                if (m_aSkidmarkTime[wheelIndex] < C_FIXED_Y_RAYCAST_PERIOD * 0.25f && currentWheel.lastSkidmark != -1)
                {
                    m_aSkidmarkTime[wheelIndex] += deltaTime; //wait a short time in order to create a more convincing skid mark
                    currentWheel.skidmarkSmoke.loop = true;
                }
                else
                {
                    // The gathered time, or one frame, projects the new segment ahead by velocity
                    // times elapsed.
                    float fElapsedTime = (m_aSkidmarkTime[wheelIndex] != 0) ? m_aSkidmarkTime[wheelIndex] : deltaTime;

                    m_aSkidmarkTime[wheelIndex] = 0;

                    // Brake skid only counts on drive wheels while braking forward: 0.3 times
                    // wheel speed, so 20 m/s gives 6.
                    float fBrakeSkid = (!m_vehicleCommand.isBraking || !currentWheel.isDriveWheel || m_vehicleCommand.isMovingBack) ? 0 : currentWheel.wheelVelocity.magnitude * 0.3f;

                    // The slowlier the Motorcycle, the less skid we need to emit :0
                    float fInversZ = v3RelativeVelocity.x / v3RelativeVelocity.z;
                    // Squared sideways-to-forward ratio: x 2 and z 20 give 0.01, and with full
                    // steer a lateral skid of 0.1.
                    fInversZ = fInversZ * fInversZ;
                    float fLateralSkid = Mathf.Abs(m_vehicleCommand.steer) * fInversZ * 10;

                    float fSkidmarkValue = Mathf.Max(fLateralSkid, fBrakeSkid);

                    float fMinSkidmarkValue = 0.6f;

                    // A mark is laid when lateral skid passes 0.5 or brake skid passes 0.1.
                    if (fLateralSkid > 0.5f || fBrakeSkid > C_FIXED_Y_RAYCAST_PERIOD)
                    {
                        // Process Smoke
                        if (currentWheel.lastSkidmark != -1 && m_isDisplayingEffects)
                        {
                            // Smoke needs a skid value above 0.6.
                            if (fSkidmarkValue > fMinSkidmarkValue)
                            {
                                // Slow braking below 10 m/s lets the smoke stop looping.
                                if (Mathf.Abs(v3RelativeVelocity.z) < 10 && fBrakeSkid != 0)
                                {
                                    currentWheel.skidmarkSmoke.loop = false;
                                }
                                else
                                {
                                    // Particle speed lerps between the negated min and max by
                                    // forward speed over top speed.
                                    float fSmokeSpeed = Mathf.Lerp(-m_motoFxInfo.minSmokeParticlesSpeed,
                                        -m_motoFxInfo.maxSmokeParticlesSpeed,
                                        (v3RelativeVelocity.z - m_motoFxInfo.minSpeedToSmokeSpeed) / m_gearsInfo.m_topSpeed);
                                    currentWheel.skidmarkSmoke.startSpeed = fSmokeSpeed;

                                    // Size grows with the amount above 0.6; Lerp clamps, so full
                                    // size is reached at 1.6.
                                    currentWheel.skidmarkSmoke.startSize = Mathf.Lerp(m_motoFxInfo.minSmokeSize, m_motoFxInfo.maxSmokeSize, fSkidmarkValue - fMinSkidmarkValue);

                                    if (!currentWheel.skidmarkSmoke.isPlaying)
                                    {
                                        currentWheel.skidmarkSmoke.loop = true;
                                        currentWheel.skidmarkSmoke.Play();
                                    }
                                }
                            }
                        }
                        else if (m_isDisplayingEffects)
                        {
                            // First segment of a new mark: smoke starts only above 10 m/s forward.
                            if (v3RelativeVelocity.z < 10 && fBrakeSkid != 0)
                            {
                                currentWheel.skidmarkSmoke.loop = false;
                            }
                            else
                            {
                                if (fSkidmarkValue > fMinSkidmarkValue && v3RelativeVelocity.z > 10)
                                {
                                    float fSmokeSpeed = Mathf.Lerp(-m_motoFxInfo.minSmokeParticlesSpeed,
                                        -m_motoFxInfo.maxSmokeParticlesSpeed,
                                        (v3RelativeVelocity.z - m_motoFxInfo.minSpeedToSmokeSpeed) / m_gearsInfo.m_topSpeed);
                                    currentWheel.skidmarkSmoke.startSpeed = fSmokeSpeed;

                                    currentWheel.skidmarkSmoke.startSize = Mathf.Lerp(m_motoFxInfo.minSmokeSize, m_motoFxInfo.maxSmokeSize, fSkidmarkValue - fMinSkidmarkValue);

                                    currentWheel.skidmarkSmoke.loop = true;
                                    currentWheel.skidmarkSmoke.Play();
                                }
                            }
                        }

                        currentWheel.lastEmitDuration = 0;
                        // The returned id is kept so the next segment chains to this one; -1 means
                        // no current mark.
                        currentWheel.lastSkidmark = m_skidmarks.AddSkidMark(v3SkidStart + m_rigidBody.velocity * fElapsedTime, m_lastRaycastHit.normal, fLateralSkid + fBrakeSkid, currentWheel.lastSkidmark);
                        m_carSoundManager.Skid(true, Mathf.Clamp01(Mathf.Max(fLateralSkid, fBrakeSkid)));
                    }
                    else
                    {
                        // Ending the mark makes the next emission start a new one.
                        currentWheel.lastSkidmark = -1;

                        // Smoke stops looping only after 0.1 s without emission, so short gaps do
                        // not cut it off.
                        if (currentWheel.skidmarkSmoke.isPlaying && currentWheel.lastEmitDuration > C_FIXED_Y_RAYCAST_PERIOD)
                        {
                            currentWheel.skidmarkSmoke.loop = false;
                            m_carSoundManager.Skid(false, 0);
                        }

                        currentWheel.consecutiveSkidmarkRequest = 0;
                    }
                }
            }
        }
        else if (m_skidmarks != null && m_isDisplayingEffects)
        {
            // In the air the mark ends and the skid sound stops.
            currentWheel.lastSkidmark = -1;
            m_carSoundManager.Skid(false, 0);
        }
    }

    /// <summary>
    /// force constatn vehicle height
    /// </summary>
    private void UpdateHeight()
    {
        // Without a fresh hit the height is left unchanged.
        if (!m_lastRaycastWasHit)
        {
            return;
        }

        Vector3 v3Up;

        v3Up = m_transform.up;

        float fCurrentHeight;

        // Height of the transform above the hit point along the bike's up.
        fCurrentHeight = Vector3.Dot(m_transform.localPosition - m_lastRaycastHit.point, v3Up);

        if (fCurrentHeight != m_heightFromRoad)
        {
            // Moves along up by the error: a target of 0.1 and a measured 0.3 move the bike 0.2
            // down.
            Vector3 v3Position = m_transform.localPosition + (m_heightFromRoad - fCurrentHeight) * v3Up;
            m_transform.localPosition = v3Position;

            // Tangent from PlaneUtils.ProjectVectorOnPlane, used as the facing direction.
            Vector3 v3Tangent = PlaneUtils.ProjectVectorOnPlane(v3Up, m_lastRaycastHit.point, m_transform.forward);
            // Faces along that tangent from the new position while keeping up as up.
            m_transform.LookAt(v3Position + v3Tangent.normalized, v3Up);
        }
    }

    /// <summary>
    /// Must be called before animations play, since the methods that use the animator do not check
    /// it for null.
    /// </summary>
    public void SetPilotAnimator(CEVehicleAnimator animator)
    {
        m_pilotAnimations = animator;
    }


    protected override void OnRaceBegin()
    {
         // Puts the rider in the seated pose at the start of the race.
         m_pilotAnimations.PlayAnimation((int)AnimToPlay.SIT, AnimationPlayMode.Stop);
    }

    /// <summary>
    /// Resets the wheeling angle to 0 and forces the wheeling speed positive.
    /// </summary>
    protected override void OnTurboActivatedSpecific()
    {
        m_currentWheelingAngle = 0f;
        m_wheelingSpeed = Mathf.Abs(m_wheelingSpeed);
    }

    /// <summary>
    /// No motorcycle-specific work is done when turbo stops.
    /// </summary>
    protected override void OnStopTurboSpecific()
    {
    }

    public override void OnRaceEnd()
    {
        // The end pose is delayed 0.6 s through a coroutine on this component.
        StartCoroutine(PlayEndAnimDelayed(0.6f));
    }

    private IEnumerator PlayEndAnimDelayed(float delay)
    {
        yield return new WaitForSeconds(delay);
        // Plays the seated animation in reverse after the delay.
        m_pilotAnimations.PlayAnimationReversed((int)AnimToPlay.SIT, AnimationPlayMode.Stop);
    }
}
