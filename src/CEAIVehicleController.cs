/*
 * Drives an AI car each frame by turning pathfinding waypoints into throttle, brake and steer
 * values on the vehicle command. InitializeComponent caches components and starts a coroutine that
 * starts pathfinding and takes the command from the vehicle behaviour one frame later. Update runs
 * only while driving and not paused. Each frame it first sums contact pushes (ManageCollisions)
 * and, if enabled, avoidance of nearby cars (CheckOtherVehiclesProximity). It then adjusts a
 * catch-up speed factor at most every quarter second, runs the chosen turn strategy, which reads
 * those influences, and finally checks whether the car is stuck. Each car's InitializeComponent
 * clears the race-wide statics, so Init must run after them.
 */
using System.Collections;
using UnityEngine;

public class CEAIVehicleController : CEIVehicleController
{
    //STATIC DATA
    public const float C_TIME_BETWEEN_DISTANCE_TO_PLAYER_CHECK = 0.25f;

    /// <summary>
    /// Cars in the race, in the same order as the track manager's m_carPositions;
    /// CheckOtherVehiclesProximity indexes both arrays with one index and reads this array's
    /// length, so it must be set before the first driving frame.
    /// </summary>
    public static CEVehicle[] s_carsInRace = null;
    /// <summary>
    /// Car whose distance and race position drive the catch-up factor; it must be set before
    /// CheckDistanceToPlayer runs.
    /// </summary>
    private static CEVehicle s_player = null;
    private static float[] s_checkPointDistances = null;
    /// <summary>
    /// Total laps; on lap s_lapsNumber - 1, CheckDistanceToPlayer caps the speed factor at 1.
    /// </summary>
    public static int s_lapsNumber;

    ////INSPECTOR
    [SerializeField]
    Vector2 m_carSize = Vector2.one;
    [SerializeField]
    LayerMask m_collisionUsedLayers;

    [SerializeField]
    float m_minAngleCoefToTurn = 0.1f;
    [SerializeField]
    float m_minAngleCoefToBrake = 0.5f;
    [SerializeField]
    float m_minSteerToBrake = 0.5f;
    [SerializeField]
    float m_angleInfluence = 2;
    [SerializeField]
    float m_maxAngleInfluence = 5;
    [SerializeField]
    float m_collisionInfluence = 0.2f;
    [SerializeField]
    float m_maxCollisionInfluence = 5f;
    [SerializeField]
    float m_immobileTimeBeforeRespawn = 2;

    //proximity check
    [SerializeField]
    float m_anticipationRandomVariation = 0.2f;
    [SerializeField]
    float m_proximityMinSqrDistance = 1f;
    [SerializeField]
    float m_minFrontCoefToBrake = 0.8f;
    [SerializeField]
    float m_maxProximityInfluenceForSteering = 1f;
    [SerializeField]
    float m_proximityInfluenceMultiplier = 9;
    [SerializeField]
    float m_avoidInfluenceMultiplier = 9;

    //the car will anticipate turns if the first waypoint is close enough and the angle to the following is far enough
    [SerializeField]
    float m_minAnticipationAngleToBrake = 15;
    [SerializeField]
    float m_minAnticipationSqrDistanceToBrake = 25;
    [SerializeField]
    float m_minSqrSpeedToBrakeSteering = 1000;

    [SerializeField]
    float m_steeringLerp = 0.3f;

    //these constants allow the vehicle to really stop and make a full turn instead of doing little to-and-from moves. figures are in seconds.
    [SerializeField]
    float m_minTimeToStopBrake = 0.1f;
    [SerializeField]
    float m_minTimeToChangeDirection = 0.1f;

    /// <summary>
    /// When false, the proximity influences stay at their last values and are not recomputed.
    /// </summary>
    public bool m_useProximityCheck = true;

    ////INSPECTOR

    CEPathfindingComponent m_pathfindingCpt;

    /// <summary>
    /// The waypoint aimed at this frame; it may be swapped for the second waypoint when
    /// anticipating.
    /// </summary>
    Vector3 m_currentTarget;

    Transform m_transform;

    int m_predictionOffset = 0;

    Rigidbody m_rigidBody;
    /// <summary>
    /// Contacts currently touching the car on the used layers, added on enter and removed on exit;
    /// capacity 5.
    /// </summary>
    FixedSizeArray<Collision> m_collisions;
    /// <summary>
    /// Per-frame sum of contact pushes: x is subtracted from steer, and a negative z makes the car
    /// brake.
    /// </summary>
    Vector3 m_collisionForce = Vector3.zero;
    CEVehicle m_car;

    /// <summary>
    /// Time.time when the car first dropped below the immobile speed, or -1 while it is moving.
    /// </summary>
    float m_immobileTimeBeginning;

    /// <summary>
    /// Last frame's influences, kept so that braking for a car ahead happens only while y is
    /// rising.
    /// </summary>
    Vector2 m_lastProximityInfluences;
    /// <summary>
    /// x is a steering offset subtracted from steer; y is a front-obstacle factor that lowers
    /// throttle or brakes.
    /// </summary>
    Vector2 m_currentProximityInfluences;
    /// <summary>
    /// Indexed like s_carsInRace and created on the first proximity check.
    /// </summary>
    float[] m_sqrDistanceToOtherCars;//previous frame values

    //for distance to player check
    public float m_lateSpeedBonusPct = 1.1f;
    public float m_earlySpeedBonusPct = 0.9f;
    public float m_minDistanceForBonus = 20;
    public float m_minDistanceForMalus = 150;
    /// <summary>
    /// Time.time of the last catch-up check.
    /// </summary>
    float m_lastPlayerDistanceCheckTime = 0;

    /// <summary>
    /// Smoothed tolerance carried between frames; each frame it moves halfway toward the new
    /// waypoint value.
    /// </summary>
    float m_lastHalfAllowedDistance = 10f;

    /// <summary>
    /// Time.time when the brake-release wait or the steer-reversal wait began, or -1 when no wait
    /// is running.
    /// </summary>
    float m_brakeStopRequiredTime = -1;
    float m_directionChangeRequiredTime = -1;

    [SerializeField]
    float m_minDistanceForNoBreak = 7;
    [SerializeField]
    int m_brakePredictionOffset = 3;
    [SerializeField]
    float m_allowedDistanceCoef = 0.3f;

    [SerializeField]
    TurnStrategy m_turnStrategy = TurnStrategy.DRIFT;

    /// <summary>
    /// DRIFT runs FollowTrack, which can brake while steering fully. BRAKE_THEN_TURN runs
    /// FollowTrackTurnAfterBrake, which slows the car to a speed ratio in turns and pre-brakes for
    /// narrow waypoints ahead.
    /// </summary>
    public enum TurnStrategy
    {
        DRIFT,
        BRAKE_THEN_TURN
    }

    /// <summary>
    /// Caches components, squares the car size, resets the race statics and randomizes the
    /// anticipation time. A second call would square the size again. The command object is fetched
    /// a frame later in InitAI.
    /// </summary>
    public override void InitializeComponent()
    {
        m_carSize = Vector3.Scale(m_carSize, m_carSize);

        s_carsInRace = null;
        s_player = null;
        s_checkPointDistances = null;

        m_immobileTimeBeginning = -1;

        m_car = GetComponent<CEVehicle>();
        m_pathfindingCpt = GetComponent<CEPathfindingComponent>();
        m_pathfindingCpt.m_anticipationTime += m_pathfindingCpt.m_anticipationTime * Random.Range(-m_anticipationRandomVariation, m_anticipationRandomVariation);
        m_vehicleBehaviour = GetComponent<CEIVehicleBehaviour>();
        m_collisions = new FixedSizeArray<Collision>(5);

        m_transform = transform;
        m_rigidBody = GetComponent<Rigidbody>();
        m_collisionForce = Vector3.zero;

        StartCoroutine(InitAI());
    }

    /// <summary>
    /// Drops the references; the contact list is emptied before it is released.
    /// </summary>
    void OnDestroy()
    {
        m_pathfindingCpt = null;
        m_transform = null;
        m_rigidBody = null;
        m_collisions.Clear();
        m_collisions = null;
        m_car = null;
        m_sqrDistanceToOtherCars = null;
    }


    IEnumerator InitAI()
    {
        // Delays the rest to the next frame, then starts the path from the nearest node and
        // captures the behaviour's command.
        yield return null;
        
        m_pathfindingCpt.StartPathfindingFromClosestNode();
        m_vehicleCommand = m_vehicleBehaviour.CarCommand;
    }

    void Update()
    {
        // A forced brake overrides all driving: zero throttle and steer, brake on, no reverse.
        // Nothing else runs this frame, including the immobile check.
        if (m_forceBrake)
        {
            m_vehicleCommand.throttle = 0;
            m_vehicleCommand.isBraking = true;
            m_vehicleCommand.isMovingBack = false;
            m_vehicleCommand.steer = 0;
            return;
        }

        if (m_isDriving && Time.timeScale != 0f)
        {
            ManageCollisions();

            if(m_useProximityCheck)
                CheckOtherVehiclesProximity();

            // Runs only when the late bonus differs from 1, and at most once per
            // C_TIME_BETWEEN_DISTANCE_TO_PLAYER_CHECK.
            if(m_lateSpeedBonusPct != 1f && Time.time - m_lastPlayerDistanceCheckTime > C_TIME_BETWEEN_DISTANCE_TO_PLAYER_CHECK)
            {
                m_lastPlayerDistanceCheckTime = Time.time;
                CheckDistanceToPlayer();


            }

            // Both strategies read the collision and proximity influences computed above, so those
            // must run first.
            switch(m_turnStrategy)
            {
                case TurnStrategy.DRIFT:
                    {
                        FollowTrack();
                        break;
                    }
                case TurnStrategy.BRAKE_THEN_TURN:
                    {
                        FollowTrackTurnAfterBrake();
                        break;
                    }

            }
            
            CheckIfImmobile();
        }
    }
    

    /// <summary>
    /// Drift strategy. It steers toward the current waypoint, or the one after it when the turn
    /// reverses, with a dead zone widened by tolerance over distance. It subtracts the collision
    /// and proximity terms and, while drifting, holds the steer briefly before a reversal. It then
    /// chooses throttle and brake from turn sharpness, nearby cars and contacts.
    /// </summary>
    void FollowTrack()
    {
        m_currentTarget = m_pathfindingCpt.GetCurrentTargetPosition();
        // Halfway between last frame's value and half the waypoint's allowed distance, e.g. last
        // 10 and allowed 30 gives 12.5.
        float allowedDst = Mathf.Lerp(m_lastHalfAllowedDistance, m_pathfindingCpt.GetCurrentWaypointAllowedDistance() * 0.5f, 0.5f);
        m_lastHalfAllowedDistance = allowedDst;
        Vector3 npos = m_pathfindingCpt.GetSecondNextTargetPosition();

        Vector3 carPos = m_transform.localPosition;
        Vector3 carSecondPos = npos - carPos;
        float norm2Pos = carSecondPos.magnitude;

        m_vehicleCommand.throttle = 1;
        Vector3 relativePosition = m_currentTarget - carPos;
        float distanceToTarget = relativePosition.magnitude;
        // Dot of the right axis with the unit direction to the target: positive means the target
        // is on the right, near 1 fully to the side, near 0 ahead or behind.
        float angle = Vector3.Dot(m_transform.right, relativePosition / distanceToTarget);
        float angle2 = Vector3.Dot(m_transform.right, carSecondPos / norm2Pos);
        float prevSteer = m_vehicleCommand.steer;

        // Turns the tolerance into a ratio comparable to the dot, e.g. 12.5 at 25 units away gives
        // 0.5, so nearer targets get a wider dead zone.
        allowedDst /= distanceToTarget;

        // Anticipation swaps in the second waypoint when it lies on the other side, is clearly to
        // the side, and the current target is within four times its side offset. E.g. angle -0.2
        // and angle2 0.6 with threshold 0.5 gives angle 0.6.
        if (Mathf.Sign(angle) != Mathf.Sign(angle2) && Mathf.Abs(angle2) > m_minAngleCoefToBrake && Mathf.Abs(angle) < Mathf.Abs(angle2) * 4)
        {
            //anticipation!
            m_currentTarget = npos;
            angle = angle2;
        }

        //steer always to the target
        if (m_pathfindingCpt.m_currentCumulatedAngle < m_minAnticipationAngleToBrake && Mathf.Abs(angle) < allowedDst)
        {
            // Gentle path ahead and target within tolerance: the car goes straight.
            m_vehicleCommand.steer = 0;
        }
        else if (angle > m_minAngleCoefToTurn + allowedDst)
        {
            // Steer grows from zero at the edge of the dead zone, e.g. angle 0.8 with a dead zone
            // of 0.1 + 0.5 gives 0.2 before the gain.
            m_vehicleCommand.steer = angle - m_minAngleCoefToTurn - allowedDst;
        }
        else if (angle < -m_minAngleCoefToTurn - allowedDst)
        {
            m_vehicleCommand.steer = angle + m_minAngleCoefToTurn + allowedDst;
        }
        else
        {
            m_vehicleCommand.steer = 0;
        }

        // With gain 2, 0.2 becomes 0.4. normalSteer keeps this value so that the code below can
        // tell whether the contact or proximity terms changed the steer.
        float normalSteer = Mathf.Clamp(m_vehicleCommand.steer * m_angleInfluence, -m_maxAngleInfluence, m_maxAngleInfluence);
        m_vehicleCommand.steer = normalSteer;
        // A contact on the left gives negative x, so subtracting it steers right, and the reverse
        // for the right side; only the positive side is capped.
        m_vehicleCommand.steer -= Mathf.Min(m_collisionForce.x, m_maxCollisionInfluence);
        m_vehicleCommand.steer -= m_currentProximityInfluences.x;

        float now = Time.time;
        // While drifting, a sign flip is delayed. The first flipping frame starts a timer, and the
        // previous steer is kept until m_minTimeToChangeDirection passes. If contact or proximity
        // terms changed the steer, the timer is marked as expired at once and the new steer is
        // used.
        if(m_vehicleBehaviour.IsDrifting() && m_vehicleCommand.steer != 0 && Mathf.Sign(m_vehicleCommand.steer) != Mathf.Sign(prevSteer))
        {
            if (m_directionChangeRequiredTime < 0)
                m_directionChangeRequiredTime = now;

            if(now - m_directionChangeRequiredTime > m_minTimeToChangeDirection)
            {
                m_vehicleCommand.steer = Mathf.Clamp(m_vehicleCommand.steer, -1, 1);
                // Boosts by m_steeringLerp, e.g. 0.6 with 0.3 gives 0.78; the final clamp keeps
                // the result within [-1, 1].
                m_vehicleCommand.steer += m_vehicleCommand.steer * m_steeringLerp;
            }
            else if(m_vehicleCommand.steer == normalSteer)
            {
                m_vehicleCommand.steer = prevSteer;
            }
            else
            {
                m_directionChangeRequiredTime = now - m_minTimeToChangeDirection;
                m_vehicleCommand.steer = Mathf.Clamp(m_vehicleCommand.steer, -1, 1);
                m_vehicleCommand.steer += m_vehicleCommand.steer * m_steeringLerp;
            }
        }
        else
        {
            // No reversal is pending, so the timer is cleared.
            if(m_directionChangeRequiredTime >= 0)
                m_directionChangeRequiredTime = -1;

            m_vehicleCommand.steer = Mathf.Clamp(m_vehicleCommand.steer, -1, 1);
            m_vehicleCommand.steer += m_vehicleCommand.steer * m_steeringLerp;
        }
        
        m_vehicleCommand.steer = Mathf.Clamp(m_vehicleCommand.steer, -1, 1);

        bool turningFast = false;


        float currTargetSqrDistance = (carPos - m_currentTarget).sqrMagnitude;


        // Until Time.time reaches m_minTimeToReverseGear, throttle is forced to 1 and the braking
        // state from earlier frames is left as it is.
        if (now < m_minTimeToReverseGear)
        {
            m_vehicleCommand.throttle = 1;
        }
        else
        {
            // Sharp turn close ahead with strong steer: brakes with full steer, but only above
            // m_minSqrSpeedToBrakeSteering.
            if ( m_pathfindingCpt.m_currentCumulatedAngle > m_minAnticipationAngleToBrake && currTargetSqrDistance < m_minAnticipationSqrDistanceToBrake && Mathf.Abs(m_vehicleCommand.steer) > m_minSteerToBrake)
            {
                if(m_rigidBody.velocity.sqrMagnitude > m_minSqrSpeedToBrakeSteering)
                {
                    turningFast = true;
                    m_vehicleCommand.isBraking = true;
                    m_vehicleCommand.steer = Mathf.Sign(m_vehicleCommand.steer);

                    // Active braking cancels any pending brake-release timer.
                    if(m_brakeStopRequiredTime > 0)
                    {
                        m_brakeStopRequiredTime = -1;
                    }
                }

            }
            // Otherwise a wide angle with strong steer brakes when the squared speed is above 20,
            // about 4.5 units per second.
            if (!turningFast && Mathf.Abs(angle) > m_minAngleCoefToBrake + allowedDst && Mathf.Abs(m_vehicleCommand.steer) > m_minSteerToBrake)
            {
                if (m_rigidBody.velocity.sqrMagnitude > 20f)
                {
                    turningFast = true;
                    m_vehicleCommand.isBraking = true;
                    m_vehicleCommand.steer = Mathf.Sign(m_vehicleCommand.steer);

                    if (m_brakeStopRequiredTime > 0)
                    {
                        m_brakeStopRequiredTime = -1;
                    }
                }
            }
            if (!turningFast)
            {
                // Brakes for a car ahead only while the front influence is growing; a steady or
                // shrinking value falls through to the checks below.
                if (m_currentProximityInfluences.y > 0f && m_currentProximityInfluences.y > m_lastProximityInfluences.y)
                {
                    if(m_currentProximityInfluences.y > m_minFrontCoefToBrake)
                    {
                        m_vehicleCommand.isBraking = true;
                        if (m_brakeStopRequiredTime > 0)
                        {
                            m_brakeStopRequiredTime = -1;
                        }
                    }
                    else
                    {
                        m_vehicleCommand.throttle = Mathf.Clamp01(1f - (m_currentProximityInfluences.y / m_minFrontCoefToBrake));
                        if (m_brakeStopRequiredTime > 0)
                        {
                            m_brakeStopRequiredTime = -1;
                        }
                    }
                }
                else if (m_collisionForce.z < 0)
                {
                    // A contact in front makes z negative in ManageCollisions.
                    m_vehicleCommand.isBraking = true; //we're stuck, we need to brake or get out of that
                    if (m_brakeStopRequiredTime > 0)
                    {
                        m_brakeStopRequiredTime = -1;
                    }
                }
                else
                {
                    // No reason to brake: the release timer starts, and the brake is released once
                    // m_minTimeToStopBrake has passed or the steer is below m_minSteerToBrake.
                    if(m_brakeStopRequiredTime < 0)
                    {
                        m_brakeStopRequiredTime = now;
                    }

                    if(now - m_brakeStopRequiredTime > m_minTimeToStopBrake || Mathf.Abs(m_vehicleCommand.steer) < m_minSteerToBrake)
                    {
                        m_vehicleCommand.isBraking = false;
                    }
                }
            }
        }

        // Whenever the steer sign changed this frame while drifting, the brake is released,
        // overriding every brake decision above.
        if (m_vehicleBehaviour.IsDrifting() && Mathf.Sign(prevSteer) != Mathf.Sign(m_vehicleCommand.steer))
        {
            m_vehicleCommand.isBraking = false;
        }
    }

    /// <summary>
    /// Brake-then-turn strategy. It uses the same target choice and dead zone as FollowTrack, with
    /// the tolerance scaled by m_allowedDistanceCoef and without the reversal hold. When a sharp or
    /// wide turn is detected at speed, it brakes with no throttle until the speed ratio drops.
    /// Otherwise it pre-brakes when a narrow waypoint lies a few steps ahead.
    /// </summary>
    void FollowTrackTurnAfterBrake()
    {
        m_currentTarget = m_pathfindingCpt.GetCurrentTargetPosition();
        // E.g. coefficient 0.3 with allowed 30 gives 9; with last 10 the smoothed value is 9.5.
        float allowedDst = Mathf.Lerp(m_lastHalfAllowedDistance, m_pathfindingCpt.GetCurrentWaypointAllowedDistance() * m_allowedDistanceCoef, 0.5f);
        m_lastHalfAllowedDistance = allowedDst;
        Vector3 npos = m_pathfindingCpt.GetSecondNextTargetPosition();

        Vector3 carPos = m_transform.localPosition;
        Vector3 carSecondPos = npos - carPos;
        float norm2Pos = carSecondPos.magnitude;

        m_vehicleCommand.throttle = 1;
        Vector3 relativePosition = m_currentTarget - carPos;
        float distanceToTarget = relativePosition.magnitude;

        Vector3 right = m_transform.right;
        float angle = Vector3.Dot(right, relativePosition / distanceToTarget);
        float angle2 = Vector3.Dot(right, carSecondPos / norm2Pos);
        float prevSteer = m_vehicleCommand.steer;

        allowedDst /= distanceToTarget;

        if (Mathf.Sign(angle) != Mathf.Sign(angle2) && Mathf.Abs(angle2) > m_minAngleCoefToBrake && Mathf.Abs(angle) < Mathf.Abs(angle2) * 4)
        {
            //anticipation!
            m_currentTarget = npos;


            angle = angle2;
        }

        // Holds the pre-clamp steer, up to m_maxAngleInfluence, which later sets the speed targets
        // in a turn; it stays 0 inside the dead zone.
        float steer = 0;
        float sqrDistance = (carPos - m_currentTarget).sqrMagnitude;

        // Close to the target and within tolerance: no steer.
        if (sqrDistance < m_minAnticipationSqrDistanceToBrake && Mathf.Abs(angle) < allowedDst)
        {
            m_vehicleCommand.steer = 0;
        }
        else if (angle > m_minAngleCoefToTurn + allowedDst)
        {
            steer = Mathf.Clamp((angle - m_minAngleCoefToTurn - allowedDst) * m_angleInfluence, -m_maxAngleInfluence, m_maxAngleInfluence);
        }
        else if (angle < -m_minAngleCoefToTurn - allowedDst)
        {
            steer = Mathf.Clamp((angle + m_minAngleCoefToTurn + allowedDst) * m_angleInfluence, -m_maxAngleInfluence, m_maxAngleInfluence);
        }
        else
        {
            m_vehicleCommand.steer = 0;
        }


        m_vehicleCommand.steer = steer;
        m_vehicleCommand.steer -= Mathf.Min(m_collisionForce.x, m_maxCollisionInfluence);
        m_vehicleCommand.steer -= m_currentProximityInfluences.x;
        // No m_steeringLerp boost or reversal hold is applied here, unlike FollowTrack.
        m_vehicleCommand.steer = Mathf.Clamp(m_vehicleCommand.steer, -1, 1);

        bool turningFast = false;
        float now = Time.time;

        if (now < m_minTimeToReverseGear)
        {
            m_vehicleCommand.throttle = 1;
        }
        else
        {
            // These checks only flag the turn; the brake and steer for it are decided further down
            // from the speed ratio.
            if (m_pathfindingCpt.m_currentCumulatedAngle > m_minAnticipationAngleToBrake && sqrDistance < m_minAnticipationSqrDistanceToBrake && Mathf.Abs(m_vehicleCommand.steer) > m_minSteerToBrake)
            {
                if (m_rigidBody.velocity.sqrMagnitude > m_minSqrSpeedToBrakeSteering)
                {
                    turningFast = true;
                }

            }
            if (!turningFast && Mathf.Abs(angle) > m_minAngleCoefToBrake + allowedDst && Mathf.Abs(m_vehicleCommand.steer) > m_minSteerToBrake)
            {
                if (m_rigidBody.velocity.sqrMagnitude > 20f)
                {
                    turningFast = true;
                }
            }
            if (!turningFast)
            {
                if (m_currentProximityInfluences.y > 0f && m_currentProximityInfluences.y > m_lastProximityInfluences.y)
                {
                    if(m_currentProximityInfluences.y > m_minFrontCoefToBrake)
                    {
                        m_vehicleCommand.isBraking = true;
                        if (m_brakeStopRequiredTime > 0)
                        {
                            m_brakeStopRequiredTime = -1;
                        }
                    }
                    else
                    {
                        m_vehicleCommand.throttle = Mathf.Clamp01(1f - (m_currentProximityInfluences.y / m_minFrontCoefToBrake));
                        if (m_brakeStopRequiredTime > 0)
                        {
                            m_brakeStopRequiredTime = -1;
                        }
                    }
                }
                else if (m_collisionForce.z < 0)
                {
                    m_vehicleCommand.isBraking = true; //we're stuck, we need to brake or get out of that
                    if (m_brakeStopRequiredTime > 0)
                    {
                        m_brakeStopRequiredTime = -1;
                    }
                }
                else
                {
                    if(m_brakeStopRequiredTime < 0)
                    {
                        m_brakeStopRequiredTime = now;
                    }

                    if(now - m_brakeStopRequiredTime > m_minTimeToStopBrake || Mathf.Abs(m_vehicleCommand.steer) < m_minSteerToBrake)
                    {
                        m_vehicleCommand.isBraking = false;
                    }
                }
            }
        }

        // The speed ratio is last relative velocity over top speed. The car brakes with no
        // throttle while the ratio exceeds max(0.4, |steer| * 0.08), e.g. steer 5 gives 0.4.
        // Otherwise it releases the brake and steers fully.
        if (turningFast)
        {
            if (m_brakeStopRequiredTime > 0)
            {
                m_brakeStopRequiredTime = -1;
            }
            float currentSpeedRatio = m_vehicleBehaviour.GetLastRelativeVelocity() / m_vehicleBehaviour.GetTopSpeed();
            float minSpeedForTurn = Mathf.Max(0.4f, Mathf.Abs(steer) * 0.08f);
            if (currentSpeedRatio > minSpeedForTurn)
            {
                m_vehicleCommand.isBraking = true;
                m_vehicleCommand.throttle = 0;

                // While braking, the car steers fully if the target is well to the side. It goes
                // straight while still above max(0.5, 0.8 - |steer| * 0.1), e.g. steer 2 gives
                // 0.6, and steers fully otherwise.
                if(Mathf.Abs(angle) > 0.4f)
                {
                    m_vehicleCommand.steer = Mathf.Sign(m_vehicleCommand.steer);

                }
                else if (currentSpeedRatio > Mathf.Max(0.5f, 0.8f - Mathf.Abs(steer) * 0.1f))
                {
                    m_vehicleCommand.steer = 0;
                }
                else
                {
                    m_vehicleCommand.steer = Mathf.Sign(m_vehicleCommand.steer);

                }
            }
            else
            {
                m_vehicleCommand.isBraking = false;
                m_vehicleCommand.steer = Mathf.Sign(m_vehicleCommand.steer);

            }

        }
        else if(!m_vehicleCommand.isBraking)
        {
            // Not turning and not braking: looks m_brakePredictionOffset waypoints ahead, and one
            // more above 0.8 of top speed, for a narrow waypoint. If one is found, the car brakes
            // only above half of top speed.
            float currentSpeedRatio = m_vehicleBehaviour.GetLastRelativeVelocity() / m_vehicleBehaviour.GetTopSpeed();
            bool shouldBrake = false;
            if(currentSpeedRatio > 0.8f)
            {
                shouldBrake = m_pathfindingCpt.GetWaypointAllowedDistance(m_brakePredictionOffset + 1) < m_minDistanceForNoBreak;

                if (!shouldBrake)
                {
                    shouldBrake = m_pathfindingCpt.GetWaypointAllowedDistance(m_brakePredictionOffset) < m_minDistanceForNoBreak;
                }
            }
            else
            {
                shouldBrake = m_pathfindingCpt.GetWaypointAllowedDistance(m_brakePredictionOffset) < m_minDistanceForNoBreak;
            }

            if (shouldBrake && currentSpeedRatio > 0.5f)
            {
                m_vehicleCommand.isBraking = true;
            }
                
        }

    }


    /// <summary>
    /// Rebuilds m_collisionForce from the stored contacts each frame. Each contact ahead subtracts
    /// m_collisionInfluence from z, one behind adds a tenth of it, and x moves by
    /// m_collisionInfluence toward its side. E.g. two contacts ahead-left with 0.2 give x -0.4 and
    /// z -0.4, so steering moves 0.4 right and the car brakes.
    /// </summary>
    void ManageCollisions()
    {
        m_collisionForce = Vector3.zero;
        Collision col = null;

        Vector3 right = m_transform.right;
        Vector3 forward = m_transform.forward;

        int count = m_collisions.GetCount();

        if (count == 0)
            return;

        for (int i = 0; i < count; ++i)
        {
            col = m_collisions.Get(i);

            // Contacts whose other object has no rigidbody add nothing.
            if (col.rigidbody == null)
                continue;

            Vector3 relativePosition = col.transform.position - m_transform.position;

            float angleRight = Vector3.Dot(relativePosition, right);
            float angleForward = Vector3.Dot(relativePosition, forward);

            // A contact centred exactly on the car has no direction, so it is skipped.
            if (angleRight == 0 && angleForward == 0)
                continue;

            if (angleForward > 0)
            {
                m_collisionForce.z -= m_collisionInfluence;
            }
            else if (angleForward < 0)
            {
                m_collisionForce.z += m_collisionInfluence * 0.1f;
            }

            if(angleRight < 0)
            {
                //steer to the right
                m_collisionForce.x -= m_collisionInfluence;
            }
            else
            {
                m_collisionForce.x += m_collisionInfluence;
            }
        }
    }

    /// <summary>
    /// Every contact is forwarded to the behaviour; only those on the used layers are stored.
    /// </summary>
    void OnCollisionEnter(Collision col)
    {

        m_vehicleBehaviour.OnCollisionBegin(col);
        if ((m_collisionUsedLayers.value & (1 << col.gameObject.layer)) > 0)
        {
            m_collisions.Add(col);
        }
    }

    /// <summary>
    /// Removes every stored entry with the same collider; after each shift, the index and count
    /// step back so the entry moved into slot i is checked too.
    /// </summary>
    void OnCollisionExit(Collision col)
    {
        if ((m_collisionUsedLayers.value & (1 << col.gameObject.layer)) > 0)
        {
            int count = m_collisions.GetCount();
            Collision iteratedCollision = null;

            for (int i = 0; i < count; ++i)
            {
                iteratedCollision = m_collisions.Get(i);
                if (iteratedCollision.collider == col.collider)
                {
                    m_collisions.RemoveWithShifting(i);
                    i--;
                    count--;
                }
            }
        }
    }

    /// <summary>
    /// A squared speed below 5 (about 2.2 units per second) starts a timer, and once it passes
    /// m_immobileTimeBeforeRespawn a respawn is requested. The timer and contacts reset only on
    /// success, so a refused respawn is retried next frame.
    /// </summary>
    void CheckIfImmobile()
    {
        if (m_rigidBody.velocity.sqrMagnitude < 5f)
        {
            if (m_immobileTimeBeginning < 0f)
            {
                m_immobileTimeBeginning = Time.time;
            }

            if (Time.time - m_immobileTimeBeginning > m_immobileTimeBeforeRespawn)
            {
                if (Singleton<CETrackManager>.Instance.TryRespawnCar(m_car))
                {
                    m_immobileTimeBeginning = -1f;
                    m_collisions.Clear();
                }

            }
        }
        else
        {
            m_immobileTimeBeginning = -1f;
        }
    }

    /// <summary>
    /// Restarts the path from the node nearest the new position and drops stale contacts.
    /// </summary>
    public override void OnRespawn()
    {
        m_pathfindingCpt.StartPathfindingFromClosestNode();
        m_collisions.Clear();
    }


    /// <summary>
    /// For each other car within m_proximityMinSqrDistance, adds a side term to x and a front term
    /// to y, each divided by squared distance minus a size margin (at least 1). Both are scaled by
    /// a closing-speed factor; y is also scaled by the car's own speed.
    /// </summary>
    void CheckOtherVehiclesProximity()
    {
        Vector3[] otherCars = Singleton<CETrackManager>.Instance.m_carPositions;

        // Both arrays must list the cars in the same order.
        if (m_sqrDistanceToOtherCars == null)
        {
            m_sqrDistanceToOtherCars = new float[s_carsInRace.Length];
        }

        float dtSqr = Time.deltaTime * Time.deltaTime;

        Vector3 position = m_transform.position;
        float sqrDistance = 0;
        Vector3 right = m_transform.right;
        Vector3 dir = Vector3.zero;
        Vector3 forward = m_transform.forward;

        m_lastProximityInfluences = m_currentProximityInfluences;

        m_currentProximityInfluences = Vector2.zero;

        // Own-speed factor is squared speed / 1000 clamped to [0.3, 1], e.g. 500 gives 0.5.
        float speedLerp = Mathf.Clamp(m_rigidBody.velocity.sqrMagnitude / 1000f, 0.3f, 1f);


        for (int i = 0; i < otherCars.Length; ++i)
        {
            if (s_carsInRace[i] != m_car)
            {
                dir = otherCars[i] - position;
                sqrDistance = dir.sqrMagnitude;

                // Change in squared distance since last frame over dt squared, positive when
                // closing; clamped to [0.1, 2], so a receding car still counts at 0.1, as does
                // every car on the first call when the stored values are 0.
                float relVelocity = (m_sqrDistanceToOtherCars[i] - sqrDistance) / dtSqr;
                float velocityLerp = Mathf.Clamp(relVelocity, 0.1f, 2);


                if (sqrDistance < m_proximityMinSqrDistance)
                {
                    dir.Normalize();

                    float angleRight = Vector3.Dot(right, dir);
                    float angleForward = Vector3.Dot(forward, dir);
                    float dist = 0;
                    float absAngleRight = Mathf.Abs(angleRight);
                    // A car ahead and off to one side adds to x with the sign of its side, so
                    // subtracting x steers away; e.g. angleRight 0.5, multiplier 9, factor 1 and
                    // dist 2 give 2.25 before clamping.
                    if (angleForward > 0 && absAngleRight > .2f)
                    {
                        //go in the opposite direction
                        dist = Mathf.Max((sqrDistance - m_carSize.x * 5),1);
                        m_currentProximityInfluences.x += angleRight * m_proximityInfluenceMultiplier * velocityLerp / dist;
                    }
                    // A car in front or behind near the centre line adds to y, negative when
                    // behind. lerpMul is 1 while |angleRight| is at most half of m_carSize.x and
                    // falls to 0 at m_carSize.x.
                    if (Mathf.Abs(angleForward) > .2f && absAngleRight < m_carSize.x)
                    {
                        dist = Mathf.Max(1, sqrDistance - m_carSize.y*5);
                        float lerpMul = Mathf.Clamp01(1 - ((absAngleRight / (m_carSize.x * 0.5f)) - 1));

                        m_currentProximityInfluences.y += angleForward * m_proximityInfluenceMultiplier *speedLerp * velocityLerp * lerpMul/ dist;
                    }
                }
                // Stored for every other car, in range or not, for next frame's closing speed.
                m_sqrDistanceToOtherCars[i] = sqrDistance;

            }
        }

        // A car in front also pushes the side offset further in its current direction; when x is
        // 0, Sign gives 1, so the push goes positive and the car steers left.
        if (m_currentProximityInfluences.y > 0)
        {
            m_currentProximityInfluences.x += Mathf.Sign(m_currentProximityInfluences.x) * m_currentProximityInfluences.y * m_avoidInfluenceMultiplier;
        }

        m_currentProximityInfluences.x = Mathf.Clamp(m_currentProximityInfluences.x, -m_maxProximityInfluenceForSteering, m_maxProximityInfluenceForSteering);

    }

    /// <summary>
    /// When the player's m_currentRacePosition is lower, the factor rises from 1 toward
    /// m_lateSpeedBonusPct; otherwise it moves toward m_earlySpeedBonusPct. E.g. 10 units with 1.1
    /// over 20 gives 1.05, and 75 units with 0.9 over 150 gives 0.95. On lap s_lapsNumber - 1, a
    /// value above 1 is cut to 1.
    /// </summary>
    void CheckDistanceToPlayer()
    {
        float distanceToPlayer = (s_player.GetPosition() - m_car.GetPosition()).magnitude;

        if(s_player.m_currentRacePosition < m_car.m_currentRacePosition)
        {
            m_vehicleBehaviour.m_lateSpeedBonus = Mathf.Lerp(1, m_lateSpeedBonusPct, distanceToPlayer / m_minDistanceForBonus);
        }
        else
        {
            m_vehicleBehaviour.m_lateSpeedBonus = Mathf.Lerp(1, m_earlySpeedBonusPct, distanceToPlayer / m_minDistanceForMalus);
        }

        if(m_car.m_currentLap == s_lapsNumber - 1 && m_vehicleBehaviour.m_lateSpeedBonus > 1f)
        {
            m_vehicleBehaviour.m_lateSpeedBonus = 1f;
        }
    }


    //static methods


    public static void Init(CEVehicle[] cars, CEVehicle player, float[] checkPointsDistances)
    {
        // Must run after each AI car's InitializeComponent, which resets these fields to null.
        s_carsInRace = cars;
        s_player = player;
        s_checkPointDistances = checkPointsDistances; 
    }
}
