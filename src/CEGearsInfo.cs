/*
 * Serializable gearbox and steering tuning. Each Gear pairs a speed cap with a torque curve and
 * multiplier, while m_topSpeed and m_gearsNumber are runtime values left out of serialization.
 */
using UnityEngine;
using System;

[Serializable]
public class CEGearsInfo {
	[Serializable]
	public class Gear {
		public float maxGearSpeed;
		public AnimationCurve torque;
		public float torqueMultiplier = 1.0f;
		
		~Gear() {
			torque = null;
		}
	}
	public Gear[] m_gears;
	
	[NonSerialized]
	public float m_topSpeed;
	[NonSerialized]
	public int m_gearsNumber; // Simply the number of gears
	
	public AnimationCurve m_turnCurve;
	public float m_maxTurnDegrees;
	public float m_accelerationMultiplier = 10.0f;
	public float m_accelerationAtStart = 0.1f;
	public float m_reverseForce = -200.0f;
	public float m_maxSpeedPercentNextGear = 0.8f; // Proportion of the max speed to get before changing gear
	
	/// <summary>
	/// The finalizer drops the references to each gear, the gear array and the turn curve.
	/// </summary>
	~CEGearsInfo() {
		for(int gearIdx = 0; gearIdx < m_gears.Length; gearIdx++) {
			m_gears[gearIdx] = null;
		}
		m_gears = null;
		m_turnCurve = null;
	}
}
