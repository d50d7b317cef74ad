/*
 * Forwards each collision this object starts to the CEIVehicleBehaviour found on the same object
 * at initialization.
 */
using UnityEngine;

public class CEPlayerCollisionsManager : FlashReadyMonoBehaviour
{
    CEIVehicleBehaviour m_carBehaviour = null;

    public override void InitializeComponent()
    {
        m_carBehaviour = GetComponent<CEIVehicleBehaviour>();
    }

    void OnDestroy()
    {
        m_carBehaviour = null;
    }

    void OnCollisionEnter( Collision col )
    {
        m_carBehaviour.OnCollisionBegin( col );
    }
}
