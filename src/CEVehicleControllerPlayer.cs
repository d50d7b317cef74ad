/*
 * Turns the player's input each frame into the vehicle command's throttle, steer and brake fields.
 * It reads buttons, device tilt or an on-screen stick, depending on the input type from
 * CEOptionsManager. Throttle stays at 1 unless braking. In the button and tilt modes, holding a
 * turn long enough at high speed brakes to start a drift, and in the button modes turning again
 * shortly after a drift resumes it at once. A forced brake from the base class overrides all
 * input. The turbo button only works once EnableTurbo has waited 10 seconds after initialization.
 */
using UnityEngine;
using System.Collections;

public class CEVehicleControllerPlayer : CEIVehicleController
{
    /// <summary>
    /// Speed classes come from the last forward velocity: 3 or less (including reversing), above 3
    /// and below 20, and 20 or more.
    /// </summary>
    public enum CarState { IMMOBILE_OR_BACK, LOW_SPEED , HIGH_SPEED}

    /// <summary>
    /// Dead zone for tilt input only; stick input is not filtered by it.
    /// </summary>
    public const float C_STICK_DEADZONE = 0.1f;

    [SerializeField] bool m_driftAutomatically = true;

    /// <summary>
    /// -1 means no turn is held. Otherwise it holds the time the turn began, or 0 when a re-drift
    /// makes the delay count as already passed.
    /// </summary>
    float m_steerTimeBegin = -1;
    [SerializeField] float m_steerTimeBeforeDrift = 0.4f;

    [SerializeField] float m_timeToReDrift = 0.2f;
    /// <summary>
    /// Starts at -10 so that the re-drift window cannot match before a real drift has ended.
    /// </summary>
    float m_driftStopTime = -10f;

    /// <summary>
    /// Multiplier for tilt steering, read from the options at init.
    /// </summary>
    float m_gyroSensibility = 1;

    AnalogicStick m_stick = null;

    /// <summary>
    /// 0 is tilt, 1 is stick, 2 is button set 2, 3, 4 and 5 are button set 3.
    /// </summary>
    int m_usedInputsType = 0;

    bool m_canUseTurbo = false;

    /// <summary>
    /// Seeded with the current reading so that the tilt filter does not start from zero.
    /// </summary>
    Vector3 m_smoothedAcceleration = new Vector3();

    [SerializeField] Color m_defaultButtonColor = Color.white;

    public override void InitializeComponent()
    {
        m_vehicleBehaviour = GetComponent<CEIVehicleBehaviour>();
        m_vehicleCommand = m_vehicleBehaviour.CarCommand;

        if( m_vehicleCommand != null )
            m_vehicleCommand.throttle = 1;

        CEOptionsManager optionsManager = Singleton<CEOptionsManager>.Instance;
        if( optionsManager != null )
        {
            m_gyroSensibility = optionsManager.GetGyroSensibility();
            m_usedInputsType = CEOptionsManager.GetInputType();
        }

        m_smoothedAcceleration = Input.acceleration;
        m_stick = Singleton<CEGameButtonsManager>.Instance.Stick;
        if( Singleton<CEGameButtonsManager>.Instance.TurboButton != null )
            {
            Singleton<CEGameButtonsManager>.Instance.TurboButton.SetColor( Color.grey );
            StartCoroutine( EnableTurbo() );
            }
    }

    void OnDestroy()
    {
        m_vehicleCommand = null;
        m_vehicleBehaviour = null;
        m_stick = null;
    }

    System.Collections.IEnumerator EnableTurbo()
    {
        // Counts from initialization, not from the race start.
        yield return new WaitForSeconds( 10 );
        m_canUseTurbo = true;
        Singleton<CEGameButtonsManager>.Instance.TurboButton.SetColor( Color.white );
    }

    void Update ()
    {
        UpdateFromInputs();
    }

    void UpdateFromInputs()
    {
        //If it has no command take it in vehicle
        if( m_vehicleCommand == null )
            m_vehicleCommand = m_vehicleBehaviour.CarCommand;

        // A forced brake zeroes throttle and steer and skips all input, including turbo.
        if( m_forceBrake )
        {
            m_vehicleCommand.throttle = 0;
            m_vehicleCommand.isBraking = true;
            m_vehicleCommand.isMovingBack = false;
            m_vehicleCommand.steer = 0;
            return;
        }

        // Default before any mode is handled; with no buttons manager nothing else is set.
        m_vehicleCommand.throttle = 1;
        CEGameButtonsManager buttonsManager = Singleton<CEGameButtonsManager>.Instance;

        if( buttonsManager != null )
        {
            if( m_usedInputsType == (int)CEOptionsManager.InputTypes.BUTTONS_3 )
            {
                m_vehicleCommand.throttle = 1;

                // Clicks are read once per frame and used by all the checks below.
                bool left2 = buttonsManager.LeftButton2.IsClicked();
                bool right2 = buttonsManager.RightButton2.IsClicked();

                bool brakeForDrift = false;
                float lastSpeed = m_vehicleBehaviour.GetLastRelativeVelocity();
                CarState carState = CarState.HIGH_SPEED;
                // Speed 15 gives LOW_SPEED, 2 or -5 gives IMMOBILE_OR_BACK, and 20 or more stays
                // HIGH_SPEED. The turn buttons turn red when the car is nearly stopped.
                if( lastSpeed < 20 && lastSpeed > 3 )
                    {
                    carState = CarState.LOW_SPEED;
                    buttonsManager.LeftButton2.SetColor( m_defaultButtonColor );
                    buttonsManager.RightButton2.SetColor( m_defaultButtonColor );
                    }
                else if( lastSpeed <= 3 )
                    {
                    carState = CarState.IMMOBILE_OR_BACK;
                    buttonsManager.LeftButton2.SetColor( Color.red );
                    buttonsManager.RightButton2.SetColor( Color.red );
                    }
                else
                    {
                    buttonsManager.LeftButton2.SetColor( m_defaultButtonColor );
                    buttonsManager.RightButton2.SetColor( m_defaultButtonColor );
                    }

                // Both buttons held: steering is centred. When the command is not moving back, any
                // current turn timing ends and m_driftStopTime is reset, so no re-drift window
                // opens. When it is moving back, the car brakes.
                if( left2 && right2 )
                {
                    m_vehicleCommand.steer = 0;
                    if( !m_vehicleCommand.isMovingBack )
                        {
                        if( m_steerTimeBegin >= 0 )
                        {
                            m_steerTimeBegin = -1;
                            m_driftStopTime = -10;
                        }
                        }
                        else
                        {
                            m_vehicleCommand.isBraking = true;
                            m_vehicleCommand.throttle = 0;
                            // Marked as a drift brake so that the auto-drift reset below leaves
                            // isBraking on.
                            if( m_driftAutomatically )
                                brakeForDrift = true;
                        }
                }
                else if( left2 )
                {
                    if( m_steerTimeBegin < 0 )
                    {
                        m_steerTimeBegin = Time.time;
                    }

                    // Steering again within m_timeToReDrift of the last drift ends sets
                    // m_steerTimeBegin to 0, so the drift delay counts as already passed and the
                    // drift starts again at once.
                    if( Time.time - m_driftStopTime < m_timeToReDrift )
                    {
                        m_steerTimeBegin = 0;
                    }

                    // Reads as (held past the delay and HIGH_SPEED and auto-drift) or
                    // IMMOBILE_OR_BACK, so near standstill a single turn button always brakes.
                    // E.g. a turn begun at 5.0 and checked at 5.5, with delay 0.4 and speed 30,
                    // brakes; at speed 10 it never does.
                    if( (Time.time - m_steerTimeBegin > m_steerTimeBeforeDrift && carState == CarState.HIGH_SPEED && m_driftAutomatically || carState == CarState.IMMOBILE_OR_BACK ) )
                    {
                            m_vehicleCommand.isBraking = true;
                            m_vehicleCommand.throttle = 0;
                            brakeForDrift = true;
                    }

                    m_vehicleCommand.steer = -1;
                }
                else if( right2 )
                {
                    if( m_steerTimeBegin < 0 )
                    {
                        m_steerTimeBegin = Time.time;
                    }

                    if( Time.time - m_driftStopTime < m_timeToReDrift )
                    {
                        m_steerTimeBegin = 0;
                    }

                    if( (Time.time - m_steerTimeBegin > m_steerTimeBeforeDrift && carState == CarState.HIGH_SPEED && m_driftAutomatically || carState == CarState.IMMOBILE_OR_BACK) )
                    {
                            m_vehicleCommand.isBraking = true;
                            m_vehicleCommand.throttle = 0;
                            brakeForDrift = true;
                    }

                    m_vehicleCommand.steer = 1;
                }
                else
                {
                    // On release, a turn held past the drift delay records its end time. Pressing
                    // a turn button again within m_timeToReDrift then drifts at once: released at
                    // 8.0 and pressed at 8.1 gives 0.1 < 0.2, so m_steerTimeBegin becomes 0.
                    if( m_steerTimeBegin >= 0 )
                    {
                        if( Time.time - m_steerTimeBegin > m_steerTimeBeforeDrift )
                        {
                            m_driftStopTime = Time.time;
                        }
                        m_steerTimeBegin = -1;
                    }
                    m_vehicleCommand.steer = 0;
                }

                // With auto-drift, braking stays on only in frames where a drift brake was chosen.
                if( m_driftAutomatically && !brakeForDrift )
                    m_vehicleCommand.isBraking = false;


                // In manual mode the brake button alone sets isBraking, overriding the steering
                // branches, though any throttle of 0 they set stays.
                if( !m_driftAutomatically )
                {
                    if( buttonsManager.BrakeButton.IsClicked() )
                    {
                        m_vehicleCommand.throttle = 0;
                        m_vehicleCommand.isBraking = true;
                    }
                    else
                    {
                        m_vehicleCommand.isBraking = false;
                    }
                }
            }
            else if( m_usedInputsType == (int)CEOptionsManager.InputTypes.BUTTONS_3_RIGHT || m_usedInputsType == (int)CEOptionsManager.InputTypes.BUTTONS_3_LEFT || m_usedInputsType == (int)CEOptionsManager.InputTypes.BUTTONS )
            {
                // Same rules as the button set above, applied to the third button set for these
                // three input types.
                m_vehicleCommand.throttle = 1;

                bool left3 = buttonsManager.LeftButton3.IsClicked();
                bool right3 = buttonsManager.RightButton3.IsClicked();

                bool brakeForDrift = false;
                float lastSpeed = m_vehicleBehaviour.GetLastRelativeVelocity();
                CarState carState = CarState.HIGH_SPEED;
                if( lastSpeed < 20 && lastSpeed > 3 )
                {
                    carState = CarState.LOW_SPEED;
                    buttonsManager.LeftButton3.SetColor( m_defaultButtonColor );
                    buttonsManager.RightButton3.SetColor( m_defaultButtonColor );
                }
                else if( lastSpeed <= 3 )
                {
                    carState = CarState.IMMOBILE_OR_BACK;
                    buttonsManager.LeftButton3.SetColor( Color.red );
                    buttonsManager.RightButton3.SetColor( Color.red );
                }
                else
                {
                    buttonsManager.LeftButton3.SetColor( m_defaultButtonColor );
                    buttonsManager.RightButton3.SetColor( m_defaultButtonColor );
                }

                if( left3 && right3 )
                {
                    m_vehicleCommand.steer = 0;
                    if( !m_vehicleCommand.isMovingBack )
                        {
                        if( m_steerTimeBegin >= 0 )
                        {
                            m_steerTimeBegin = -1;
                            m_driftStopTime = -10;
                        }
                        }
                        else
                        {
                            m_vehicleCommand.isBraking = true;
                            m_vehicleCommand.throttle = 0;
                            if( m_driftAutomatically )
                                brakeForDrift = true;
                        }
                }
                else if( left3 )
                {
                    if( m_steerTimeBegin < 0 )
                    {
                        m_steerTimeBegin = Time.time;
                    }

                    if( Time.time - m_driftStopTime < m_timeToReDrift )
                    {
                        m_steerTimeBegin = 0;
                    }

                    if( (Time.time - m_steerTimeBegin > m_steerTimeBeforeDrift && carState == CarState.HIGH_SPEED && m_driftAutomatically || carState == CarState.IMMOBILE_OR_BACK ) )
                    {
                            m_vehicleCommand.isBraking = true;
                            m_vehicleCommand.throttle = 0;
                            brakeForDrift = true;
                    }

                    m_vehicleCommand.steer = -1;
                }
                else if( right3 )
                {
                    if( m_steerTimeBegin < 0 )
                    {
                        m_steerTimeBegin = Time.time;
                    }

                    if( Time.time - m_driftStopTime < m_timeToReDrift )
                    {
                        m_steerTimeBegin = 0;
                    }

                    if( (Time.time - m_steerTimeBegin > m_steerTimeBeforeDrift && carState == CarState.HIGH_SPEED && m_driftAutomatically || carState == CarState.IMMOBILE_OR_BACK) )
                    {
                            m_vehicleCommand.isBraking = true;
                            m_vehicleCommand.throttle = 0;
                            brakeForDrift = true;
                    }

                    m_vehicleCommand.steer = 1;
                }
                else
                {
                    if( m_steerTimeBegin >= 0 )
                    {
                        if( Time.time - m_steerTimeBegin > m_steerTimeBeforeDrift)
                        {
                            m_driftStopTime = Time.time;
                        }
                        m_steerTimeBegin = -1;
                    }
                    m_vehicleCommand.steer = 0;
                }

                if( m_driftAutomatically && !brakeForDrift )
                    m_vehicleCommand.isBraking = false;

                if( !m_driftAutomatically )
                {
                    if( buttonsManager.BrakeButton.IsClicked() )
                    {
                        m_vehicleCommand.throttle = 0;
                        m_vehicleCommand.isBraking = true;
                    }
                    else
                    {
                        m_vehicleCommand.isBraking = false;
                    }
                }
            }
            else if( m_usedInputsType == (int)CEOptionsManager.InputTypes.GYRO )
            {
                m_vehicleCommand.throttle = 1;

                // https://docs.unity3d.com/ScriptReference/Input-acceleration.html 
                // put in update makes it use all movement of the player in one frame 
                // So we reduce gyro input by implementing this low-pass filter
                m_smoothedAcceleration = Vector3.Lerp( m_smoothedAcceleration, Input.acceleration, 0.5f );

                float value = m_smoothedAcceleration.x;

                // Readings within 0.1 of zero steer nothing.
                if( Mathf.Abs( value ) < C_STICK_DEADZONE )
                    value = 0;

                float tiltPastDeadZone = value - Mathf.Sign( value ) * C_STICK_DEADZONE;
                // The reading is multiplied by its distance past the dead zone and by the
                // sensitivity. With sensitivity 1, 0.6 gives 0.6 × 0.5 = 0.3 and 1.2 gives 1.2 ×
                // 1.1 = 1.32.
                value *= Mathf.Abs( tiltPastDeadZone ) * m_gyroSensibility;

                bool brakeForDrift = false;
                float lastSpeed = m_vehicleBehaviour.GetLastRelativeVelocity();
                CarState carState = CarState.HIGH_SPEED;
                if( lastSpeed < 20 && lastSpeed > 3 )
                {
                    carState = CarState.LOW_SPEED;
                } else if( lastSpeed <= 3 )
                {
                    carState = CarState.IMMOBILE_OR_BACK;
                }

                // Only full lock (1 or more before clamping) counts as a held turn. Tilt mode does
                // not use the re-drift window, and near standstill does not brake here.
                if( Mathf.Abs( value ) >= 1.0f )
                {
                    if( m_steerTimeBegin < 0 )
                    {
                        m_steerTimeBegin = Time.time;
                    }

                    if( (Time.time - m_steerTimeBegin > m_steerTimeBeforeDrift && carState == CarState.HIGH_SPEED && m_driftAutomatically) )
                    {
                        m_vehicleCommand.isBraking = true;
                        m_vehicleCommand.throttle = 0;
                        brakeForDrift = true;
                    }
                }
                else
                {
                    if( m_steerTimeBegin >= 0 )
                    {
                        if( Time.time - m_steerTimeBegin > m_steerTimeBeforeDrift )
                        {
                            m_driftStopTime = Time.time;
                        }
                        m_steerTimeBegin = -1;
                    }
                    m_vehicleCommand.steer = 0;
                }


                // The clamp sets steer in every case, so the 1.32 above becomes 1.
                m_vehicleCommand.steer = Mathf.Clamp( value, -1, 1);

                // The brake button wins over the drift logic. In manual mode, without the brake
                // button, isBraking keeps its earlier value.
                if( buttonsManager.BrakeButton.IsClicked() )
                {
                    m_vehicleCommand.throttle = 0;
                    m_vehicleCommand.isBraking = true;
                }
                else if( m_driftAutomatically && !brakeForDrift )
                {
                    m_vehicleCommand.isBraking = false;
                }
            }

            // Checked after the other modes; the stick branch sets the whole command itself.
            if( m_usedInputsType == (int)CEOptionsManager.InputTypes.STICK )
            {
                InitCarCommandFromStick();
            }

            EZGuiInputZone turbo = buttonsManager.TurboButton;
            // Called every frame the button reads as clicked. Whether a turbo starts is left to
            // TryActivateTurbo, and only a success is reported.
            if( m_canUseTurbo && turbo != null && turbo.IsClicked() )
            {
                if( m_vehicleBehaviour.TryActivateTurbo() )
                {
                    Singleton<CETrackManager>.Instance.OnTurboUsed();
                }
            }
        }
    }

    void InitCarCommandFromStick()
    {
        m_vehicleCommand.throttle = 1;

        // Any downward stick brakes with no throttle. Steer takes the stick's x unchanged, with no
        // dead zone.
        if( m_stick.m_stickPosition.y < 0 )
        {
            m_vehicleCommand.throttle = 0;
            m_vehicleCommand.isBraking = true;
        }
        else
            m_vehicleCommand.isBraking = false;

       m_vehicleCommand.steer = m_stick.m_stickPosition.x;
    }

    public override void OnRespawn()
    {
    }

    public void OnInputTypeChanged()
    {
        // Only the stored type changes; button colours and timing state are kept.
        m_usedInputsType = CEOptionsManager.GetInputType();
    }
}
