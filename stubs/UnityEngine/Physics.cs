// Stand-in for the Unity engine's Physics, RaycastHit, Collision and ContactPoint (not the engine's code).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public struct RaycastHit
	{
		public Vector3 point;
		public Vector3 normal;
		public float distance;
		public Collider collider;
	}

	public struct ContactPoint
	{
		public Vector3 point;
	}

	public class Collision
	{
		public Collider collider;
		public Rigidbody rigidbody;
		public ContactPoint[] contacts;
		public GameObject gameObject { get { return collider.gameObject; } }
		public Transform transform { get { return collider.transform; } }
	}

	/// <summary>
	/// One plain step: wheels push their bodies, bodies move, then every rigidbody's box/sphere collider is tested
	/// against the others: triggers report OnTriggerEnter once, solid overlaps are pushed apart along the
	/// smallest axis, lose their closing speed (bounciness, friction) and report OnCollisionEnter/Exit.
	/// </summary>
	public static class Physics
	{
		/// <summary>
		/// Unity exposes gravity as the settable Physics.gravity. In this stub it is a fixed
		/// internal value, so scripts cannot change it.
		/// </summary>
		internal static readonly Vector3 s_gravity = new Vector3(0f, -9.81f, 0f);
		static Dictionary<(Collider, Collider), bool> s_pairs = new Dictionary<(Collider, Collider), bool>();

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance, int layerMask)
		{
			// This stub's Cast skips every trigger collider. Unity's Raycast, with default query
			// settings, also hits triggers.
			return Cast(origin, direction, distance, layerMask, null, out hitInfo);
		}

		static List<Collider> Colliders()
		{
			List<Collider> list = new List<Collider>();
			foreach (Object o in Object.FindObjectsOfType(typeof(Collider)))
			{
				Collider c = o as Collider;
				if (c != null && c.enabled) list.Add(c);
			}
			return list;
		}

		/// <summary>Nearest non-trigger collider on the mask along the ray (shapes the ray starts in are not hit).</summary>
		internal static bool Cast(Vector3 origin, Vector3 direction, float distance, int layerMask, Rigidbody skip, out RaycastHit hit)
		{
			hit = default(RaycastHit);
			Vector3 d = direction.normalized;
			bool found = false;
			foreach (Collider c in Colliders())
			{
				PhysicsShape s;
				if (c.isTrigger || (layerMask & (1 << c.gameObject.layer)) == 0 || !c.GetShape(out s)) continue;
				if (skip != null && c.attachedRigidbody == skip) continue;
				float t;
				Vector3 n;
				if (!RayShape(s, origin, d, out t, out n) || t > distance || (found && t >= hit.distance)) continue;
				hit = new RaycastHit { point = origin + d * t, normal = n, distance = t, collider = c };
				found = true;
			}
			return found;
		}

		static bool RayShape(PhysicsShape s, Vector3 o, Vector3 d, out float t, out Vector3 n)
		{
			t = 0f;
			n = Vector3.up;
			if (s.ax == null)
			{
				Vector3 m = o - s.c;
				float b = Vector3.Dot(m, d), disc = b * b - Vector3.Dot(m, m) + s.r * s.r;
				if (disc < 0f) return false;
				t = -b - MathF.Sqrt(disc);
				n = (o + d * t - s.c) / s.r;
				return t >= 0f;
			}
			float far = float.MaxValue;
			t = float.MinValue;
			for (int k = 0; k < 3; k++)
			{
				float e = Vector3.Dot(s.ax[k], d), f = Vector3.Dot(s.ax[k], s.c - o);
				if (MathF.Abs(e) < 1e-8f)
				{
					if (MathF.Abs(f) > s.h[k]) return false;
					continue;
				}
				float sign = e > 0f ? 1f : -1f, near = (f - sign * s.h[k]) / e;
				far = MathF.Min(far, (f + sign * s.h[k]) / e);
				if (near > t) { t = near; n = s.ax[k] * -sign; }
			}
			return t >= 0f && t <= far;
		}

		/// <summary>Overlap of two shapes: n points from b to a, depth along it, point a spot in the overlap.</summary>
		static bool Overlap(PhysicsShape a, PhysicsShape b, out Vector3 n, out float depth, out Vector3 point)
		{
			n = Vector3.up;
			depth = float.MaxValue;
			point = a.c;
			if (a.ax == null || b.ax == null)
			{
				bool flip = a.ax != null;
				PhysicsShape s = flip ? b : a, o = flip ? a : b;
				Vector3 q = s.c;
				if (o.ax == null)
				{
					float dist = (s.c - o.c).magnitude;
					if (dist > o.r) q = o.c + (s.c - o.c) * (o.r / dist);
				}
				else
				{
					q = o.c;
					for (int k = 0; k < 3; k++) q += o.ax[k] * Math.Clamp(Vector3.Dot(s.c - o.c, o.ax[k]), -o.h[k], o.h[k]);
				}
				Vector3 gap = s.c - q;
				float g = gap.magnitude;
				if (g > s.r) return false;
				if (g > 1e-5f) { n = gap / g; depth = s.r - g; }
				else
				{
					Vector3 away = s.c - o.c;
					if (away.sqrMagnitude > 1e-10f) n = away.normalized;
					depth = s.r + o.Reach(n) - Vector3.Dot(away, n);
				}
				point = q;
				if (flip) n = -n;
				return true;
			}
			Vector3 between = a.c - b.c;
			for (int i = 0; i < 6; i++)
			{
				Vector3 axis = i < 3 ? a.ax[i] : b.ax[i - 3];
				float along = Vector3.Dot(between, axis), over = a.Reach(axis) + b.Reach(axis) - MathF.Abs(along);
				if (over <= 0f) return false;
				if (over < depth) { depth = over; n = along < 0f ? -axis : axis; }
			}
			point = a.c - n * (a.Reach(n) - depth * 0.5f);
			return true;
		}

		static float InverseMass(Rigidbody r) { return r == null ? 0f : 1f / r.mass; }

		/// <summary>Pushes the pair apart by their inverse masses and removes the closing speed along n.</summary>
		static void Separate(Collider ca, Rigidbody a, Collider cb, Rigidbody b, Vector3 n, float depth)
		{
			float ia = InverseMass(a), ib = InverseMass(b), sum = ia + ib;
			if (a != null) a.transform.position += a.Freeze(n * (depth * ia / sum), false);
			if (b != null) b.transform.position -= b.Freeze(n * (depth * ib / sum), false);
			Vector3 rv = (a != null ? a.velocity : Vector3.zero) - (b != null ? b.velocity : Vector3.zero);
			float vn = Vector3.Dot(rv, n);
			if (vn >= 0f) return;
			PhysicMaterial ma = ca.sharedMaterial, mb = cb.sharedMaterial;
			float bounce = ((ma != null ? ma.bounciness : 0f) + (mb != null ? mb.bounciness : 0f)) * 0.5f;
			float friction = ((ma != null ? ma.dynamicFriction : 0.6f) + (mb != null ? mb.dynamicFriction : 0.6f)) * 0.5f;
			float j = -(1f + bounce) * vn / sum;
			Vector3 impulse = n * j, slide = rv - n * vn;
			float slideSpeed = slide.magnitude;
			if (slideSpeed > 1e-5f) impulse -= slide * (MathF.Min(friction * j, slideSpeed / sum) / slideSpeed);
			if (a != null) a.velocity += a.Freeze(impulse * ia, false);
			if (b != null) b.velocity -= b.Freeze(impulse * ib, false);
		}

		static void Send(Collider c, string message, object arg)
		{
			c.gameObject.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
			Rigidbody body = c.attachedRigidbody;
			if (body != null && body.gameObject != c.gameObject) body.gameObject.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
		}

		static Collision About(Collider other, Vector3 point, bool touching)
		{
			return new Collision { collider = other, rigidbody = other.attachedRigidbody, contacts = touching ? new[] { new ContactPoint { point = point } } : new ContactPoint[0] };
		}

		internal static void Step(float dt)
		{
			List<Collider> colliders = Colliders();
			int count = colliders.Count;
			Rigidbody[] bodies = new Rigidbody[count];
			PhysicsShape[] shapes = new PhysicsShape[count];
			bool[] solid = new bool[count];
			List<WheelCollider> wheels = new List<WheelCollider>();
			Dictionary<Rigidbody, int> grounded = new Dictionary<Rigidbody, int>();
			for (int i = 0; i < count; i++)
			{
				bodies[i] = colliders[i].attachedRigidbody;
				solid[i] = colliders[i].GetShape(out shapes[i]);
				WheelCollider wheel = colliders[i] as WheelCollider;
				if (wheel == null) continue;
				wheels.Add(wheel);
				wheel.Probe();
				if (wheel.isGrounded && wheel.m_body != null) grounded[wheel.m_body] = (grounded.TryGetValue(wheel.m_body, out int n) ? n : 0) + 1;
			}
			foreach (WheelCollider wheel in wheels) wheel.Drive(wheel.m_body != null && grounded.TryGetValue(wheel.m_body, out int n) ? n : 1, dt);

			foreach (Object o in Object.FindObjectsOfType(typeof(Rigidbody)))
			{
				Rigidbody body = (Rigidbody)o;
				Transform t = body.transform;
				Vector3 p = t.position, extent = new Vector3(0.1f, 0.1f, 0.1f), r = t.right, u = t.up, f = t.forward;
				for (int i = 0; i < count; i++)
				{
					if (bodies[i] != body || !solid[i] || colliders[i].isTrigger) continue;
					Vector3 d = shapes[i].c - p;
					extent = new Vector3(MathF.Max(extent.x, MathF.Abs(Vector3.Dot(d, r)) + shapes[i].Reach(r)),
						MathF.Max(extent.y, MathF.Abs(Vector3.Dot(d, u)) + shapes[i].Reach(u)), MathF.Max(extent.z, MathF.Abs(Vector3.Dot(d, f)) + shapes[i].Reach(f)));
				}
				body.SetExtents(extent);
				body.Integrate(dt);
			}

			Dictionary<(Collider, Collider), bool> pairs = new Dictionary<(Collider, Collider), bool>();
			List<(Collider, Collider, Vector3, bool)> enters = new List<(Collider, Collider, Vector3, bool)>();
			for (int i = 0; i < count; i++)
			{
				if (!solid[i]) continue;
				for (int j = i + 1; j < count; j++)
				{
					if (!solid[j] || bodies[i] == bodies[j]) continue;
					float reach = shapes[i].Bound + shapes[j].Bound + 1f;
					if ((shapes[i].c - shapes[j].c).sqrMagnitude > reach * reach) continue;
					PhysicsShape a, b;
					colliders[i].GetShape(out a);
					colliders[j].GetShape(out b);
					Vector3 n, point;
					float depth;
					if (!Overlap(a, b, out n, out depth, out point)) continue;
					bool trigger = colliders[i].isTrigger || colliders[j].isTrigger;
					if (!trigger) Separate(colliders[i], bodies[i], colliders[j], bodies[j], n, depth);
					var key = (colliders[i], colliders[j]);
					pairs[key] = trigger;
					if (!s_pairs.ContainsKey(key)) enters.Add((colliders[i], colliders[j], point, trigger));
				}
			}

			HashSet<Collider> live = new HashSet<Collider>(colliders);
			Dictionary<(Collider, Collider), bool> gone = s_pairs;
			s_pairs = pairs;
			foreach (var e in enters)
			{
				if (e.Item4)
				{
					Send(e.Item1, "OnTriggerEnter", e.Item2);
					Send(e.Item2, "OnTriggerEnter", e.Item1);
				}
				else
				{
					Send(e.Item1, "OnCollisionEnter", About(e.Item2, e.Item3, true));
					Send(e.Item2, "OnCollisionEnter", About(e.Item1, e.Item3, true));
				}
			}
			// In this stub, only solid pairs that stop touching get OnCollisionExit. It never
			// sends OnTriggerExit, OnTriggerStay or OnCollisionStay. Unity sends OnTriggerExit
			// when a trigger pair separates, and sends the Stay messages each step while a pair
			// keeps touching.
			foreach (var g in gone)
			{
				if (g.Value || pairs.ContainsKey(g.Key)) continue;
				if (live.Contains(g.Key.Item1) && g.Key.Item2 != null) Send(g.Key.Item1, "OnCollisionExit", About(g.Key.Item2, Vector3.zero, false));
				if (live.Contains(g.Key.Item2) && g.Key.Item1 != null) Send(g.Key.Item2, "OnCollisionExit", About(g.Key.Item1, Vector3.zero, false));
			}
		}
	}
}
