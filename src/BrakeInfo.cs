/*
 * Serializable braking tuning; only m_brakeBeginTime is runtime state, excluded from saving and
 * starting at -1.
 */
using UnityEngine;
using System;

[Serializable]
public class BrakeInfo {
	public float m_brakeForceMultiplier = 10.0f;
	public float m_minBrakeForce = 5.0f;
	public float m_stopMovingSpeed = 10.0f;
	public float m_timeBeforeReverse = 1.0f;
	[NonSerialized]
	public float m_brakeBeginTime = -1.0f;
	public float m_maxBrakeTime = 1.0f;
	public float m_turnMuliplier = 3.0f;
}
