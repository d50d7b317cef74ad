/*
 * Serializable effect settings: four skidmark smoke systems suffixed RL, RR, FL and FR, smoke size
 * and particle speed ranges, and the speed where smoke rate changes.
 */
using UnityEngine;
using System;

[Serializable]
public class CarFxInfo {
	public ParticleSystem skidmarkSmokeRL;
	public ParticleSystem skidmarkSmokeRR;
	public ParticleSystem skidmarkSmokeFL;
	public ParticleSystem skidmarkSmokeFR;
	public float minSmokeSize = 0.5f;
	public float maxSmokeSize = 1.0f;
	public float minSmokeParticlesSpeed = 3.0f;
	public float maxSmokeParticlesSpeed = 25.0f;
	public float minSpeedToSmokeSpeed = 60.0f; // The speed from which smoke rate changes
	
	~CarFxInfo() {
		skidmarkSmokeRL = null;
		skidmarkSmokeRR = null;
		skidmarkSmokeFL = null;
		skidmarkSmokeFR = null;
	}
}
