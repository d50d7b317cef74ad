/*
 * Acts as the hub of one race car. It finds its behaviour and controller, tracks lap and
 * checkpoint progress, and passes speed, gear, material and sound requests on to the component
 * that owns them. After initialization a coroutine checks every 0.2 seconds whether the car has
 * been airborne longer than C_REPOP_TIME, and if so asks CETrackManager to respawn it. Laps
 * advance only after CanIncreaseLap arms TryIncreaseLap. A respawn lifts the rigidbody constraints
 * until the car lands again.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CEVehicle : FlashReadyMonoBehaviour
{
    /// <summary>
    /// Seconds of air time after which a respawn is requested.
    /// </summary>
    public const float C_REPOP_TIME = 3.0f;

    /// <summary>
    /// Shared by all cars. It must be above zero before GetDistanceToNextCheckpoint runs, because
    /// integer modulo by zero throws.
    /// </summary>
    public static int s_checkpointsCnt = 0;

    [SerializeField] CEIVehicleBehaviour		m_behaviour	        = null;
    [SerializeField] CEIVehicleController		m_carController	    = null;
    [SerializeField] CEMaterialLoader			m_materialLoader    = null;
    [SerializeField] CEVehicleSoundFxManager	m_soundFxManager    = null;	

    public CECheckpointsContainer.RunTimeCheckpoint m_currentCheckpoint = null;
    public GeometryInfo m_geometryInfo = null;

    Transform   m_transform         = null;
    Rigidbody   m_rigidbody         = null;

    public int   m_currentLap               = 0;

    public float m_sqrDistanceToCheckpoint  = 0.0f;
    public int   m_currentRacePosition      = 0;

    bool m_canIncreaseLap = false;

    bool m_isPlayer = false;

    public bool m_isInWrongWay = false;

    

    public override void InitializeComponent()
    {
        if( m_behaviour == null )
            m_behaviour = GetComponent<CEIVehicleBehaviour>();

        if( m_carController == null )
            m_carController = GetComponent<CEIVehicleController>();

        m_isPlayer = m_carController is CEVehicleControllerPlayer;

        m_rigidbody = GetComponent<Rigidbody>();

        m_transform = transform;

        m_currentCheckpoint = Singleton<CECheckpointsContainer>.Instance.GetFirstCheckpoint();
        m_currentLap        = 0;

        StartCoroutine( UpdateRoutine() );
    }

    void OnDestroy()
    {
        m_behaviour = null;
        m_carController = null;
        m_currentCheckpoint = null;

        m_transform = null;
        m_rigidbody = null;

        m_materialLoader = null;
        m_soundFxManager = null;

        m_geometryInfo = null;

        StopAllCoroutines();

    }

    System.Collections.IEnumerator UpdateRoutine()
    {
        while( true )
        {
            CheckIfRespawnNeeded();

            yield return new WaitForSeconds( 0.2f );
        }
    }

    public void SetDrivingState( CEIVehicleBehaviour.DrivingState drivingState, bool brake = false )
    {
        m_behaviour.SetDrivingState( drivingState );
        // Passing false does not clear a forced brake set earlier.
        if( brake )
        {
            m_carController.ForceBrake( true );
        }
    }
 
    public Vector3 GetPosition()
    {
        return m_transform.localPosition;
    }

    public void TryIncreaseLap()
    {
        // One lap per arming: the flag is cleared here, so a second call before CanIncreaseLap
        // does nothing.
        if( m_canIncreaseLap )
        {
            m_currentLap++;
            m_canIncreaseLap = false;
            // Progress restarts at CETrackManager's first checkpoint, while initialization takes
            // it from CECheckpointsContainer.
            m_currentCheckpoint = Singleton<CETrackManager>.Instance.GetFirstCheckpoint();

            if( m_isPlayer )
                Singleton<CETrackManager>.Instance.OnPlayerLapIncreased( this );
        } 
    }
        
    public void CanIncreaseLap()
    {
        m_canIncreaseLap = true;
    }

    

    public void BeginRace()
    {
        m_behaviour.SetDrivingState( CEIVehicleBehaviour.DrivingState.DRIVE );
        m_currentLap = 0;
        m_carController.BeginRace();
    }
    
    public Vector3 GetLocalVelocity()
    {
        return m_transform.InverseTransformDirection( m_rigidbody.velocity );
    }

    public float GetLastLocalVelocity()
    {
        // Returns the forward (z) component of the relative velocity stored by the behaviour, not
        // a fresh reading.
        return m_behaviour.m_lastRelativeVelocity.z;
    }
    
    public Vector3 GetForwardDirection()
    {
        return m_transform.forward;
    }

    public Vector3 GetRightDirection()
    {
        return m_transform.right;
    }

    public float GetTopSpeed()
    {
        return m_behaviour.GetTopSpeed();
    }

    public float GetThrottle()
    {
        return m_behaviour.GetThrottle();
    }

    public int GetCurrentGear()
    {
        return m_behaviour.GetCurrentGear();
    }

    public int GetGearsNumber()
    {
        return m_behaviour.GetGearsNumber();
    }

    public void RespawnCar( Vector3 respawnPosition, Vector3 lookAtPosition )
    {
        m_behaviour.RemoveConstraintsRigidbody();
        
        // Position and LookAt set the pose while constraints are off. OnRespawn runs right away,
        // before the car lands.
        m_transform.localPosition = respawnPosition;
        m_transform.LookAt( lookAtPosition );

        StartCoroutine( AddConstraints() );

        OnRespawn();
    }

    System.Collections.IEnumerator AddConstraints()
    {
        // Checks once per frame until the behaviour reports ground contact, then restores the
        // constraints.
        while( !m_behaviour.IsOnTheGround() )
        {
            yield return null;
        }
        m_behaviour.AddConstraintsRigidbody();
    }

    public void OnEndRace()
    {
        SetDrivingState( CEIVehicleBehaviour.DrivingState.RACE_END, true );
        DisableSoundFx();
        m_carController.EndRace();

        m_behaviour.OnRaceEnd();
    }

    public void SetTopSpeed( float speedInKmh, float accelerationCoef )
    {
        m_behaviour.SetTopSpeed( speedInKmh, accelerationCoef );
    }

    public void CheckIfRespawnNeeded()
    {
        if( m_behaviour.GetAirTime() > C_REPOP_TIME )
            {
		    Singleton<CETrackManager>.Instance.TryRespawnCar( this );
            }
    }

    public void OnRespawn()
    {
        m_behaviour.OnRespawn();

        m_carController.OnRespawn();
    }

    public GameObject GetMainCollider()
    {
        return m_behaviour.m_mainBodyCollider;
    }

    public bool IsWheelGrounded( int wheelIdx )
    {
        return m_behaviour.IsWheelGrounded( wheelIdx );
    }

    public void OnInputTypeChanged()
    {
       ( m_carController as CEVehicleControllerPlayer ).OnInputTypeChanged();
    }

    public float GetDistanceToCurrentCheckpoint()
    {
        return (m_transform.localPosition - Singleton<CETrackManager>.Instance.GetCheckpointPosition( m_currentCheckpoint.id )).magnitude;
    }

    public float GetDistanceToNextCheckpoint()
    {
        // Wraps to checkpoint 0 after the last one; with 10 checkpoints, id 9 measures to id 0.
        return (m_transform.localPosition - Singleton<CETrackManager>.Instance.GetCheckpointPosition( (m_currentCheckpoint.id + 1) % s_checkpointsCnt )).magnitude;
    }

    public CEIVehicleBehaviour GetBehaviour()
    {
        // Resolves the behaviour lazily, so this works even before InitializeComponent.
        if( m_behaviour == null )
            m_behaviour = GetComponent<CEIVehicleBehaviour>();
        return m_behaviour;
    }

    public void LoadMaterial( string materialPath )
    {
        m_materialLoader.ApplyMaterialFromResources( materialPath );
    }

    public void LoadMaterial( string materialPath, int firstRenderer, int lastRenderer )
    {
        m_materialLoader.ApplyMaterialFromResources( materialPath, firstRenderer, lastRenderer );
    }

    public void PlaySoundFx( int soundIdx, bool canBeInterrupt, float pitch = 1 )
    {
        if( m_soundFxManager == null )
            return;

        m_soundFxManager.PlaySound( soundIdx, canBeInterrupt, pitch );
    }

    public void DisableSoundFx()
    {
        if( m_soundFxManager == null )
            return;

        m_soundFxManager.Enable( false );
    }
}
