/*
 * Scales a particle system's max particles, start size, lifetime and emission rate with a front
 * velocity coefficient, each change switched on by its own serialized flag. Init must run first:
 * it caches the system's defaults, applies the zero-speed values and starts playback, or only
 * clears m_canBeDisplayed when quality is too low. UpdateFx then recomputes the enabled properties
 * from those cached defaults.
 */
using UnityEngine;
using System;

[Serializable]
public class CEVelocityFX {

	public ParticleSystem particleSystem;
	
	// Change max particles
	[SerializeField]
	private bool m_changeMaxParticles;
	private int m_defaultMaxParticles;
	
	// Change start size
	[SerializeField]
	private bool m_changeStartSize;
	private float m_defaultStartSize;
	
	// Change lifetime
	[SerializeField]
	private bool m_changeLifetime;
	private float m_defaultStartLifetime;
	
	// Change emission rate
	[SerializeField]
	private bool m_changeEmissionRate;
	private float m_defaultEmissionRate;
		
	[SerializeField]
	private float m_minStartSizeCoef = 0.5f;
	[SerializeField]
	private float m_minLifetimeCoef = 0.5f;
	[SerializeField]
	private float m_minRatetimeCoef = 0.5f;
	public CEQualityManager.QualityType m_minQualityToDisplay = CEQualityManager.QualityType.MEDIUM;
	
	[NonSerialized]
	public bool m_canBeDisplayed = true;
	
	public void Init(int currentQuality) {
		// Below the minimum quality, no defaults are cached and the system is not played.
		if(currentQuality < (int) m_minQualityToDisplay) {
			m_canBeDisplayed = false;
			return;
		}
		m_defaultMaxParticles = particleSystem.maxParticles;
		if(m_changeMaxParticles) {
			particleSystem.maxParticles = 0;
		}
		m_defaultStartSize = particleSystem.startSize;
		if(m_changeStartSize) {
			particleSystem.startSize = m_defaultStartSize * m_minStartSizeCoef;
		}
		m_defaultStartLifetime = particleSystem.startLifetime;
		if(m_changeLifetime) {
			particleSystem.startLifetime = m_defaultStartLifetime * m_minLifetimeCoef;
		}
		m_defaultEmissionRate = particleSystem.emissionRate;
		if(m_changeEmissionRate) {
			// The rate is divided by the coefficient, so a coefficient of 0.5 starts emission at
			// twice the default.
			particleSystem.emissionRate = m_defaultEmissionRate / m_minRatetimeCoef;
		}

		particleSystem.Play();
	}
	
	public void UpdateFx(float frontVelocityCoef) {
		if(m_changeMaxParticles) {
			if(frontVelocityCoef < 0.0f) {
				particleSystem.maxParticles = 0;
			} else {
				particleSystem.maxParticles = Mathf.RoundToInt(m_defaultMaxParticles * frontVelocityCoef);
			}
		}
		if(m_changeStartSize) {
			// Blends from the minimum coefficient at 0 to 1 at a coefficient of 1. With a minimum
			// of 0.5 and an input of 0.6, kCoef is 0.8; negative results clamp to 0.
			float kCoef = frontVelocityCoef * (1.0f - m_minStartSizeCoef) + m_minStartSizeCoef;
			particleSystem.startSize = m_defaultStartSize * Mathf.Max(0.0f, kCoef);
		}
		if(m_changeLifetime) {
			float kCoef = frontVelocityCoef * (1.0f - m_minLifetimeCoef) + m_minLifetimeCoef;
			particleSystem.startLifetime = m_defaultStartLifetime * Mathf.Max(0.0f, kCoef);
		}
		if(m_changeEmissionRate) {
			float kCoef = frontVelocityCoef * (1.0f - m_minRatetimeCoef) + m_minRatetimeCoef;
			// Dividing by at least 0.1 avoids division by zero; a kCoef of 0.8 gives 1.25 times
			// the default rate.
			particleSystem.emissionRate = m_defaultEmissionRate / Mathf.Max(0.1f, kCoef);
		}
	}
	
	~CEVelocityFX() {
		particleSystem = null;
	}
}
