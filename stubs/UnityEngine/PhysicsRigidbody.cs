// Stand-in for the Unity engine's Rigidbody, ForceMode and RigidbodyConstraints (not the engine's code).
using System;

namespace UnityEngine
{
	public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

	[Flags]
	public enum RigidbodyConstraints
	{
		None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8,
		FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64,
		FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126
	}

	/// <summary>A body moved by semi-implicit Euler each fixed step; forces and torques pile up until then.</summary>
	public class Rigidbody : Component
	{
		public float mass = 1f;
		public float drag = 0f;
		public float angularDrag = 0.05f;
		public bool useGravity = true;
		public RigidbodyConstraints constraints;
		public Vector3 centerOfMass;
		public Vector3 velocity;
		public Vector3 angularVelocity;

		/// <summary>
		/// Unity's default maximum angular speed is also 7 radians per second, but Unity lets
		/// scripts change it through maxAngularVelocity. This stub has no such property.
		/// </summary>
		const float C_MAX_ANGULAR_VELOCITY = 7f;
		Vector3 m_force, m_acceleration, m_torque, m_angularAcceleration;
		Vector3 m_inertia; // principal moments about the body's own axes

		public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
		{
			switch (mode)
			{
				case ForceMode.Force: m_force += force; break;
				case ForceMode.Acceleration: m_acceleration += force; break;
				case ForceMode.Impulse: velocity += force / mass; break;
				default: velocity += force; break;
			}
		}

		public void AddRelativeForce(Vector3 force, ForceMode mode = ForceMode.Force) { AddForce(transform.TransformDirection(force), mode); }

		public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
		{
			AddForce(force, mode);
			AddTorque(Vector3.Cross(position - WorldCenterOfMass, force), mode);
		}

		public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
		{
			switch (mode)
			{
				case ForceMode.Force: m_torque += torque; break;
				case ForceMode.Acceleration: m_angularAcceleration += torque; break;
				case ForceMode.Impulse: angularVelocity += PerInertia(torque); break;
				default: angularVelocity += torque; break;
			}
		}

		public void AddRelativeTorque(Vector3 torque, ForceMode mode = ForceMode.Force) { AddTorque(transform.TransformDirection(torque), mode); }

		public Vector3 GetPointVelocity(Vector3 worldPoint) { return velocity + Vector3.Cross(angularVelocity, worldPoint - WorldCenterOfMass); }

		internal Vector3 WorldCenterOfMass { get { return transform.TransformPoint(centerOfMass); } }

		/// <summary>Box inertia from the half extents that the body's colliders reach along its own axes.</summary>
		internal void SetExtents(Vector3 e)
		{
			m_inertia = mass / 3f * new Vector3(e.y * e.y + e.z * e.z, e.x * e.x + e.z * e.z, e.x * e.x + e.y * e.y);
		}

		Vector3 PerInertia(Vector3 torque)
		{
			if (m_inertia.x <= 0f) SetExtents(new Vector3(0.5f, 0.5f, 0.5f));
			Transform t = transform;
			Vector3 r = t.right, u = t.up, f = t.forward;
			return r * (Vector3.Dot(torque, r) / m_inertia.x) + u * (Vector3.Dot(torque, u) / m_inertia.y) + f * (Vector3.Dot(torque, f) / m_inertia.z);
		}

		/// <summary>Zeroes the world axes that the constraints freeze (position flags for a move, rotation flags for a spin).</summary>
		internal Vector3 Freeze(Vector3 v, bool rotation)
		{
			int bits = (int)constraints >> (rotation ? 4 : 1);
			if ((bits & 1) != 0) v.x = 0f;
			if ((bits & 2) != 0) v.y = 0f;
			if ((bits & 4) != 0) v.z = 0f;
			return v;
		}

		/// <summary>
		/// Every body is integrated on every step, because this stub has no isKinematic and no
		/// sleeping. In Unity, either of these keeps a body from being moved by the simulation.
		/// </summary>
		internal void Integrate(float dt)
		{
			if (useGravity) velocity += Physics.s_gravity * dt;
			velocity += (m_force / mass + m_acceleration) * dt;
			angularVelocity += (PerInertia(m_torque) + m_angularAcceleration) * dt;
			m_force = m_acceleration = m_torque = m_angularAcceleration = Vector3.zero;
			velocity = Freeze(velocity * MathF.Max(0f, 1f - drag * dt), false);
			angularVelocity = Freeze(angularVelocity * MathF.Max(0f, 1f - angularDrag * dt), true);
			float spin = angularVelocity.magnitude;
			if (spin > C_MAX_ANGULAR_VELOCITY) { angularVelocity *= C_MAX_ANGULAR_VELOCITY / spin; spin = C_MAX_ANGULAR_VELOCITY; }
			Transform t = transform;
			Vector3 com = WorldCenterOfMass;
			Quaternion turn = spin > 1e-6f ? Quaternion.AngleAxis(spin * dt * Mathf.Rad2Deg, angularVelocity / spin) : Quaternion.identity;
			Quaternion q = turn * t.rotation;
			float n = MathF.Sqrt(Quaternion.Dot(q, q));
			t.rotation = new Quaternion(q.x / n, q.y / n, q.z / n, q.w / n);
			t.position = com + velocity * dt + turn * (t.position - com);
		}
	}
}
