/*
 * Serializable suspension tuning: travel range, damper, and separate front and rear spring
 * strengths.
 */
using UnityEngine;
using System;

[Serializable]
public class CESuspensionInfo {
	public float m_suspensionRange = 0.1f;
	public float m_suspensionDamper = 50.0f;
	public float m_susprensionSpringFront = 18500.0f;
	public float m_suspensionSpringRear = 9000.0f;
}
