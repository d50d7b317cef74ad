/*
 * Serializable effect settings with rear and front skidmark smoke systems, smoke size and particle
 * speed ranges, and the speed where smoke rate changes.
 */
using UnityEngine;
using System;

[Serializable]
public class MotoFxInfo {
	public ParticleSystem skidmarkSmokeRear;
	public ParticleSystem skidmarkSmokeFront;
	public float minSmokeSize = 0.5f;
	public float maxSmokeSize = 1.0f;
	public float minSmokeParticlesSpeed = 3.0f;
	public float maxSmokeParticlesSpeed = 25.0f;
	public float minSpeedToSmokeSpeed = 60.0f; // The speed from which smoke rate changes
	
	~MotoFxInfo() {
		skidmarkSmokeRear = null;
		skidmarkSmokeFront = null;
	}
}
