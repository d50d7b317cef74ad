/*
 * Per-wheel data linking a WheelCollider and its transform to the wheel and tire graphics, with
 * drive and steer flags, velocity and ground values, skidmark bookkeeping, a smoke system and an
 * emit flag.
 */
using UnityEngine;

public class CEWheel {
	public WheelCollider wheelCollider;
	public Transform wheelGraphicTransform;
	public Transform wheelGraphicTransformParent;
	public Transform tireGraphicTransform;
	public Transform wheelColliderTransform;
	public bool isDriveWheel;
	public bool isSteerWheel;
	
	public Vector3 wheelVelocity = Vector3.zero;
	public Vector3 groundSpeed = Vector3.zero;
	public float lastEmitDuration;
	public int lastSkidmark = -1;
	public int consecutiveSkidmarkRequest = 0;
	public ParticleSystem skidmarkSmoke;
	public Vector3 lastGroundNormal;
	
	public bool mustEmitSmoke = false;
	
	~CEWheel() {
		wheelCollider = null;
		wheelGraphicTransform = null;
		wheelGraphicTransformParent = null;
		tireGraphicTransform = null;
		wheelColliderTransform = null;
		skidmarkSmoke = null;
	}
}
