/*
 * Adds extra forces to a car's Rigidbody on every physics step: optional drag and extra downward
 * pull applied at each wheel position, an optional plain downward acceleration, and damping of
 * pitch and roll spin. InitializeComponent must run first. It caches the transform, the rigidbody,
 * its mass and the wheel positions from the CEVehicle on the same object. FixedUpdate then runs
 * each enabled step in a fixed order, feeding the car's local velocity to the drag and extra
 * gravity steps.
 */
using UnityEngine;

public class CECarPhysicsComponent : FlashReadyMonoBehaviour
{
    [SerializeField] bool m_applyDrag = false;
    [SerializeField] Vector3 m_dragMultiplier = new Vector3( 0, 5, 0 );

    [SerializeField] bool m_applyCentralGravity = false;

    [SerializeField] bool m_applyExtraGravity = true;
    [SerializeField] float m_extraGravityCoef = 1;

    [SerializeField] float m_centralGravity = 1;

    [SerializeField] bool m_applyRotationReduction = true;

    Transform m_transform = null;
    Rigidbody m_rigidBody = null;
    CEVehicle m_car = null;
    Vector3[] m_wheelsLocalPosition = null;

    Vector3 m_lastAngularVelocity = new Vector3();
    /// <summary>
    /// Read once at init, so later changes to the Rigidbody mass are not seen by the drag and extra
    /// gravity forces.
    /// </summary>
    float m_mass = 0;

    public override void InitializeComponent()
    {
        m_transform = transform;
        m_rigidBody = GetComponent<Rigidbody>();
        m_mass = m_rigidBody.mass;

        m_car = GetComponent<CEVehicle>();

        m_wheelsLocalPosition = m_car.m_geometryInfo.m_wheelsLocalPosition;
    }
    
    void FixedUpdate ()
    {    
        // Nothing is done unless at least one of the four is on.
        if ( !m_applyDrag && !m_applyExtraGravity && !m_applyCentralGravity && !m_applyRotationReduction )
            return;

        // Inside FixedUpdate, Unity's Time.deltaTime returns the fixed physics step.
        float fixedDeltaTime = Time.deltaTime;
        
        Vector3 v3RelativeVelocity = m_transform.InverseTransformDirection( m_rigidBody.velocity );
        
        if ( m_applyDrag )
            UpdateDrag( v3RelativeVelocity, fixedDeltaTime );

        if ( m_applyExtraGravity )
            ApplyExtraGravity( v3RelativeVelocity, fixedDeltaTime );

        if ( m_applyCentralGravity )
            ApplyCentralGravity( fixedDeltaTime );
        
        if ( m_applyRotationReduction )
            ReduceRotations( fixedDeltaTime );

    }

    void UpdateDrag( Vector3 v3RelativeVelocity, float fixedDeltaTime )
    {
        // Each axis of the local velocity is scaled by its multiplier and negated; e.g. multiplier
        // y 5, local y velocity 2, mass 1000 and step 0.02 give y = -200.
        Vector3 v3Forces = -Vector3.Scale( m_dragMultiplier, v3RelativeVelocity ) * m_mass * fixedDeltaTime;
        
        // A positive y, which comes from a local y velocity below zero, is zeroed, so this term
        // only ever pushes down and never up.
        if ( v3Forces.y > 0 )
            v3Forces.y = 0;

        for(int wheelIdx = 0; wheelIdx < m_wheelsLocalPosition.Length; wheelIdx++)
        {
            // The force is added once per wheel, so the total grows with the number of wheel
            // positions.
            m_rigidBody.AddForceAtPosition( v3Forces, m_transform.TransformPoint( m_wheelsLocalPosition[ wheelIdx ] ), ForceMode.Force );
        }
    }

    void ApplyExtraGravity( Vector3 relativeVelocity, float deltaTime )
    {    
        // With coefficient 1, mass 1000 and step 0.02 this is 60 down per wheel, or 240 with four
        // wheel positions.
        Vector3 vertForce = m_extraGravityCoef * 3 * Vector3.down * m_mass * deltaTime; 
        for(int idx = 0; idx < m_wheelsLocalPosition.Length; idx++)
        {
            m_rigidBody.AddForceAtPosition( vertForce, m_transform.TransformPoint( m_wheelsLocalPosition[ idx ] ), ForceMode.Force );
        }
    }

    void ApplyCentralGravity( float deltaTime )
    {
        // Acceleration mode ignores mass, so every car gets the same pull for a given
        // m_centralGravity.
        m_rigidBody.AddForce( Vector3.down * m_centralGravity * deltaTime, ForceMode.Acceleration );
    }

    void ReduceRotations( float deltaTime )
    {
        Vector3 localAngularVelocity = m_transform.InverseTransformDirection( m_rigidBody.angularVelocity );
        bool reduceRot = false;
        // Only pitch (x) and roll (z) are checked. Yaw (y) is never damped, and spins within ±0.05
        // are left alone.
        if ( Mathf.Abs( localAngularVelocity.x ) > 0.05f || Mathf.Abs( localAngularVelocity.z ) > 0.05f )
        {
            Debug.LogError( "localAngularVelocity : " + localAngularVelocity );
        }
        if( Mathf.Abs( localAngularVelocity.x ) > 0.05f )
        {
            // Pitch and roll torques are in local space (AddRelativeTorque), about the car's own
            // axes.
            m_rigidBody.AddRelativeTorque( -localAngularVelocity.x * Vector3.right / deltaTime );
            // Keeps 20% with the sign flipped, after a counter-torque of the spin divided by the
            // step: 0.5 becomes -0.1.
            localAngularVelocity.x = localAngularVelocity.x * -0.2f;
           reduceRot = true;
        }
        if( Mathf.Abs( localAngularVelocity.z ) > 0.05f )
        {
            m_rigidBody.AddRelativeTorque( -localAngularVelocity.z * Vector3.forward / deltaTime );
            localAngularVelocity.z = localAngularVelocity.z * -0.2f;
		    reduceRot = true;
        }
        if( reduceRot )
            {
            // Writes the changed local spin back in world space, replacing the rigidbody's angular
            // velocity.
            m_rigidBody.angularVelocity = m_transform.TransformDirection( localAngularVelocity );
            }
    }
}
