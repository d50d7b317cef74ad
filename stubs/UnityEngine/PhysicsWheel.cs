// Stand-in for the Unity engine's WheelCollider, WheelHit, WheelFrictionCurve and JointSpring (not the engine's code).
using System;

namespace UnityEngine
{
	public struct JointSpring
	{
		public float spring;
		public float damper;
	}

	public struct WheelFrictionCurve
	{
		public float extremumSlip, extremumValue, asymptoteSlip, asymptoteValue, stiffness;
	}

	public struct WheelHit
	{
		public Vector3 point;
		public Vector3 normal;
		public float force;
		public Collider collider;
	}

	/// <summary>
	/// A ray down from the wheel's transform (suspension travel plus radius). When it touches, the wheel pushes
	/// its rigidbody at the wheel's position: the suspension spring along the ground normal, the motor and brake
	/// forward (scaled by forwardFriction.stiffness), and a grip that takes sidewaysFriction.stiffness of the
	/// lateral speed away each step.
	/// </summary>
	public class WheelCollider : Collider
	{
		public float radius = 0.5f;
		public float suspensionDistance = 0.3f;
		public JointSpring suspensionSpring = new JointSpring { spring = 35000f, damper = 4500f };
		public WheelFrictionCurve forwardFriction = new WheelFrictionCurve { extremumSlip = 1f, extremumValue = 20000f, asymptoteSlip = 2f, asymptoteValue = 10000f, stiffness = 1f };
		public WheelFrictionCurve sidewaysFriction = new WheelFrictionCurve { extremumSlip = 1f, extremumValue = 20000f, asymptoteSlip = 2f, asymptoteValue = 10000f, stiffness = 1f };
		public float motorTorque;
		public float brakeTorque;
		public float steerAngle;

		bool m_isGrounded;
		float m_rpm;
		float m_compression;
		WheelHit m_hit;
		internal Rigidbody m_body;

		public bool isGrounded { get { return m_isGrounded; } }
		public float rpm { get { return m_rpm; } }

		public bool GetGroundHit(out WheelHit hit)
		{
			hit = m_isGrounded ? m_hit : default(WheelHit);
			return m_isGrounded;
		}

		/// <summary>First pass of a step: looks for the ground (cast from one radius above, so a sunk wheel still finds it).</summary>
		internal void Probe()
		{
			m_body = attachedRigidbody;
			Transform t = transform;
			Vector3 up = t.up;
			RaycastHit ray;
			m_isGrounded = Physics.Cast(t.position + up * radius, -up, suspensionDistance + 2f * radius, -1, m_body, out ray);
			if (!m_isGrounded) return;
			m_compression = suspensionDistance + 2f * radius - ray.distance;
			m_hit = new WheelHit { point = ray.point, normal = ray.normal, collider = ray.collider };
		}

		/// <summary>Second pass: the wheel carries its share of the body (mass over grounded wheels).</summary>
		internal void Drive(int groundedWheels, float dt)
		{
			if (m_body == null) return;
			Transform t = transform;
			Vector3 forward = Quaternion.AngleAxis(steerAngle, t.up) * t.forward;
			Vector3 v = m_body.GetPointVelocity(t.position);
			if (m_isGrounded)
			{
				Vector3 n = m_hit.normal;
				forward = (forward - n * Vector3.Dot(forward, n)).normalized;
				Vector3 side = Vector3.Cross(n, forward);
				float share = m_body.mass / groundedWheels;
				float forwardSpeed = Vector3.Dot(v, forward);
				m_hit.force = MathF.Max(0f, suspensionSpring.spring * m_compression - suspensionSpring.damper * Vector3.Dot(v, n));
				float brake = -MathF.Sign(forwardSpeed) * MathF.Min(brakeTorque / radius, MathF.Abs(forwardSpeed) * share / dt);
				float push = (motorTorque / radius + brake) * forwardFriction.stiffness;
				float grip = -Vector3.Dot(v, side) * share / dt * sidewaysFriction.stiffness;
				m_body.AddForceAtPosition(n * m_hit.force + forward * push + side * grip, t.position);
			}
			m_rpm = Vector3.Dot(v, forward) / (2f * MathF.PI * radius) * 60f;
		}
	}
}
