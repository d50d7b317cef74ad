/*
 * Moves itself onto the start-trigger layer. Each entering collider must carry
 * CEStartTriggerDetector, whose car is asked to try increasing its lap.
 */
using UnityEngine;

public class CEStartTrigger : FlashReadyMonoBehaviour
{
	public override void InitializeComponent()
	{
		base.gameObject.layer = Singleton<CEVehiclePhysicsManager>.Instance.StartTriggerLayer;
	}

	private void OnTriggerEnter(Collider other)
	{
		other.GetComponent<CEStartTriggerDetector>().car.TryIncreaseLap();
	}
}
