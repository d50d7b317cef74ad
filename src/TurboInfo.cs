/*
 * Serializable turbo tuning: sound index, duration, acceleration and top-speed coefficients, and
 * instant boost.
 */
using UnityEngine;
using System;

[Serializable]
public class TurboInfo {
	public int soundIdx;
	public float turboDuration = 2.0f;
	public float accelerationCoef = 1.3f;
	public float maxSpeedCoef = 1.0f;
	public float instantBoost = 10.0f;
}
