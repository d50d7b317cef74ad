/*
 * Serializable tuning for offsetting a boat's rendered model, covering jump, bounce, lateral
 * rotation and steering; NonSerialized fields hold the runtime offsets and timers that Unity does
 * not save with inspector values.
 */
using UnityEngine;
using System;

[Serializable]
public class BoatRendererMoveInfo{
	public float upMoveAcceleration = 10.0f;
	public Vector3 maxRotationSpeed;
	public float minSpeedCoefToJump = 0.3f;
	public float chancesToJump = 0.1f;
	public float verticalCoef = 0.5f;
	public float minVelocityToBounce = 0.3f;
	public float centerForce = 20.0f;
	public float lateralBounceDecreaseCoef = 0.8f;
	public float maxSteerAngle = 10.0f;
	public float steerRotationSpeed = 10.0f;
	
	/// <summary>
	/// Unity does not serialize these fields, so they start from their initializers or C# defaults
	/// rather than saved data.
	/// </summary>
	[NonSerialized]
	public float currentJumpTime;
	[NonSerialized]
	public bool isGoingUp;
	public float lateralRotationFreq;
	[NonSerialized]
	public float currentRotationTime;
	[NonSerialized]
	public Vector3 currentRotationSpeed;
	[NonSerialized]
	public float lastLateralRotationSide;
	[NonSerialized]
	public Vector3 currentRendererPositionOffset = Vector3.zero;
	[NonSerialized]
	public Vector3 currentRendererRotationOffset = Vector3.zero;
	[NonSerialized]
	public float currentSteerAngle;
	[NonSerialized]
	public Vector3 defaultRendererLocalPosition;
	[NonSerialized]
	public Vector3 defaultRendererLocalRotation;
	public Vector3 rotationVelocityCoefs = Vector3.zero; // (roll, pitch, yaw)
}
