/*
 * A chase camera that follows the transform given to SetTarget, which must be called first because
 * it fetches the rigidbody and the rear-view button. FixedUpdate smooths the target's velocity.
 * LateUpdate turns that smoothed velocity into a camera pose: the distance shortens and the field
 * of view widens with speed, the offset leans toward sideways motion, and a held rear-view button
 * flips the view. A button cycles through the view presets and stores the choice. Fog and the far
 * clip plane come from quality settings at initialization.
 */
using System;
using UnityEngine;

public class CEGameCamera : Singleton<CEGameCamera>
{
/// <summary>
/// One view preset. Distance and field of view are blended between their low-speed and top-speed
/// values by speed divided by top speed.
/// </summary>
[Serializable]
	public class CameraViewParameters
	{
		public float height = 1f;

		public float angle = 20f;

		public float distance = 4f;

		public float velocityDamping = 3f;

		public float rotationCoef = 0.5f;

		public float minFov = 55f;

		public float maxFov = 85f;

		public float maxSpeedDistanceCoef = 0.85f;
	}

	/// <summary>
	/// Far clip plane values, picked by the quality setting's camera distance level.
	/// </summary>
	[Serializable]
	public class CameraDistances
	{
		public float closeDistance = 150f;

		public float mediumDistance = 300f;

		public float farDistance = 500f;
	}

	[SerializeField]
	private Transform m_target;

	[SerializeField]
	private CameraViewParameters[] m_viewsParameters;

	private CameraViewParameters m_currentCameraParameters;

	private int m_currentCameraParametersIdx;

	public bool m_changeCameraDistance;

	[SerializeField]
	private CameraDistances m_cameraDistances;

	[SerializeField]
	private CECarFxSpeed[] m_particlesToStopForRearview;

	private Vector3 m_v3LastOffset;

	private float m_fTimeSinceHighSpeed;

	private float m_fLastFovMultiplier;

	private Vector3 m_v3LastTotalOffset;

	private float m_fLastDistance;

	private Transform m_transform;

	private Camera m_mainCamera;

	private Rigidbody m_targetRigidBody;

	public bool m_useFog;

	private Vector3 m_v3PrevVelocity = Vector3.zero;

	private Vector3 m_v3CurrentVelocity = Vector3.zero;

	private EZGuiInputZone m_rearViewButton;

	private bool m_wasLookingRear;

	/// <summary>
	/// Top speed from SetTarget. Speed divided by it, clamped to 0..1, drives distance, field of
	/// view and vibration rate.
	/// </summary>
	private float m_maxDistanceSpeed;

	private bool m_hasChangedOrientation;

	private EZGuiInputZone m_cameraViewButton;

	[SerializeField]
	private float m_vibrationSpeed = 1f;

	[SerializeField]
	private float m_vibrationAmplitude = 1f;

	private float m_lastVibrationCoef;

	public bool m_mustVibrate;

	/// <summary>
	/// The stored view index must be valid for m_viewsParameters. SetCameraDistance runs before the
	/// fog setup because fog starts at half and ends at three quarters of the far clip plane.
	/// </summary>
	public override void InitializeComponent()
	{
		m_mainCamera = GetComponent<Camera>();
		m_transform = transform;
		m_currentCameraParametersIdx = CEGameManager.GetPreferredCameraView();
		m_currentCameraParameters = m_viewsParameters[m_currentCameraParametersIdx];
		if (m_changeCameraDistance)
		{
			SetCameraDistance();
		}
		if (CEQualityManager.IsUsingEffects() && m_useFog)
		{
			RenderSettings.fog = true;
			RenderSettings.fogMode = FogMode.Linear;
			RenderSettings.fogStartDistance = m_mainCamera.farClipPlane * 0.5f;
			RenderSettings.fogEndDistance = m_mainCamera.farClipPlane * 0.75f;
		}
		else
		{
			RenderSettings.fog = false;
		}
		m_cameraViewButton = Singleton<CEGameButtonsManager>.Instance.CameraViewButton;
		if (m_cameraViewButton != null)
		{
			m_cameraViewButton.RegisterDelegate(ChangeCameraView);
		}
	}

	private void InitCamera()
	{
		m_targetRigidBody = m_target.GetComponent<Rigidbody>();
		// Starting at twice the preset distance makes the camera glide in, since a shrinking
		// distance can drop at most 10 units per second.
		m_fLastDistance = m_currentCameraParameters.distance * 2f;
		// The first frame's offset places the camera behind the target.
		m_v3LastTotalOffset = -m_target.forward;
		m_rearViewButton = Singleton<CEGameButtonsManager>.Instance.RearViewButton;
	}

	private void OnDestroy()
	{
		m_targetRigidBody = null;
		m_mainCamera = null;
		m_transform = null;
		m_currentCameraParameters = null;
		Array.Clear(m_viewsParameters, 0, m_viewsParameters.Length);
		m_viewsParameters = null;
		m_rearViewButton = null;
		if (m_particlesToStopForRearview != null)
		{
			Array.Clear(m_particlesToStopForRearview, 0, m_particlesToStopForRearview.Length);
			m_particlesToStopForRearview = null;
		}
		m_cameraViewButton = null;
	}

	private void SetCameraDistance()
	{
		switch (CEQualityManager.GetCameraDistance())
		{
		case (int)CEQualityManager.CameraDistance.CLOSE:
			m_mainCamera.farClipPlane = m_cameraDistances.closeDistance;
			break;
		case (int)CEQualityManager.CameraDistance.MEDIUM:
			m_mainCamera.farClipPlane = m_cameraDistances.mediumDistance;
			break;
		case (int)CEQualityManager.CameraDistance.FAR:
			m_mainCamera.farClipPlane = m_cameraDistances.farDistance;
			break;
		}
	}

	private void FixedUpdate()
	{
		if (!(m_target == null))
		{
			// Closes velocityDamping times deltaTime of the gap per step. With damping 3 and a
			// 0.02 s step, that is 6% of the gap.
			m_v3CurrentVelocity = Vector3.Lerp(m_v3PrevVelocity, m_targetRigidBody.velocity, m_currentCameraParameters.velocityDamping * Time.deltaTime);
			m_v3PrevVelocity = m_v3CurrentVelocity;
		}
	}

	private void LateUpdate()
	{
		if (!(m_target == null))
		{
			UpdateCamera();
		}
	}

	private void ChangeCameraView(IButton clickedButton = null)
	{
		// Cycles through the presets; with 3 presets, index 2 wraps back to 0.
		m_currentCameraParametersIdx = (m_currentCameraParametersIdx + 1) % m_viewsParameters.Length;
		m_currentCameraParameters = m_viewsParameters[m_currentCameraParametersIdx];
		CEGameManager.SetPreferredCameraView(m_currentCameraParametersIdx);
		// Makes the next frame snap to the new view instead of easing toward it.
		m_hasChangedOrientation = true;
	}

	private void UpdateCamera()
	{
		bool isLookingRear = false;
		if (m_rearViewButton != null && m_rearViewButton.IsClicked())
		{
			isLookingRear = true;
		}
		// Starting or ending rear view also triggers a snap for this frame.
		if ((!m_hasChangedOrientation && isLookingRear && !m_wasLookingRear) || (!isLookingRear && m_wasLookingRear))
		{
			m_hasChangedOrientation = true;
		}
		float deltaTime = Time.deltaTime * Time.timeScale;
		float speed = m_v3CurrentVelocity.magnitude;
		// Example: speed 30 with top speed 60 gives 0.5, so a distance of 4 with coefficient 0.85
		// becomes 3.7.
		float speedCoef = Mathf.Clamp(speed / m_maxDistanceSpeed, 0f, 1f);
		float distance = Mathf.Lerp(m_currentCameraParameters.distance, m_currentCameraParameters.distance * m_currentCameraParameters.maxSpeedDistanceCoef, speedCoef);
		if (m_hasChangedOrientation)
		{
			foreach (CECarFxSpeed carFx in m_particlesToStopForRearview)
			{
				carFx.OnRearViewEvent(isLookingRear);
			}
		}
		else if (m_fLastDistance > distance)
		{
			// When not snapping, the distance shrinks by at most 10 units per second; growth takes
			// effect at once.
			distance = Mathf.Max(distance, m_fLastDistance - deltaTime * 10f);
		}
		// The multiplier decays by 0.2 per second and is held at 1 from below, so its starting
		// value of 0 becomes 1 on the first frame.
		if (m_fLastFovMultiplier > 1f)
		{
			m_fLastFovMultiplier -= deltaTime * 0.2f;
		}
		else
		{
			m_fLastFovMultiplier = Mathf.Max(m_fLastFovMultiplier - deltaTime * 0.2f, 1f);
		}
		m_mainCamera.fieldOfView = Mathf.Lerp(m_currentCameraParameters.minFov, m_currentCameraParameters.maxFov * m_fLastFovMultiplier, speedCoef);
		Vector3 direction = m_target.forward;
		if (isLookingRear)
		{
			direction = -direction;
		}
		Vector3 down = -m_target.up;
		Vector3 heightOffset = -down * m_currentCameraParameters.height;
		Vector3 position = m_target.position + heightOffset;
		Vector3 offsetDir = direction;
		Vector3 velocityDir = Vector3.zero;
		if (speed != 0f)
		{
			velocityDir = m_v3CurrentVelocity / speed;
		}
		// Above 2 units per second, the offset leans toward the sideways part of the velocity.
		// During the first second at speed it is blended from the last offset by the time elapsed.
		if (speed > 2f)
		{
			float sideCoef = Vector3.Dot(velocityDir, m_target.right) * m_currentCameraParameters.rotationCoef;
			offsetDir += m_target.right * sideCoef;
			offsetDir.Normalize();
			if (m_fTimeSinceHighSpeed < 1f)
			{
				offsetDir = Vector3.Lerp(m_v3LastOffset, offsetDir, m_fTimeSinceHighSpeed);
			}
			m_fTimeSinceHighSpeed += deltaTime;
		}
		else
		{
			if (!m_hasChangedOrientation)
			{
				// At low speed, the offset eases toward the facing direction at a rate of 20 per
				// second, unless this frame must snap.
				offsetDir = Vector3.Lerp(m_v3LastOffset, offsetDir, deltaTime * 20f);
			}
			m_fTimeSinceHighSpeed = 0f;
		}
		if (offsetDir.sqrMagnitude != 1f)
		{
			offsetDir.Normalize();
		}
		// The applied offset trails the target direction at a rate of 10 per second, except when
		// the orientation changed, where it jumps straight there.
		Vector3 totalOffset = Vector3.Lerp(m_v3LastTotalOffset, -offsetDir, deltaTime * 10f);
		if (m_hasChangedOrientation)
		{
			totalOffset = -offsetDir;
		}
		Vector3 cameraPosition = position + totalOffset * distance;
		if (m_mustVibrate)
		{
			cameraPosition += Vibrate(deltaTime, speedCoef);
		}
		m_transform.localPosition = cameraPosition;
		// After aiming at the raised point, the pitch is replaced by the preset angle; yaw and
		// roll come from LookAt.
		m_transform.LookAt(position);
		Vector3 eulerAngles = m_transform.eulerAngles;
		eulerAngles.x = m_currentCameraParameters.angle;
		m_transform.eulerAngles = eulerAngles;
		// Saved for the next frame's easing. Clearing the flag ends the snap after exactly one
		// frame.
		m_v3LastOffset = offsetDir;
		m_v3LastTotalOffset = totalOffset;
		m_fLastDistance = distance;
		m_wasLookingRear = isLookingRear;
		m_hasChangedOrientation = false;
	}

	public void SetTarget(Transform target, float topSpeed)
	{
		m_maxDistanceSpeed = topSpeed;
		m_target = target;
		InitCamera();
	}

	public Transform GetTarget()
	{
		return m_target;
	}

	public void AddCarFx(CECarFxSpeed carFx)
	{
		// Grows the array by one, keeping existing entries. m_particlesToStopForRearview must be
		// non-null here.
		CECarFxSpeed[] particles = new CECarFxSpeed[m_particlesToStopForRearview.Length + 1];
		Array.Copy(m_particlesToStopForRearview, particles, m_particlesToStopForRearview.Length);
		particles[particles.Length - 1] = carFx;
		m_particlesToStopForRearview = particles;
	}

	private Vector3 Vibrate(float deltaTime, float speedCoef)
	{
		// Produces a triangle wave. The value climbs with time and speed and wraps at twice the
		// amplitude; the upward offset rises to the amplitude and falls back. Example: amplitude 1
		// and a value of 1.5 give an offset of 0.5.
		m_lastVibrationCoef += deltaTime * m_vibrationSpeed * speedCoef;
		if (m_lastVibrationCoef > m_vibrationAmplitude * 2f)
		{
			m_lastVibrationCoef -= m_vibrationAmplitude * 2f;
		}
		Vector3 result;
		if (m_lastVibrationCoef <= m_vibrationAmplitude)
		{
			result = Vector3.up * m_lastVibrationCoef;
		}
		else
		{
			result = Vector3.up * (2f * m_vibrationAmplitude - m_lastVibrationCoef);
		}
		return result;
	}

	public void BeginVibration()
	{
		m_mustVibrate = true;
		// Restarts the wave at zero offset.
		m_lastVibrationCoef = 0f;
	}

	public void StopVibration()
	{
		m_mustVibrate = false;
	}
}
