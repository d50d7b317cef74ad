using UnityEngine;
using System;

[Serializable]
public class DriftInfo {
	/// <summary>
	/// Serialized like the tuning values, so a value set in the Inspector becomes the starting
	/// angle.
	/// </summary>
	public float m_currentDriftAngle = 0.0f;
	
	public bool m_canDrift = true;
	public float m_driftingBrakeModifier = 0.1f;
	public float m_minSpeedToDrift = 40.0f; // In km/h
	public float m_driftRotationCoef = 3.0f; // Coef to enhance handling in drifting mode
	public float m_driftMotorForceMultiplier = 2.0f; // Coef to enhance downshifting while drifting
	public float m_longitudinalForceCoef = 2.0f; // Coef to enhance longitudinal forward force induced while drifting
	public float m_steerAngleMultiplier = 2.0f; // Coef to enhance steering angle while drifting
	public float m_maxDriftAngle = 20.0f;
	public float m_driftLerpCoef = 6.0f;
}
