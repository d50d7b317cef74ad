/*
 * Serializable settings and per-vehicle state for aspiration: distance, speed and orientation
 * thresholds, coefficient bounds, timers and the linked effect.
 */
using UnityEngine;
using System;

[Serializable]
public class AspirationInfo {
	public float minDistanceForAspiration;
	public float minAspirationCoef;
	public float maxAspirationCoef;
	public float currentAspirationCoef;
	public CEAspirationFX aspirationFx;
	
	/// <summary>
	/// A dot product of 0.8 between unit vectors is an angle of about 37 degrees.
	/// </summary>
	public float minOrientationDotProd = 0.8f; // The max angle to authorize aspiration
	public float minSpeedForAspiration = 20.0f;
	public float minAspirationTime = 0.2f;
	public float timeToStopAspiration = 0.5f;
	public float aspirationBeginningTime = -1.0f;
	public float timeSinceNoAspiration = -1.0f;
	
	public bool isAspired = false;
	
	~AspirationInfo() {
		aspirationFx = null;
	}
}
