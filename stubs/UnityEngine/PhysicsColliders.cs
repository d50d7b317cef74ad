// Stand-in for the Unity engine's Collider, BoxCollider, SphereCollider and PhysicMaterial (not the engine's code).
using System;

namespace UnityEngine
{
	public class PhysicMaterial : Object
	{
		public float dynamicFriction = 0.6f;
		public float bounciness = 0f;
		public PhysicMaterial() { }
		public PhysicMaterial(string name) { this.name = name; }
	}

	/// <summary>A solid shape in world space: a box (center, unit axes, half extents) or, without axes, a sphere.</summary>
	internal struct PhysicsShape
	{
		public Vector3 c;
		public Vector3[] ax;
		public float[] h;
		public float r;
		public float Reach(Vector3 n) { return ax == null ? r : h[0] * MathF.Abs(Vector3.Dot(ax[0], n)) + h[1] * MathF.Abs(Vector3.Dot(ax[1], n)) + h[2] * MathF.Abs(Vector3.Dot(ax[2], n)); }
		public float Bound { get { return ax == null ? r : MathF.Sqrt(h[0] * h[0] + h[1] * h[1] + h[2] * h[2]); } }
	}

	public class Collider : Component
	{
		public bool enabled = true;
		public bool isTrigger;
		public PhysicMaterial sharedMaterial;
		[NonSerialized] PhysicMaterial m_instance;
		/// <summary>The collider's own copy of its material, made on first use and put in sharedMaterial, as the engine does.</summary>
		public PhysicMaterial material
		{
			get
			{
				if (sharedMaterial != null && sharedMaterial != m_instance)
					sharedMaterial = m_instance = new PhysicMaterial(sharedMaterial.name + " (Instance)") { dynamicFriction = sharedMaterial.dynamicFriction, bounciness = sharedMaterial.bounciness };
				return sharedMaterial;
			}
			set { sharedMaterial = value; }
		}

		/// <summary>The rigidbody on this object or the nearest parent.</summary>
		public Rigidbody attachedRigidbody
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parent)
				{
					Rigidbody body = t.GetComponent<Rigidbody>();
					if (body != null) return body;
				}
				return null;
			}
		}

		internal virtual bool GetShape(out PhysicsShape s) { s = default(PhysicsShape); return false; }
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;

		internal override bool GetShape(out PhysicsShape s)
		{
			Transform t = transform;
			Vector3 scale = t.lossyScale;
			Quaternion q = t.rotation;
			s = new PhysicsShape { c = t.TransformPoint(center), ax = new[] { q * Vector3.right, q * Vector3.up, q * Vector3.forward },
				h = new[] { MathF.Abs(size.x * scale.x) * 0.5f, MathF.Abs(size.y * scale.y) * 0.5f, MathF.Abs(size.z * scale.z) * 0.5f } };
			return true;
		}
	}

	public class SphereCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f;

		internal override bool GetShape(out PhysicsShape s)
		{
			Transform t = transform;
			Vector3 scale = t.lossyScale;
			s = new PhysicsShape { c = t.TransformPoint(center), r = radius * MathF.Max(MathF.Abs(scale.x), MathF.Max(MathF.Abs(scale.y), MathF.Abs(scale.z))) };
			return true;
		}
	}
}
