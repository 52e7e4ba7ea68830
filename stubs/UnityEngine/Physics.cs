// Stand-in for the Unity engine's physics: sphere and box colliders (boxes axis-aligned), rigid
// bodies with gravity, impulses and resting on static colliders, trigger and collision enter
// messages, OverlapSphere and Linecast.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }

	[Flags]
	public enum RigidbodyConstraints
	{
		None = 0,
		FreezePositionX = 2,
		FreezePositionY = 4,
		FreezePositionZ = 8,
		FreezeRotationX = 16,
		FreezeRotationY = 32,
		FreezeRotationZ = 64,
		FreezePosition = 14,
		FreezeRotation = 112,
		FreezeAll = 126,
	}

	public abstract class Collider : Component
	{
		public bool isTrigger;

		public Rigidbody attachedRigidbody
		{
			get
			{
				for (Transform t = transform; t != null; t = t.m_parent)
				{
					Rigidbody rb = t.m_gameObject.GetComponent<Rigidbody>();
					if (rb != null)
						return rb;
				}
				return null;
			}
		}

		internal abstract Vector3 Closest(Vector3 point);
		internal abstract Vector3 Min { get; }
		internal abstract Vector3 Max { get; }

		/// <summary>
		/// Where the segment from a to b first enters the shape, as a fraction of its length.
		/// </summary>
		internal abstract float Enter(Vector3 a, Vector3 b);

		internal bool Contains(Vector3 point) { return (Closest(point) - point).sqrMagnitude <= 1e-8f; }
	}

	public class SphereCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f;

		internal Vector3 WorldCenter { get { return transform.TransformPoint(center); } }

		internal float WorldRadius
		{
			get
			{
				Vector3 s = transform.lossyScale;
				return radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
			}
		}

		internal override Vector3 Min { get { return WorldCenter - Vector3.one * WorldRadius; } }
		internal override Vector3 Max { get { return WorldCenter + Vector3.one * WorldRadius; } }

		internal override Vector3 Closest(Vector3 point)
		{
			Vector3 c = WorldCenter;
			Vector3 d = point - c;
			float r = WorldRadius;
			return d.sqrMagnitude <= r * r ? point : c + d.normalized * r;
		}

		internal override float Enter(Vector3 a, Vector3 b)
		{
			Vector3 d = b - a, m = a - WorldCenter;
			float r = WorldRadius;
			float qa = Vector3.Dot(d, d), qb = 2f * Vector3.Dot(m, d), qc = Vector3.Dot(m, m) - r * r;
			float disc = qb * qb - 4f * qa * qc;
			if (qa < 1e-12f || disc < 0f)
				return float.PositiveInfinity;
			float t = (-qb - (float)Math.Sqrt(disc)) / (2f * qa);
			return t >= 0f && t <= 1f ? t : float.PositiveInfinity;
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;

		private Vector3 HalfExtents
		{
			get
			{
				Vector3 s = Vector3.Scale(size, transform.lossyScale) * 0.5f;
				return new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z));
			}
		}

		internal override Vector3 Min { get { return transform.TransformPoint(center) - HalfExtents; } }
		internal override Vector3 Max { get { return transform.TransformPoint(center) + HalfExtents; } }

		internal override Vector3 Closest(Vector3 point)
		{
			Vector3 min = Min, max = Max;
			return new Vector3(Mathf.Clamp(point.x, min.x, max.x), Mathf.Clamp(point.y, min.y, max.y), Mathf.Clamp(point.z, min.z, max.z));
		}

		internal override float Enter(Vector3 a, Vector3 b)
		{
			Vector3 min = Min, max = Max, d = b - a;
			float near = 0f, far = 1f;
			float[] o = { a.x, a.y, a.z }, dir = { d.x, d.y, d.z }, lo = { min.x, min.y, min.z }, hi = { max.x, max.y, max.z };
			for (int i = 0; i < 3; i++)
			{
				if (Math.Abs(dir[i]) < 1e-9f)
				{
					if (o[i] < lo[i] || o[i] > hi[i])
						return float.PositiveInfinity;
					continue;
				}
				float t1 = (lo[i] - o[i]) / dir[i], t2 = (hi[i] - o[i]) / dir[i];
				near = Math.Max(near, Math.Min(t1, t2));
				far = Math.Min(far, Math.Max(t1, t2));
				if (near > far)
					return float.PositiveInfinity;
			}
			return near;
		}
	}

	public class Rigidbody : Component
	{
		public float mass = 1f;
		public bool useGravity = true;
		public bool isKinematic;
		public bool detectCollisions = true;
		public Vector3 velocity;
		public RigidbodyConstraints constraints;

		public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
		{
			if (isKinematic)
				return;
			switch (mode)
			{
				case ForceMode.Force: velocity += force / mass * Time.fixedDeltaTime; break;
				case ForceMode.Acceleration: velocity += force * Time.fixedDeltaTime; break;
				case ForceMode.Impulse: velocity += force / mass; break;
				default: velocity += force; break;
			}
		}

		public void AddRelativeForce(Vector3 force, ForceMode mode = ForceMode.Force)
		{
			AddForce(transform.rotation * force, mode);
		}

		/// <summary>
		/// Pushes away from the explosion (moved down by upwardsModifier); a radius of 0 reaches
		/// any distance at full force, a larger one falls off to nothing at its edge.
		/// </summary>
		public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier = 0f, ForceMode mode = ForceMode.Force)
		{
			Vector3 from = explosionPosition - Vector3.up * upwardsModifier;
			Vector3 offset = transform.position - from;
			float scale = 1f;
			if (explosionRadius > 0f)
			{
				float dist = Vector3.Distance(transform.position, explosionPosition);
				if (dist > explosionRadius)
					return;
				scale = 1f - dist / explosionRadius;
			}
			AddForce(offset.normalized * explosionForce * scale, mode);
		}

		/// <summary>
		/// Only moves the body. Stub bodies have no angular velocity or drag and never turn, so the
		/// FreezeRotation flags change nothing and explosion forces add no spin. Unity's bodies
		/// turn under torque and contacts.
		/// </summary>
		internal void Integrate(float dt)
		{
			velocity += Physics.gravity * (useGravity ? dt : 0f);
			if ((constraints & RigidbodyConstraints.FreezePositionX) != 0) velocity.x = 0f;
			if ((constraints & RigidbodyConstraints.FreezePositionY) != 0) velocity.y = 0f;
			if ((constraints & RigidbodyConstraints.FreezePositionZ) != 0) velocity.z = 0f;
			transform.position += velocity * dt;
		}
	}

	public class Collision
	{
		public Collider collider { get; internal set; }
		/// <summary>
		/// Always the collider's object here, while Unity's Collision.gameObject gives the object
		/// of the collider's rigidbody when there is one.
		/// </summary>
		public GameObject gameObject { get { return collider.gameObject; } }
	}

	public struct RaycastHit
	{
		public Collider collider { get; internal set; }
		/// <summary>
		/// Always the collider's transform here, while Unity's RaycastHit.transform gives the hit
		/// rigidbody's transform when there is one.
		/// </summary>
		public Transform transform { get { return collider != null ? collider.transform : null; } }
	}

	public static class LayerMask
	{
		// Unity's built-in layers, then the project's own user layers.
		private static readonly string[] s_layers = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "Terrain" };

		public static int NameToLayer(string layerName) { return Array.IndexOf(s_layers, layerName); }
	}

	public static class Physics
	{
		public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);

		private static HashSet<(Collider, Collider)> s_contacts = new HashSet<(Collider, Collider)>();
		private static readonly Dictionary<Collider, Vector3> s_lastPositions = new Dictionary<Collider, Vector3>();

		private static bool Live(Collider c)
		{
			if (c.m_destroyed || !c.m_gameObject.IsActiveInHierarchy)
				return false;
			Rigidbody rb = c.attachedRigidbody;
			return rb == null || rb.detectCollisions;
		}

		private static bool Overlaps(Collider a, Collider b)
		{
			if (a is SphereCollider sa)
				return (b.Closest(sa.WorldCenter) - sa.WorldCenter).sqrMagnitude <= sa.WorldRadius * sa.WorldRadius;
			if (b is SphereCollider)
				return Overlaps(b, a);
			Vector3 amin = a.Min, amax = a.Max, bmin = b.Min, bmax = b.Max;
			return amin.x <= bmax.x && amax.x >= bmin.x && amin.y <= bmax.y && amax.y >= bmin.y && amin.z <= bmax.z && amax.z >= bmin.z;
		}

		public static Collider[] OverlapSphere(Vector3 position, float radius)
		{
			List<Collider> found = new List<Collider>();
			foreach (Collider c in Engine.s_colliders)
			{
				if (!c.m_destroyed && c.m_gameObject.IsActiveInHierarchy && (c.Closest(position) - position).sqrMagnitude <= radius * radius)
					found.Add(c);
			}
			return found.ToArray();
		}

		/// <summary>
		/// The nearest collider the line enters; colliders that hold the start point are skipped.
		/// </summary>
		public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo)
		{
			// Every collider is tested whatever its layer, unlike Unity's Linecast, whose default
			// mask leaves out the Ignore Raycast layer.
			hitInfo = new RaycastHit();
			float nearest = float.PositiveInfinity;
			foreach (Collider c in Engine.s_colliders)
			{
				if (c.m_destroyed || !c.m_gameObject.IsActiveInHierarchy || c.Contains(start))
					continue;
				float t = c.Enter(start, end);
				if (t < nearest)
				{
					nearest = t;
					hitInfo = new RaycastHit { collider = c };
				}
			}
			return hitInfo.collider != null;
		}

		internal static void Reset()
		{
			s_contacts.Clear();
			s_lastPositions.Clear();
		}

		/// <summary>
		/// Moves the bodies, rests them on static colliders, then sends the enter messages for the
		/// pairs that started to touch. Only pairs with a moved collider are tested again.
		/// </summary>
		internal static void Step(float dt)
		{
			List<Collider> live = new List<Collider>();
			foreach (Collider c in Engine.s_colliders)
			{
				if (Live(c))
					live.Add(c);
			}

			foreach (Rigidbody rb in Engine.s_bodies.ToArray())
			{
				if (rb.m_destroyed || rb.isKinematic || !rb.m_gameObject.IsActiveInHierarchy)
					continue;
				rb.Integrate(dt);
				if (rb.detectCollisions)
					RestOnStatics(rb, live);
			}

			HashSet<Collider> moved = new HashSet<Collider>();
			foreach (Collider c in live)
			{
				Vector3 pos = c.transform.position;
				if (!s_lastPositions.TryGetValue(c, out Vector3 last) || last != pos)
					moved.Add(c);
				s_lastPositions[c] = pos;
			}

			HashSet<Collider> liveSet = new HashSet<Collider>(live);
			HashSet<(Collider, Collider)> contacts = new HashSet<(Collider, Collider)>();
			foreach ((Collider, Collider) pair in s_contacts)
			{
				if (liveSet.Contains(pair.Item1) && liveSet.Contains(pair.Item2) && !moved.Contains(pair.Item1) && !moved.Contains(pair.Item2))
					contacts.Add(pair);
			}

			List<(Collider, Collider)> entered = new List<(Collider, Collider)>();
			foreach (Collider a in moved)
			{
				Rigidbody arb = a.attachedRigidbody;
				foreach (Collider b in live)
				{
					if (a == b || a.m_gameObject == b.m_gameObject || (moved.Contains(b) && b.GetInstanceID() < a.GetInstanceID()))
						continue;
					if (arb == null && b.attachedRigidbody == null)
						continue;
					if (!Overlaps(a, b))
						continue;
					(Collider, Collider) key = a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a);
					contacts.Add(key);
					if (!s_contacts.Contains(key))
						entered.Add(key);
				}
			}
			s_contacts = contacts;
			foreach (Collider c in new List<Collider>(s_lastPositions.Keys))
			{
				if (!liveSet.Contains(c))
					s_lastPositions.Remove(c);
			}

			foreach ((Collider a, Collider b) in entered)
			{
				if (a.isTrigger || b.isTrigger)
				{
					Send(a, "OnTriggerEnter", b);
					Send(b, "OnTriggerEnter", a);
				}
				else
				{
					// Here any pair with a rigidbody gets collision messages, kinematic bodies
					// included, while Unity sends OnCollisionEnter only when at least one of the
					// two bodies is not kinematic.
					Send(a, "OnCollisionEnter", new Collision { collider = b });
					Send(b, "OnCollisionEnter", new Collision { collider = a });
				}
			}
		}

		/// <summary>
		/// To the collider's object and, where it differs, to its rigidbody's object, as in Unity.
		/// </summary>
		private static void Send(Collider target, string message, object argument)
		{
			if (target.m_destroyed || !target.m_gameObject.IsActiveInHierarchy)
				return;
			Rigidbody rb = target.attachedRigidbody;
			List<Component> receivers = new List<Component>(target.m_gameObject.m_components);
			if (rb != null && rb.m_gameObject != target.m_gameObject)
				receivers.AddRange(rb.m_gameObject.m_components);
			foreach (Component c in receivers)
			{
				if (c is MonoBehaviour mb && !mb.m_destroyed && mb.m_awoken)
					Engine.Call(mb, message, true, argument);
			}
		}

		/// <summary>
		/// Pushes a moving body out of the static solid colliders it sinks into, and stops its
		/// motion into them.
		/// </summary>
		private static void RestOnStatics(Rigidbody rb, List<Collider> live)
		{
			foreach (Collider own in rb.m_gameObject.GetComponentsInChildren<Collider>())
			{
				if (own.isTrigger)
					continue;
				foreach (Collider other in live)
				{
					// Colliders with a rigidbody are skipped, so moving bodies pass through each
					// other and through kinematic ones, where Unity would push them apart.
					if (other.isTrigger || other.attachedRigidbody != null || !Overlaps(own, other))
						continue;
					Vector3 push = Separation(own, other);
					rb.transform.position += push;
					Vector3 normal = push.normalized;
					float into = Vector3.Dot(rb.velocity, normal);
					if (into < 0f)
						rb.velocity -= normal * into;
				}
			}
		}

		private static Vector3 Separation(Collider own, Collider other)
		{
			if (own is SphereCollider s && other is SphereCollider o)
			{
				Vector3 d = s.WorldCenter - o.WorldCenter;
				float depth = s.WorldRadius + o.WorldRadius - d.magnitude;
				return (d.sqrMagnitude > 1e-10f ? d.normalized : Vector3.up) * depth;
			}
			// Boxes are axis-aligned: push out along the axis of least overlap.
			Vector3 amin = own.Min, amax = own.Max, bmin = other.Min, bmax = other.Max;
			float[] outs = { bmax.x - amin.x, amax.x - bmin.x, bmax.y - amin.y, amax.y - bmin.y, bmax.z - amin.z, amax.z - bmin.z };
			Vector3[] dirs = { Vector3.right, -Vector3.right, Vector3.up, -Vector3.up, Vector3.forward, -Vector3.forward };
			int best = 0;
			for (int i = 1; i < outs.Length; i++)
			{
				if (outs[i] < outs[best])
					best = i;
			}
			return dirs[best] * outs[best];
		}
	}
}
