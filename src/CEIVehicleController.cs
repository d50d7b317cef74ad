/*
 * Abstract base for vehicle controllers that holds the command and behaviour references, a
 * forced-brake flag that subclasses read, and race start and end state; each subclass supplies its
 * own respawn handling.
 */
using UnityEngine;

public abstract class CEIVehicleController : FlashReadyMonoBehaviour
{
    protected CEVehicleCommand      m_vehicleCommand    = null;
    protected CEIVehicleBehaviour   m_vehicleBehaviour  = null;
    protected bool                  m_forceBrake        = false;

    protected bool                  m_isDriving         = false;

    protected float m_minTimeToReverseGear = -1;

    public void ForceBrake( bool forceBrake ) { m_forceBrake = forceBrake; }
    public void BeginRace()
    {
        m_isDriving = true;

        m_minTimeToReverseGear = Time.time + 1; // prevent input affect gear at the start 
    }

    public void EndRace()
    {
        m_isDriving = false;
    }

    public abstract void OnRespawn();
}
