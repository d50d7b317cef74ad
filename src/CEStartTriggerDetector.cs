using UnityEngine;

/// <summary>
/// Marks the start trigger and remembers the car at the root of its hierarchy.
/// </summary>
public class CEStartTriggerDetector : FlashReadyMonoBehaviour
{
    public CEVehicle car;

    public override void InitializeComponent()
    {
        // force layer start trigger if user forgot it
        gameObject.layer = Singleton<CEVehiclePhysicsManager>.Instance.StartTriggerLayer;
        car = transform.root.GetComponent<CEVehicle>();
    }

    void OnDestroy()
    {
        car = null;
    }
}
