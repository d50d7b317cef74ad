/*
 * Sets up a car's WheelColliders from its wheel graphics, then each physics step turns the vehicle
 * command into brake torque, motor torque and steer angle, with drifting done by swapping the
 * sideways friction curve and pushing the rigidbody. FixedUpdate runs a fixed chain: ground field
 * detection, braking, air/ground state, engine torque, throttle and then steering. Update moves
 * the wheel meshes, lays skid marks and smoke, and updates the gear. The steps pass state through
 * fields such as m_brakeTorque, m_currentMotorTorque, m_isDrifting and m_fieldType, and through
 * the command's isMovingBack flag, which CheckBrake rewrites before CalculateEnginePower reads it.
 * InitializeComponent must run before either loop, because it builds the wheel array that both
 * loops index.
 */
using UnityEngine;

public class CECarBehaviour : CEIVehicleBehaviour
{
    [SerializeField]
    protected CarFxInfo m_carFxInfo;

    [SerializeField]
    private Transform m_centerOfMass;

    [SerializeField]
    private CESuspensionInfo m_suspensionInfo;

    /// <summary>
    /// Filled in setup order: all front wheels first, then all rear wheels. Drift and
    /// IsWheelGrounded index into it by that order.
    /// </summary>
    private CEWheel[] m_aWheels;

    private WheelFrictionCurve m_wheelFrictionCurveForward;

    private WheelFrictionCurve m_wheelFrictionCurveSideways;

    /// <summary>
    /// Used only while drifting. It differs from the normal sideways curve only in its much lower
    /// stiffness, so the wheels slide sideways.
    /// </summary>
    private WheelFrictionCurve m_wheelFrictionCurveSidewaysDrift;

    private float m_currentMotorTorque;

    private float m_brakeTorque;

    private bool m_isImmobile;

    /// <summary>
    /// Time.time when the car first dropped below the stop speed while braking; -1 means no timer
    /// is running.
    /// </summary>
    private float m_immobileBeginTime = -1f;

    /// <summary>
    /// m_transform and m_rigidBody must be assigned before SetupWheelColliders and
    /// SetupCenterOfMass, which use them.
    /// </summary>
    public override void InitializeComponent()
    {
        this.InitCommon();
        this.m_isDisplayingEffects = CEQualityManager.IsUsingEffects();
        this.m_rigidBody = base.GetComponent<Rigidbody>();
        this.m_transform = base.transform;
        this.m_iCurrentGear = 0;
        this.m_currentMotorTorque = 0f;
        this.m_brakeTorque = 0f;
        this.m_brakeInfo.m_stopMovingSpeed = CEVehicleUTils.ConvertKmphToMeterPerSecond(this.m_brakeInfo.m_stopMovingSpeed);
        this.m_driftInfo.m_minSpeedToDrift = CEVehicleUTils.ConvertKmphToMeterPerSecond(this.m_driftInfo.m_minSpeedToDrift);
        this.SetupWheelColliders();
        this.SetupCenterOfMass(Vector3.zero);
        this.m_fieldType = null;
    }

    private void OnDestroy()
    {
        this.OnDestroyCommon();
        this.m_centerOfMass = null;
        this.m_suspensionInfo = null;
        for (int i = 0; i < this.m_aWheels.Length; i++)
        {
            this.m_aWheels[i] = null;
        }
        this.m_aWheels = null;
        this.m_carFxInfo = null;
    }

    /// <summary>
    /// Runs at frame rate for visuals and gear selection. Driving forces are applied only in
    /// FixedUpdate.
    /// </summary>
    private void Update()
    {
        Vector3 v3RelativeVelocity = this.m_transform.InverseTransformDirection(this.m_rigidBody.velocity);
        float deltaTime = Time.deltaTime;
        this.UpdateWheelGraphics(v3RelativeVelocity, deltaTime);
        this.UpdateGear(v3RelativeVelocity);
        // Stored after UpdateGear has run, so during this frame the gear logic can still read the
        // previous frame's value from this field.
        this.m_lastRelativeVelocity = v3RelativeVelocity;
        if (this.m_isInTurboMode) this.CheckTurboTime();
    }

    private void FixedUpdate()
    {
        // When the car is in any state other than DRIVE, every wheel is held with a fixed brake
        // torque of 200 and no motor torque, whatever the player inputs.
        if (this.m_drivingState != CEIVehicleBehaviour.DrivingState.DRIVE)
        {
            foreach (CEWheel wheel in this.m_aWheels)
            {
                wheel.wheelCollider.brakeTorque = 200f;
                wheel.wheelCollider.motorTorque = 0f;
            }
        }
        else
        {
            float fixedDeltaTime = Time.deltaTime;
            Vector3 v3RelativeVelocity = this.m_transform.InverseTransformDirection(this.m_rigidBody.velocity);
            // The order matters: CheckBrake needs the field type for its extra brake force, and
            // CalculateEnginePower reads the reversing and drifting flags that CheckBrake sets.
            this.CheckFieldType();
            this.CheckBrake(v3RelativeVelocity);
            this.CalculateState();
            this.CalculateEnginePower(v3RelativeVelocity);
            this.ApplyThrottle(v3RelativeVelocity, fixedDeltaTime);
            this.ApplySteering(v3RelativeVelocity, fixedDeltaTime);
        }
    }

    private void SetupWheelColliders()
    {
        this.SetupWheelFrictionCurve();
        this.m_aWheels = new CEWheel[this.m_frontWheels.Length + this.m_rearWheels.Length];
        int wheelIndex = 0;
        foreach (Transform trWheel in this.m_frontWheels)
        {
            this.m_aWheels[wheelIndex] = this.SetupWheel(trWheel, true);
            // Only the first front wheel gets the front-left smoke; every later front wheel gets
            // front-right.
            if (wheelIndex == 0)
            {
                this.m_aWheels[wheelIndex].skidmarkSmoke = this.m_carFxInfo.skidmarkSmokeFL;
            }
            else
            {
                this.m_aWheels[wheelIndex].skidmarkSmoke = this.m_carFxInfo.skidmarkSmokeFR;
            }
            wheelIndex++;
        }
        foreach (Transform trWheel in this.m_rearWheels)
        {
            this.m_aWheels[wheelIndex] = this.SetupWheel(trWheel, false);
            // The rear wheel that lands at index 2 gets rear-left smoke, and every other rear
            // wheel gets rear-right. With two front wheels, the first rear wheel is the one at
            // index 2.
            if (wheelIndex == 2)
            {
                this.m_aWheels[wheelIndex].skidmarkSmoke = this.m_carFxInfo.skidmarkSmokeRL;
            }
            else
            {
                this.m_aWheels[wheelIndex].skidmarkSmoke = this.m_carFxInfo.skidmarkSmokeRR;
            }
            wheelIndex++;
        }
    }

    /// <summary>
    /// All three curves share the same slip points and values and differ only in stiffness: 0.8
    /// forward, 0.2 sideways, and 0.01 sideways while drifting.
    /// </summary>
    private void SetupWheelFrictionCurve()
    {
        this.m_wheelFrictionCurveForward = default(WheelFrictionCurve);
        this.m_wheelFrictionCurveForward.extremumSlip = 1f;
        this.m_wheelFrictionCurveForward.extremumValue = 20000f;
        this.m_wheelFrictionCurveForward.asymptoteSlip = 2f;
        this.m_wheelFrictionCurveForward.asymptoteValue = 10000f;
        this.m_wheelFrictionCurveForward.stiffness = 0.8f;
        this.m_wheelFrictionCurveSideways = default(WheelFrictionCurve);
        this.m_wheelFrictionCurveSideways.extremumSlip = 1f;
        this.m_wheelFrictionCurveSideways.extremumValue = 20000f;
        this.m_wheelFrictionCurveSideways.asymptoteSlip = 2f;
        this.m_wheelFrictionCurveSideways.asymptoteValue = 10000f;
        this.m_wheelFrictionCurveSideways.stiffness = 0.2f;
        this.m_wheelFrictionCurveSidewaysDrift = default(WheelFrictionCurve);
        this.m_wheelFrictionCurveSidewaysDrift.extremumSlip = 1f;
        this.m_wheelFrictionCurveSidewaysDrift.extremumValue = 20000f;
        this.m_wheelFrictionCurveSidewaysDrift.asymptoteSlip = 2f;
        this.m_wheelFrictionCurveSidewaysDrift.asymptoteValue = 10000f;
        this.m_wheelFrictionCurveSidewaysDrift.stiffness = 0.01f;
    }

    private CEWheel SetupWheel(Transform trWheel, bool bIsFrontWheel)
    {
        // Each graphic wheel must have a child of the car whose name is the wheel's name followed
        // by "Collider". The collider is snapped onto the graphic's position and rotation.
        Transform colliderTransform = this.m_transform.FindChild(trWheel.name + "Collider");
        colliderTransform.position = trWheel.position;
        colliderTransform.rotation = trWheel.rotation;
        WheelCollider wheelCollider = colliderTransform.GetComponent<WheelCollider>();
        wheelCollider.suspensionDistance = this.m_suspensionInfo.m_suspensionRange;
        // JointSpring is a struct. The copy is edited and then assigned back so the collider picks
        // up the new values.
        JointSpring suspensionSpring = wheelCollider.suspensionSpring;
        if (bIsFrontWheel)
        {
            suspensionSpring.spring = this.m_suspensionInfo.m_susprensionSpringFront;
        }
        else
        {
            suspensionSpring.spring = this.m_suspensionInfo.m_suspensionSpringRear;
        }
        suspensionSpring.damper = this.m_suspensionInfo.m_suspensionDamper;
        wheelCollider.suspensionSpring = suspensionSpring;
        wheelCollider.sidewaysFriction = this.m_wheelFrictionCurveSideways;
        wheelCollider.forwardFriction = this.m_wheelFrictionCurveForward;
        CEWheel wheel = new CEWheel();
        wheel.wheelCollider = wheelCollider;
        wheel.wheelColliderTransform = colliderTransform;
        wheel.wheelGraphicTransform = trWheel;
        wheel.wheelGraphicTransformParent = trWheel.parent;
        wheel.tireGraphicTransform = wheel.wheelGraphicTransform;
        // Front wheels only steer and rear wheels only receive motor torque, which makes the car
        // rear-wheel drive.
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

    private void SetupCenterOfMass(Vector3 v3Offset)
    {
        // Without a marker transform, the rigidbody keeps its automatically computed center of
        // mass and the offset is ignored.
        if (this.m_centerOfMass != null)
        {
            this.m_rigidBody.centerOfMass = this.m_centerOfMass.localPosition + v3Offset;
        }
    }

    private void CheckFieldType()
    {
        PhysicMaterial groundMaterial = null;
        int wheelsInField = 0;
        WheelHit wheelHit = default(WheelHit);
        // If wheels touch different materials, the last wheel checked decides groundMaterial.
        // Every wheel that touches any material counts toward the total.
        foreach (CEWheel wheel in this.m_aWheels)
        {
            if (wheel.wheelCollider.GetGroundHit(out wheelHit) && wheelHit.collider.sharedMaterial != null)
            {
                groundMaterial = wheelHit.collider.sharedMaterial;
                wheelsInField++;
            }
        }
        // The field only applies once enough wheels touch a material. Otherwise the handicaps are
        // switched off by clearing m_fieldType.
        if (groundMaterial != null && wheelsInField >= Singleton<CEVehiclePhysicsManager>.Instance.MinimumWheelsToBeInField)
        {
            this.m_fieldType = Singleton<CEVehiclePhysicsManager>.Instance.GetFieldFromMaterial(groundMaterial);
        }
        else
        {
            this.m_fieldType = null;
        }
    }

    private void CheckBrake(Vector3 v3RelativeVelocity)
    {
        // Giving throttle cancels reversing, so the car drives forward again.
        if (this.m_vehicleCommand.throttle > 0f && this.m_vehicleCommand.isMovingBack)
        {
            this.m_vehicleCommand.isMovingBack = false;
        }
        // Braking while moving forward runs a small state machine: decelerate, then hold while
        // nearly stopped, then switch to reverse once m_timeBeforeReverse has elapsed.
        if (this.m_vehicleCommand.isBraking && !this.m_vehicleCommand.isMovingBack)
        {
            if (this.m_isImmobile)
            {
                this.m_brakeTorque = this.m_brakeInfo.m_minBrakeForce;
                // m_immobileBeginTime is set only once per stop, so this measures time since the
                // car first came to rest, not time since the last frame.
                if (Time.time - this.m_immobileBeginTime > this.m_brakeInfo.m_timeBeforeReverse)
                {
                    if (this.m_drivingState == CEIVehicleBehaviour.DrivingState.DRIVE)
                    {
                        this.m_vehicleCommand.isMovingBack = true;
                    }
                    this.m_isImmobile = false;
                    this.m_brakeTorque = 0f;
                }
            }
            else if (Mathf.Abs(v3RelativeVelocity.z) < this.m_brakeInfo.m_stopMovingSpeed)
            {
                this.m_isImmobile = true;
                if (this.m_immobileBeginTime < 0f)
                {
                    this.m_immobileBeginTime = Time.time;
                }
                this.m_brakeTorque = this.m_brakeInfo.m_minBrakeForce;
            }
            else
            {
                this.m_immobileBeginTime = -1f;
                this.m_isImmobile = false;
                // Pressing brake while already rolling backwards is treated as reversing, so the
                // brake is released.
                if (v3RelativeVelocity.z < 0f)
                {
                    this.m_vehicleCommand.isMovingBack = true;
                    this.m_brakeTorque = 0f;
                }
                else
                {
                    // Here z is positive, so Sign gives 1 and the brake torque is the larger of a
                    // speed-scaled force and the minimum. Example: with a multiplier of 50 and z =
                    // 10 m/s, the result is 500 if the minimum is 300.
                    this.m_brakeTorque = Mathf.Max(this.m_brakeInfo.m_brakeForceMultiplier * v3RelativeVelocity.z, this.m_brakeInfo.m_minBrakeForce * Mathf.Sign(v3RelativeVelocity.z));
                }
            }
        }
        else
        {
            this.m_isImmobile = false;
            this.m_brakeTorque = 0f;
            this.m_immobileBeginTime = -1f;
        }
        // A drift can start only while a brake torque is set, drifting is enabled, the car is
        // above the minimum drift speed and the absolute steer is more than 0.5. Once started, it
        // continues without the steer condition until the brake or speed condition fails.
        if (this.m_brakeTorque != 0f && this.m_driftInfo.m_canDrift && v3RelativeVelocity.magnitude > this.m_driftInfo.m_minSpeedToDrift)
        {
            if (!this.m_isDrifting && Mathf.Abs(this.m_vehicleCommand.steer) > 0.5f)
            {
                this.ReplaceSidewaysFrictionCurveDrift(true);
                this.m_isDrifting = true;
            }
            if (this.m_isDrifting)
            {
                this.Drift(v3RelativeVelocity);
            }
        }
        else if (this.m_isDrifting)
        {
            this.ReplaceSidewaysFrictionCurveDrift(false);
            this.m_isDrifting = false;
        }
        // The field's extra brake force is added after the drift step. Drift's brake modifier
        // therefore does not scale it, and it applies only above gear 1.
        if (this.m_fieldType != null && this.m_iCurrentGear > 1)
        {
            this.m_brakeTorque += this.m_fieldType.brakeForce;
        }
        foreach (CEWheel wheel in this.m_aWheels)
        {
            wheel.wheelCollider.brakeTorque = this.m_brakeTorque;
        }
    }

    private void ReplaceSidewaysFrictionCurveDrift(bool isDrifting)
    {
        WheelFrictionCurve sidewaysFriction;
        if (isDrifting)
        {
            sidewaysFriction = this.m_wheelFrictionCurveSidewaysDrift;
        }
        else
        {
            sidewaysFriction = this.m_wheelFrictionCurveSideways;
        }
        foreach (CEWheel wheel in this.m_aWheels)
        {
            wheel.wheelCollider.sidewaysFriction = sidewaysFriction;
        }
    }

    private void Drift(Vector3 v3RelativeVelocity)
    {
        // This scales the brake torque that CheckBrake then writes to the wheels, so it must run
        // before that loop.
        this.m_brakeTorque *= this.m_driftInfo.m_driftingBrakeModifier;
        float speed = this.m_rigidBody.velocity.magnitude;
        float steer = this.m_vehicleCommand.steer;
        // The signed angle between the car's heading and its velocity around world up. It feeds
        // both the push scaling below and the motor torque scaling in CalculateEnginePower.
        this.m_driftInfo.m_currentDriftAngle = Utils.AngleSigned(this.m_transform.forward, this.m_rigidBody.velocity, Vector3.up);
        // Assumes the front axle is at indices 0 and 1 and the rear axle at indices 2 and 3, as
        // SetupWheelColliders lays them out for two front and two rear wheels.
        Vector3 frontAxleCenter = (this.m_aWheels[0].wheelColliderTransform.position + this.m_aWheels[1].wheelColliderTransform.position) * 0.5f;
        Vector3 rearAxleCenter = (this.m_aWheels[2].wheelColliderTransform.position + this.m_aWheels[3].wheelColliderTransform.position) * 0.5f;
        Vector3 sidePush = -speed * this.m_transform.right * steer * this.m_driftInfo.m_driftRotationCoef * Time.smoothDeltaTime;
        float driftAngleMargin = this.m_driftInfo.m_maxDriftAngle - Mathf.Abs(this.m_driftInfo.m_currentDriftAngle);
        // The push shrinks as the drift angle approaches its maximum. Example: with a maximum of
        // 40 and a current angle of 30, the factor is 10/40 = 0.25. Past the maximum the factor
        // turns negative and the push reverses.
        sidePush *= driftAngleMargin / this.m_driftInfo.m_maxDriftAngle;
        // The full push at the rear and a quarter of it in the opposite direction at the front
        // together produce a yaw turn around the car.
        this.m_rigidBody.AddForceAtPosition(-sidePush * 0.25f, frontAxleCenter, ForceMode.VelocityChange);
        this.m_rigidBody.AddForceAtPosition(sidePush, rearAxleCenter, ForceMode.VelocityChange);
        Vector3 forwardForce = this.m_transform.forward * speed * this.m_driftInfo.m_longitudinalForceCoef;
        this.m_rigidBody.AddForce(forwardForce * Time.smoothDeltaTime, ForceMode.Force);
    }

    private void UpdateWheelGraphics(Vector3 v3RelativeVelocity, float deltaTime)
    {
        WheelHit wheelHit = default(WheelHit);
        int wheelIndex = 0;
        float steerAngleMultiplier = 1f;
        if (this.m_vehicleCommand.isBraking && !this.m_vehicleCommand.isMovingBack)
        {
            // ApplySteering multiplies the collider angle by m_turnMuliplier while braking
            // forward. Dividing by it here shows the wheel meshes at the unscaled steer angle.
            steerAngleMultiplier /= this.m_brakeInfo.m_turnMuliplier;
        }
        foreach (CEWheel wheel in this.m_aWheels)
        {
            Transform wheelColliderTransform = wheel.wheelColliderTransform;
            bool isGrounded = wheel.wheelCollider.GetGroundHit(out wheelHit);
            if (isGrounded)
            {
                // The mesh sits one radius above the contact point, measured along the collider's
                // up axis, so it follows suspension compression.
                wheel.wheelGraphicTransform.localPosition = wheelColliderTransform.up * (wheel.wheelCollider.radius + wheelColliderTransform.InverseTransformPoint(wheelHit.point).y);
            }
            else
            {
                // In the air, the mesh hangs at full suspension extension.
                wheel.wheelGraphicTransform.localPosition = -wheelColliderTransform.up * this.m_suspensionInfo.m_suspensionRange;
            }
            if (wheel.isSteerWheel)
            {
                Vector3 localEulerAngles = wheel.wheelGraphicTransformParent.localEulerAngles;
                localEulerAngles.y = wheel.wheelCollider.steerAngle * steerAngleMultiplier;
                wheel.wheelGraphicTransformParent.localEulerAngles = localEulerAngles;
            }
            // rpm times 6 gives degrees per second, since 1 rpm is 360 degrees per 60 seconds. At
            // 100 rpm and a 0.02 s frame, the tire turns 12 degrees.
            wheel.tireGraphicTransform.Rotate(wheel.wheelCollider.rpm * 6f * deltaTime, 0f, 0f);
            if (this.m_isDisplayingEffects)
            {
                this.UpdateSkidmarks(wheel, wheelIndex, isGrounded, wheelHit, v3RelativeVelocity);
            }
            wheelIndex++;
        }
    }

    private void UpdateSkidmarks(CEWheel currentWheel, int wheelIndex, bool isGrounded, WheelHit wheelHit, Vector3 v3RelativeVelocity)
    {
        float deltaTime = Time.deltaTime;
        WheelCollider wheelCollider = currentWheel.wheelCollider;
        if (isGrounded)
        {
            currentWheel.lastGroundNormal = wheelHit.normal;
            currentWheel.wheelVelocity = this.m_rigidBody.GetPointVelocity(wheelHit.point);
            currentWheel.groundSpeed = currentWheel.wheelGraphicTransform.InverseTransformDirection(currentWheel.wheelVelocity);
            if (this.m_skidmarks != null)
            {
                currentWheel.lastEmitDuration += deltaTime;
                // While a skid mark chain is running, new marks are added at most every 0.025 s.
                // Frame time builds up here until that interval has passed.
                if (this.m_aSkidmarkTime[wheelIndex] < 0.025f && currentWheel.lastSkidmark != -1)
                {
                    this.m_aSkidmarkTime[wheelIndex] += deltaTime;
                    currentWheel.skidmarkSmoke.loop = true;
                }
                else
                {
                    // The time that has built up is used to push the mark ahead by velocity times
                    // elapsed time, so it keeps up with the car between sparse additions.
                    float elapsedTime = (this.m_aSkidmarkTime[wheelIndex] != 0f) ? this.m_aSkidmarkTime[wheelIndex] : deltaTime;
                    this.m_aSkidmarkTime[wheelIndex] = 0f;
                    // Brake skid counts only for drive wheels while braking forward, at 0.3 times
                    // the contact point's speed. For example, 10 m/s gives 3.
                    float brakeSkid = (!this.m_vehicleCommand.isBraking || !currentWheel.isDriveWheel || this.m_vehicleCommand.isMovingBack) ? 0f : (currentWheel.wheelVelocity.magnitude * 0.3f);
                    float speedRatio = v3RelativeVelocity.z / this.m_gearsInfo.m_topSpeed;
                    speedRatio *= speedRatio;
                    // The steer skid is the absolute steer times the squared ratio of forward
                    // speed to top speed, minus 0.7. With a full steer of 1, it passes 0.5 only
                    // when the ratio squared exceeds 1.2, for example 1.21 - 0.7 = 0.51 at 1.1
                    // times top speed.
                    float steerSkid = Mathf.Abs(this.m_vehicleCommand.steer) * speedRatio - 0.7f;
                    // The steer skid is weighted by how loaded the wheel is relative to its
                    // spring, clamped to 0..1. The brake skid is not weighted.
                    float skidStrength = Mathf.Max(steerSkid * Mathf.Clamp01(wheelHit.force / wheelCollider.suspensionSpring.spring), brakeSkid);
                    float minSmokeStrength = 0.6f;
                    if (steerSkid > 0.5f || brakeSkid > 0.1f)
                    {
                        if (currentWheel.lastSkidmark != -1)
                        {
                            if (skidStrength > minSmokeStrength)
                            {
                                // When braking below 10 m/s forward, the smoke stops looping and
                                // dies out.
                                if (v3RelativeVelocity.z < 10f && brakeSkid != 0f)
                                {
                                    currentWheel.skidmarkSmoke.loop = false;
                                }
                                else
                                {
                                    // Mathf.Lerp clamps t. Smoke speed therefore ramps from the
                                    // min to the max particle speed as z goes from
                                    // minSpeedToSmokeSpeed to twice that value, and the speeds are
                                    // negated.
                                    float startSpeed = Mathf.Lerp(-this.m_carFxInfo.minSmokeParticlesSpeed, -this.m_carFxInfo.maxSmokeParticlesSpeed, (v3RelativeVelocity.z - this.m_carFxInfo.minSpeedToSmokeSpeed) / this.m_carFxInfo.minSpeedToSmokeSpeed);
                                    currentWheel.skidmarkSmoke.startSpeed = startSpeed;
                                    currentWheel.skidmarkSmoke.startSize = Mathf.Lerp(this.m_carFxInfo.minSmokeSize, this.m_carFxInfo.maxSmokeSize, skidStrength - minSmokeStrength);
                                    if (!currentWheel.skidmarkSmoke.isPlaying)
                                    {
                                        currentWheel.skidmarkSmoke.loop = true;
                                        currentWheel.skidmarkSmoke.Play();
                                    }
                                }
                            }
                        }
                        else
                        {
                            // A new skid with no chain yet starts smoke only above 10 m/s. A chain
                            // already running can keep smoking at any speed that passes the other
                            // checks.
                            if (v3RelativeVelocity.z < 10f && brakeSkid != 0f)
                            {
                                currentWheel.skidmarkSmoke.loop = false;
                            }
                            else
                            {
                                if (skidStrength > minSmokeStrength && v3RelativeVelocity.z > 10f)
                                {
                                    float startSpeed = Mathf.Lerp(-this.m_carFxInfo.minSmokeParticlesSpeed, -this.m_carFxInfo.maxSmokeParticlesSpeed, (v3RelativeVelocity.z - this.m_carFxInfo.minSpeedToSmokeSpeed) / this.m_carFxInfo.minSpeedToSmokeSpeed);
                                    currentWheel.skidmarkSmoke.startSpeed = startSpeed;
                                    currentWheel.skidmarkSmoke.startSize = Mathf.Lerp(this.m_carFxInfo.minSmokeSize, this.m_carFxInfo.maxSmokeSize, skidStrength - minSmokeStrength);
                                    currentWheel.skidmarkSmoke.loop = true;
                                    currentWheel.skidmarkSmoke.Play();
                                }
                            }
                        }
                        currentWheel.lastEmitDuration = 0f;
                        // AddSkidMark receives the previous mark index so the marks link into one
                        // strip. The returned index becomes the chain to continue next time.
                        currentWheel.lastSkidmark = this.m_skidmarks.AddSkidMark(wheelHit.point + this.m_rigidBody.velocity * elapsedTime, wheelHit.normal, (steerSkid + brakeSkid) * Mathf.Clamp01(wheelHit.force / wheelCollider.suspensionSpring.spring), currentWheel.lastSkidmark);
                        this.m_carSoundManager.Skid(true, Mathf.Clamp01(Mathf.Max(steerSkid, brakeSkid)));
                    }
                    else
                    {
                        currentWheel.lastSkidmark = -1;
                        // The smoke loop is turned off only after at least 0.1 s without emitting.
                        // This stops brief gaps from cutting the smoke.
                        if (currentWheel.skidmarkSmoke.isPlaying && currentWheel.lastEmitDuration > 0.1f)
                        {
                            currentWheel.skidmarkSmoke.loop = false;
                            this.m_carSoundManager.Skid(false, 0f);
                        }
                        // Setting lastSkidmark to -1 ends the strip, so the next skid starts a new
                        // one.
                        currentWheel.consecutiveSkidmarkRequest = 0;
                    }
                }
            }
        }
        else if (this.m_skidmarks != null && this.m_isDisplayingEffects)
        {
            currentWheel.lastSkidmark = -1;
            this.m_carSoundManager.Skid(false, 0f);
        }
    }

    private void CalculateEnginePower(Vector3 v3RelativeVelocity)
    {
        if (this.m_vehicleCommand.isMovingBack)
        {
            // Reverse uses gear 0's max speed as its limit. Past that speed backwards, the motor
            // torque is cut.
            if (v3RelativeVelocity.z < -this.m_gearsInfo.m_gears[0].maxGearSpeed)
            {
                this.m_currentMotorTorque = 0f;
            }
            else
            {
                this.m_currentMotorTorque = this.m_gearsInfo.m_reverseForce;
            }
        }
        else
        {
            // Braking normally cuts the throttle, but not while drifting, so the engine keeps
            // pushing through the slide.
            if (!this.m_vehicleCommand.isBraking || this.m_isDrifting)
            {
                if (this.m_iCurrentGear > 0)
                {
                    // The top gear stops giving torque once forward speed exceeds m_topSpeed.
                    if (this.m_iCurrentGear == this.m_gearsInfo.m_gearsNumber - 1 && v3RelativeVelocity.z > this.m_gearsInfo.m_topSpeed)
                    {
                        this.m_currentMotorTorque = 0f;
                    }
                    else
                    {
                        float previousGearMaxSpeed = this.m_gearsInfo.m_gears[this.m_iCurrentGear - 1].maxGearSpeed;
                        float gearSpeedRange = this.m_gearsInfo.m_gears[this.m_iCurrentGear].maxGearSpeed - previousGearMaxSpeed;
                        // Progress through the gear starts at a fraction of the previous gear's
                        // max speed. Example: previous max 20, current max 40, fraction 0.8 and z
                        // = 26 give (26 - 16) / 20 = 0.5 on the torque curve.
                        float gearProgress = Mathf.Clamp01((v3RelativeVelocity.z - previousGearMaxSpeed * this.m_gearsInfo.m_maxSpeedPercentNextGear) / gearSpeedRange);
                        this.m_currentMotorTorque = this.m_gearsInfo.m_gears[this.m_iCurrentGear].torque.Evaluate(gearProgress) * this.m_gearsInfo.m_accelerationMultiplier * this.m_gearsInfo.m_gears[this.m_iCurrentGear].torqueMultiplier;
                    }
                }
                else
                {
                    if (this.m_iCurrentGear == 0)
                    {
                        // From a standstill, gear 1's torque curve is read with a progress no
                        // lower than m_accelerationAtStart, so the car pulls away even at zero
                        // speed. Gear 0's torqueMultiplier is applied.
                        float startProgress = v3RelativeVelocity.z / this.m_gearsInfo.m_gears[1].maxGearSpeed;
                        this.m_currentMotorTorque = this.m_gearsInfo.m_gears[1].torque.Evaluate(Mathf.Max(startProgress, this.m_gearsInfo.m_accelerationAtStart)) * this.m_gearsInfo.m_accelerationMultiplier * this.m_gearsInfo.m_gears[this.m_iCurrentGear].torqueMultiplier;
                    }
                    else
                    {
                        if (this.m_iCurrentGear < 0)
                        {
                            this.m_currentMotorTorque = 0f;
                        }
                    }
                }
            }
            else
            {
                this.m_currentMotorTorque = 0f;
            }
            // Drift torque scaling applies only beyond 20% of the max drift angle, on either side
            // of the angle.
            if (this.m_isDrifting && Mathf.Abs(this.m_driftInfo.m_currentDriftAngle) > this.m_driftInfo.m_maxDriftAngle * 0.2f)
            {
                this.m_currentMotorTorque *= this.m_driftInfo.m_driftMotorForceMultiplier;
            }
        }
    }

    private void CalculateState()
    {
        int groundedWheels = 0;
        foreach (CEWheel wheel in this.m_aWheels)
        {
            if (wheel.wheelCollider.isGrounded)
            {
                groundedWheels++;
            }
        }
        // A single wheel off the ground counts as airborne.
        if (groundedWheels == this.m_aWheels.Length)
        {
            this.m_isOnTheGround = true;
            if (this.m_airTime >= 0f)
            {
                // m_airTime holds the Time.time when the car left the ground and is -1 while all
                // wheels are down. It is set only on the first airborne step.
                this.m_airTime = -1f;
            }
        }
        else
        {
            this.m_isOnTheGround = false;
            if (this.m_airTime < 0f)
            {
                this.m_airTime = Time.time;
            }
        }
    }

    private void ApplyThrottle(Vector3 v3RelativeVelocity, float fixedDeltaTime)
    {
        if (this.m_fieldType != null)
        {
            // The field handicap is applied in place to the torque that CalculateEnginePower
            // computed this step.
            this.m_currentMotorTorque = this.m_fieldType.throttleHandicap * this.m_currentMotorTorque;
        }
        foreach (CEWheel wheel in this.m_aWheels)
        {
            if (wheel.isDriveWheel)
            {
                wheel.wheelCollider.motorTorque = this.m_currentMotorTorque;
            }
        }
    }

    private void ApplySteering(Vector3 v3RelativeVelocity, float fixedDeltaTime)
    {
        float steerHandicap = 1f;
        if (this.m_fieldType != null)
        {
            steerHandicap = this.m_fieldType.steerHandicap;
        }
        // The maximum steer angle comes from total speed, not just forward speed.
        float maxSteerAngle = this.EvaluateSpeedToTurn(this.m_rigidBody.velocity.magnitude);
        // Braking while moving forward scales the steering by m_turnMuliplier. UpdateWheelGraphics
        // undoes this scaling for the wheel meshes.
        float steerMultiplier = (!this.m_vehicleCommand.isBraking || this.m_vehicleCommand.isMovingBack) ? 1f : this.m_brakeInfo.m_turnMuliplier;
        if (this.m_isDrifting)
        {
            steerMultiplier *= this.m_driftInfo.m_steerAngleMultiplier;
        }
        foreach (CEWheel wheel in this.m_aWheels)
        {
            if (wheel.isSteerWheel)
            {
                wheel.wheelCollider.steerAngle = this.m_vehicleCommand.steer * maxSteerAngle * steerMultiplier * steerHandicap;
            }
        }
    }

    public override bool IsWheelGrounded(int wheelIdx)
    {
        // The index follows the layout of m_aWheels: front wheels first, then rear wheels.
        return this.m_aWheels[wheelIdx].wheelCollider.isGrounded;
    }
}
