/*
 * Holds one set of driving inputs: throttle, steer, braking and reversing.
 */
using UnityEngine;

public class CEVehicleCommand {
	public float throttle;
	public float steer;
	public bool isBraking;
	public bool isMovingBack;
}
