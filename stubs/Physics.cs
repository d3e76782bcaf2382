// Stands in for the engine's physics: layers, colliders, rigidbodies (values only), ray queries and contact messages.
// Hooks for the host side: LayerMask.SetLayerName(int, string) and LayerMask.ResetLayerNames() (Engine.SetLayerName/Reset),
// Physics.DispatchContacts() (once per frame, trigger/collision step) and Physics.ResetContacts() (Engine.Reset).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public struct LayerMask
	{
		int mask;
		public int value { get { return mask; } set { mask = value; } }
		public static implicit operator int(LayerMask m) { return m.mask; }
		public static implicit operator LayerMask(int i) { LayerMask m = new LayerMask(); m.mask = i; return m; }

		static string[] names = new string[32];
		static LayerMask() { ResetLayerNames(); }
		internal static void SetLayerName(int layer, string name) { names[layer] = name; }
		internal static void ResetLayerNames()
		{
			names = new string[32];
			names[0] = "Default";
			names[1] = "TransparentFX";
			names[2] = "Ignore Raycast";
			names[4] = "Water";
		}
		public static int NameToLayer(string layerName)
		{
			for (int i = 0; i < 32; i++) if (names[i] == layerName) return i;
			return -1;
		}
	}

	public struct RaycastHit
	{
		public Vector3 point, normal;
		public float distance;
		public Collider collider;
		public Rigidbody rigidbody { get { return collider != null ? collider.AttachedBody() : null; } }
		public Transform transform
		{
			get
			{
				Rigidbody b = rigidbody;
				return b != null ? b.transform : collider != null ? collider.transform : null;
			}
		}
	}

	public class Collider : Component
	{
		public bool enabled = true;
		public bool isTrigger;

		public Bounds bounds { get { return WorldBounds(); } }
		internal virtual Bounds WorldBounds() { return new Bounds(transform.position, Vector3.zero); }
		// Distance along the (unit) ray to the surface, or -1; no hit when the origin is inside the shape.
		internal virtual float Cast(Ray ray, out Vector3 normal) { normal = Vector3.zero; return -1f; }

		public Vector3 ClosestPointOnBounds(Vector3 position) { return bounds.ClosestPoint(position); }

		public bool Raycast(Ray ray, out RaycastHit hitInfo, float distance)
		{
			hitInfo = new RaycastHit();
			if (!enabled || !gameObject.activeInHierarchy) return false;
			return Physics.Hit(this, ray, distance, ref hitInfo);
		}

		// The rigidbody on this object or the nearest parent with one.
		internal Rigidbody AttachedBody()
		{
			for (Transform t = transform; t != null; t = t.parent)
			{
				Rigidbody b = t.gameObject.GetComponent<Rigidbody>();
				if (b != null) return b;
			}
			return null;
		}
	}

	public class SphereCollider : Collider
	{
		public Vector3 center = Vector3.zero;
		public float radius = 0.5f;

		float WorldRadius()
		{
			Vector3 s = transform.lossyScale;
			return radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
		}
		internal override Bounds WorldBounds()
		{
			float r = WorldRadius();
			return new Bounds(transform.TransformPoint(center), new Vector3(r, r, r) * 2f);
		}
		internal override float Cast(Ray ray, out Vector3 normal)
		{
			normal = Vector3.zero;
			Vector3 c = transform.TransformPoint(center);
			float r = WorldRadius();
			Vector3 oc = ray.origin - c;
			float cc = oc.sqrMagnitude - r * r;
			if (cc <= 0f) return -1f;
			float b = Vector3.Dot(oc, ray.direction);
			float disc = b * b - cc;
			if (disc < 0f) return -1f;
			float t = -b - (float)Math.Sqrt(disc);
			if (t < 0f) return -1f;
			normal = (ray.GetPoint(t) - c).normalized;
			return t;
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center = Vector3.zero;
		public Vector3 size = Vector3.one;

		internal override Bounds WorldBounds()
		{
			Vector3 h = size * 0.5f;
			Bounds b = new Bounds(transform.TransformPoint(center - h), Vector3.zero);
			for (int i = 1; i < 8; i++)
			{
				Vector3 corner = new Vector3((i & 1) != 0 ? h.x : -h.x, (i & 2) != 0 ? h.y : -h.y, (i & 4) != 0 ? h.z : -h.z);
				b.Encapsulate(transform.TransformPoint(center + corner));
			}
			return b;
		}
		// Slab test in the box's local space; the ray parameter is the same in both spaces.
		internal override float Cast(Ray ray, out Vector3 normal)
		{
			normal = Vector3.zero;
			Transform tr = transform;
			Vector3 o = tr.InverseTransformPoint(ray.origin) - center;
			Vector3 d = tr.InverseTransformPoint(ray.origin + ray.direction) - center - o;
			Vector3 h = new Vector3(Math.Abs(size.x), Math.Abs(size.y), Math.Abs(size.z)) * 0.5f;
			if (Math.Abs(o.x) < h.x && Math.Abs(o.y) < h.y && Math.Abs(o.z) < h.z) return -1f;
			float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
			int axis = -1;
			float side = 0f;
			for (int i = 0; i < 3; i++)
			{
				if (Math.Abs(d[i]) < 1e-12f)
				{
					if (Math.Abs(o[i]) > h[i]) return -1f;
					continue;
				}
				float t1 = (-h[i] - o[i]) / d[i], t2 = (h[i] - o[i]) / d[i];
				if (t1 > t2) { float s = t1; t1 = t2; t2 = s; }
				if (t1 > tmin) { tmin = t1; axis = i; side = d[i] > 0f ? -1f : 1f; }
				if (t2 < tmax) tmax = t2;
			}
			if (axis < 0 || tmin > tmax || tmin < 0f) return -1f;
			Vector3 n = Vector3.zero;
			Vector3 ls = tr.lossyScale;
			n[axis] = ls[axis] == 0f ? side : side / ls[axis];
			normal = (tr.rotation * n).normalized;
			return tmin;
		}
	}

	public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }

	public enum RigidbodyConstraints
	{
		None = 0,
		FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8,
		FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64,
		FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126
	}

	// Holds its values; forces only change velocity (kinematic bodies ignore them).
	public class Rigidbody : Component
	{
		public Vector3 velocity = Vector3.zero;
		public float mass = 1f;
		public float drag;
		public bool isKinematic;
		public bool detectCollisions = true;
		public RigidbodyConstraints constraints = RigidbodyConstraints.None;

		public void AddForce(Vector3 force) { AddForce(force, ForceMode.Force); }
		public void AddForce(Vector3 force, ForceMode mode)
		{
			if (isKinematic) return;
			float m = mass > 0f ? mass : 1f;
			if (mode == ForceMode.Force) velocity += force * (Time.fixedDeltaTime / m);
			else if (mode == ForceMode.Acceleration) velocity += force * Time.fixedDeltaTime;
			else if (mode == ForceMode.Impulse) velocity += force / m;
			else velocity += force;
		}
		// Pushes away from position, fading linearly to nothing at radius (radius 0: no fading).
		public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius)
		{
			Vector3 d = transform.position - explosionPosition;
			float dist = d.magnitude;
			if (explosionRadius > 0f && dist > explosionRadius) return;
			float f = explosionRadius > 0f ? explosionForce * (1f - dist / explosionRadius) : explosionForce;
			AddForce((dist > 0f ? d / dist : Vector3.up) * f, ForceMode.Force);
		}
	}

	// What OnCollisionEnter receives: the other side.
	public class Collision
	{
		public Collider collider;
		public Rigidbody rigidbody;
		public GameObject gameObject { get { return rigidbody != null ? rigidbody.gameObject : collider.gameObject; } }
		public Transform transform { get { return gameObject.transform; } }
	}

	public static class Physics
	{
		public const int DefaultRaycastLayers = ~(1 << 2);

		static Collider[] Colliders() { return (Collider[])Object.FindObjectsOfType(typeof(Collider)); }

		internal static bool Hit(Collider c, Ray ray, float maxDistance, ref RaycastHit hit)
		{
			if (ray.direction == Vector3.zero) return false;
			Vector3 n;
			float t = c.Cast(ray, out n);
			if (t < 0f || t > maxDistance) return false;
			hit.point = ray.GetPoint(t);
			hit.normal = n;
			hit.distance = t;
			hit.collider = c;
			return true;
		}

		static List<RaycastHit> Cast(Ray ray, float maxDistance, int layerMask, bool all)
		{
			List<RaycastHit> hits = new List<RaycastHit>();
			foreach (Collider c in Colliders())
			{
				if (!c.enabled || ((1 << c.gameObject.layer) & layerMask) == 0) continue;
				RaycastHit h = new RaycastHit();
				if (!Hit(c, ray, maxDistance, ref h)) continue;
				if (all || hits.Count == 0) hits.Add(h);
				else if (h.distance < hits[0].distance) hits[0] = h;
			}
			if (all) hits.Sort((a, b) => a.distance.CompareTo(b.distance));
			return hits;
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance, int layerMask)
		{
			List<RaycastHit> hits = Cast(ray, distance, layerMask, false);
			hitInfo = hits.Count > 0 ? hits[0] : new RaycastHit();
			return hits.Count > 0;
		}
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance) { return Raycast(ray, out hitInfo, distance, DefaultRaycastLayers); }
		public static bool Raycast(Ray ray, out RaycastHit hitInfo) { return Raycast(ray, out hitInfo, Mathf.Infinity, DefaultRaycastLayers); }
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance, int layerMask)
		{
			return Raycast(new Ray(origin, direction), out hitInfo, distance, layerMask);
		}

		public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask)
		{
			return Raycast(new Ray(start, end - start), out hitInfo, (end - start).magnitude, layerMask);
		}

		// Nearest first.
		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float distance, int layerMask)
		{
			return Cast(new Ray(origin, direction), distance, layerMask, true).ToArray();
		}

		// Contact pairs overlapping last frame, by the two colliders' instance ids.
		static HashSet<long> touching = new HashSet<long>();

		internal static void ResetContacts() { touching.Clear(); }

		static bool Moving(Rigidbody b) { return b != null && !b.isKinematic; }

		static void Send(GameObject to, string message, object arg)
		{
			if (to != null) to.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
		}

		// Sends to the collider's object and, when the rigidbody sits on another object, to that one too.
		static void SendTrigger(Collider self, Rigidbody body, Collider other, string message)
		{
			Send(self.gameObject, message, other);
			if (body != null && body.gameObject != self.gameObject) Send(body.gameObject, message, other);
		}

		// By overlap of world bounds: OnTriggerEnter once and OnTriggerStay every frame (the first included)
		// while a trigger overlaps another collider; OnCollisionEnter once when two solid colliders start to
		// overlap and one belongs to a non-kinematic rigidbody. A rigidbody with detectCollisions off takes no part.
		internal static void DispatchContacts()
		{
			List<Collider> cs = new List<Collider>();
			List<Rigidbody> bodies = new List<Rigidbody>();
			List<Bounds> boxes = new List<Bounds>();
			foreach (Collider c in Colliders())
			{
				if (!c.enabled) continue;
				Rigidbody b = c.AttachedBody();
				if (b != null && !b.detectCollisions) continue;
				cs.Add(c);
				bodies.Add(b);
				boxes.Add(c.bounds);
			}
			HashSet<long> now = new HashSet<long>();
			List<int[]> enters = new List<int[]>(), stays = new List<int[]>();
			for (int i = 0; i < cs.Count; i++)
			{
				for (int j = i + 1; j < cs.Count; j++)
				{
					if (cs[i].gameObject == cs[j].gameObject) continue;
					if (bodies[i] != null && bodies[i] == bodies[j]) continue;
					bool trigger = cs[i].isTrigger || cs[j].isTrigger;
					// Trigger pairs need no rigidbody here, while Unity sends trigger messages
					// only when at least one side has a rigidbody.
					if (!trigger && !Moving(bodies[i]) && !Moving(bodies[j])) continue;
					// Overlap is tested on axis-aligned world bounds, so two spheres whose boxes
					// touch only at the corners still count, while Unity tests the shapes
					// themselves.
					if (!boxes[i].Intersects(boxes[j])) continue;
					int a = cs[i].GetInstanceID(), b = cs[j].GetInstanceID();
					long key = a < b ? ((long)a << 32) | (uint)b : ((long)b << 32) | (uint)a;
					now.Add(key);
					int[] pair = new int[] { i, j, trigger ? 1 : 0 };
					if (!touching.Contains(key)) enters.Add(pair);
					if (trigger) stays.Add(pair);
				}
			}
			touching = now;
			foreach (int[] p in enters)
			{
				Collider x = cs[p[0]], y = cs[p[1]];
				if (p[2] == 1)
				{
					SendTrigger(x, bodies[p[0]], y, "OnTriggerEnter");
					SendTrigger(y, bodies[p[1]], x, "OnTriggerEnter");
				}
				else
				{
					Collision cx = new Collision(), cy = new Collision();
					cx.collider = y; cx.rigidbody = bodies[p[1]];
					cy.collider = x; cy.rigidbody = bodies[p[0]];
					Send(bodies[p[0]] != null ? bodies[p[0]].gameObject : x.gameObject, "OnCollisionEnter", cx);
					Send(bodies[p[1]] != null ? bodies[p[1]].gameObject : y.gameObject, "OnCollisionEnter", cy);
				}
			}
			foreach (int[] p in stays)
			{
				SendTrigger(cs[p[0]], bodies[p[0]], cs[p[1]], "OnTriggerStay");
				SendTrigger(cs[p[1]], bodies[p[1]], cs[p[0]], "OnTriggerStay");
			}
		}
	}
}
