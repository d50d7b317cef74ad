/*
 * Serializable shock effect settings: a particle system, its transform, a sound index and a
 * vehicle height value.
 */
using UnityEngine;
using System;

[Serializable]
public class VehicleFxInfo {
	public ParticleSystem shockParticles;
	public Transform shockParticlesTransform;
	public int shockSoundIdx;
	public float vehicleShockHeight = 0.5f;
	
	~VehicleFxInfo() {
		shockParticles = null;
		shockParticlesTransform = null;
	}
}
