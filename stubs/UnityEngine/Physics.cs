// Stand-in for the Unity engine: plain physics on flat ground. Not a physics engine: box colliders
// (oriented boxes), wheel colliders and rigid bodies that move by their forces on the plane y = 0;
// box overlaps give trigger and collision messages; rays are tested against boxes by layer mask.
using System;
using System.Collections.Generic;

namespace UnityEngine {

public enum CollisionDetectionMode { Discrete, Continuous, ContinuousDynamic }

public struct JointSpring {
	public float spring;
	public float damper;
}

public struct WheelFrictionCurve {
	public float extremumSlip;
	public float extremumValue;
	public float asymptoteSlip;
	public float asymptoteValue;
	public float stiffness;
}

public struct WheelHit {
	public Vector3 point;
	public float force;
}

public struct RaycastHit {
	public Vector3 point;
	public float distance;
	public Collider collider;
	public Transform transform { get { return collider != null ? collider.transform : null; } }
	public Rigidbody rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }
}

public struct ContactPoint {
	public Vector3 point;
	public Vector3 normal;		// out of the other collider, towards this one
	public Collider otherCollider;
}

public class Collision {
	public Vector3 relativeVelocity;
	public ContactPoint[] contacts;
}

/// A body moved by the physics step: forces (in newtons) gathered between steps, gravity, drag,
/// the sideways grip of its grounded wheels; it turns only about the vertical and rests on y = 0.
public class Rigidbody : Component {
	public Vector3 velocity;
	public Vector3 angularVelocity;		// radians per second; only its y part is used
	public Vector3 centerOfMass;		// local
	public float mass = 1f;
	public float drag;
	public bool isKinematic;
	public CollisionDetectionMode collisionDetectionMode;
	[NonSerialized] internal Vector3 force, torque;

	public Vector3 position { get { return transform.position; } }

	public void AddForce(Vector3 f) {
		force += f;
	}

	public void AddRelativeForce(Vector3 f) {
		force += transform.TransformDirection(f);
	}

	public void AddForceAtPosition(Vector3 f, Vector3 point) {
		force += f;
		torque += Vector3.Cross(point - transform.TransformPoint(centerOfMass), f);
	}

	public Vector3 GetPointVelocity(Vector3 point) {
		return velocity + Vector3.Cross(angularVelocity, point - transform.TransformPoint(centerOfMass));
	}

	internal void Step(float dt, WheelCollider[] wheels, BoxCollider[] boxes) {
		Transform t = transform;
		Vector3 com = t.TransformPoint(centerOfMass);
		List<WheelCollider> mine = new List<WheelCollider>();
		foreach (WheelCollider w in wheels)
			if (w.enabled && (object)w.attachedRigidbody == this) mine.Add(w);
		List<Physics.Box> own = new List<Physics.Box>();
		foreach (BoxCollider b in boxes)
			if (b.enabled && (object)b.attachedRigidbody == this) own.Add(Physics.MakeBox(b));

		// Yaw inertia of the first own box (m/3 times its half sizes squared across the vertical), else a unit cube's.
		float inertia = mass / 6f;
		if (own.Count > 0) {
			inertia = 0f;
			for (int k = 0; k < 3; k++)
				inertia += mass / 3f * own[0].e[k] * own[0].e[k] * (1f - own[0].u[k].y * own[0].u[k].y);
			if (inertia <= 0f) inertia = mass / 6f;
		}

		velocity += (force / mass + Physics.gravity) * dt;
		velocity *= Mathf.Clamp01(1f - drag * dt);
		angularVelocity = new Vector3(0f, angularVelocity.y + torque.y / inertia * dt, 0f);

		// Each grounded wheel takes away stiffness * GRIP * dt of the sideways velocity (along its
		// transform's x axis, flattened) and of the spin about the vertical.
		foreach (WheelCollider w in mine) {
			if (!w.isGrounded) continue;
			Vector3 side = w.transform.right;
			side.y = 0f;
			if (side.sqrMagnitude < 1e-6f) continue;
			side = side.normalized;
			float f = Mathf.Clamp01(w.sidewaysFriction.stiffness * Physics.GRIP * dt);
			velocity -= side * (Vector3.Dot(velocity, side) * f);
			angularVelocity *= 1f - f;
		}

		t.position += velocity * dt;
		if (angularVelocity.y != 0f)
			t.RotateAround(com + velocity * dt, Vector3.up, angularVelocity.y * Mathf.Rad2Deg * dt);

		// Rest on the ground: on the wheels' bottoms, else on the boxes, else on the position.
		float low = float.MaxValue;
		foreach (WheelCollider w in mine) low = Math.Min(low, w.Bottom());
		if (mine.Count == 0)
			foreach (Physics.Box b in own) low = Math.Min(low, b.ctr.y - b.Extents().y);
		if (low == float.MaxValue) low = t.position.y;
		if (low < 0f) {
			t.position += Vector3.up * -low;
			if (velocity.y < 0f) velocity.y = 0f;
		}
	}
}

public class Collider : Component {
	public bool enabled = true;
	public bool isTrigger;

	/// World axis-aligned box around the collider.
	public Bounds bounds {
		get {
			BoxCollider b = this as BoxCollider;
			if (b == null) return new Bounds(transform.position, Vector3.zero);
			Physics.Box x = Physics.MakeBox(b);
			return new Bounds(x.ctr, x.Extents() * 2f);
		}
	}

	/// The body this collider moves with: the nearest Rigidbody on its object or a parent.
	internal Rigidbody attachedRigidbody {
		get {
			for (Transform t = transform; t != null; t = t.parent) {
				Rigidbody r = t.GetComponent(typeof(Rigidbody)) as Rigidbody;
				if (r != null) return r;
			}
			return null;
		}
	}

	public bool Raycast(Ray ray, out RaycastHit hitInfo, float distance) {
		hitInfo = new RaycastHit();
		BoxCollider b = this as BoxCollider;
		return b != null && Physics.RayBox(Physics.MakeBox(b), ray.origin, ray.direction.normalized, distance, ref hitInfo);
	}
}

public class BoxCollider : Collider {
	public Vector3 center;
	public Vector3 size = Vector3.one;
}

/// A wheel on flat ground: it touches when its bottom (centre minus radius) is within
/// suspensionDistance of y = 0. Its sideways direction is its transform's x axis, so the wheel's
/// transform has z along the car's driving direction and y up, as the engine's wheels do.
public class WheelCollider : Collider {
	public float radius;
	public float suspensionDistance;
	public JointSpring suspensionSpring;
	public WheelFrictionCurve forwardFriction;
	public WheelFrictionCurve sidewaysFriction;

	internal float Bottom() {
		return transform.position.y - radius;
	}

	public bool isGrounded { get { return enabled && Bottom() <= suspensionDistance; } }

	/// The ground point under the wheel, and the spring's force for its compression.
	public bool GetGroundHit(out WheelHit hit) {
		hit = new WheelHit();
		if (!isGrounded) return false;
		Vector3 p = transform.position;
		hit.point = new Vector3(p.x, 0f, p.z);
		hit.force = suspensionSpring.spring * Mathf.Clamp(suspensionDistance - Bottom(), 0f, suspensionDistance);
		return true;
	}
}

public static class Physics {
	internal static readonly Vector3 gravity = new Vector3(0f, -9.81f, 0f);
	internal const float GRIP = 2.5f;		// sideways grip per unit stiffness per wheel, 1/s
	private const float SKIN = 0.02f;		// boxes this close still touch (OnCollisionStay)

	private static HashSet<long> touching = new HashSet<long>();
	private static Dictionary<long, Collider[]> inside = new Dictionary<long, Collider[]>();

	/// A box collider in world space: centre, unit axes and half sizes.
	internal class Box {
		public Collider c;
		public Rigidbody rb;
		public Vector3 ctr;
		public Vector3[] u = new Vector3[3];
		public float[] e = new float[3];

		public float Radius(Vector3 axis) {
			return e[0] * Mathf.Abs(Vector3.Dot(u[0], axis)) + e[1] * Mathf.Abs(Vector3.Dot(u[1], axis))
				+ e[2] * Mathf.Abs(Vector3.Dot(u[2], axis));
		}

		public Vector3 Extents() {
			return new Vector3(Radius(Vector3.right), Radius(Vector3.up), Radius(Vector3.forward));
		}

		public Vector3 Closest(Vector3 p) {
			Vector3 q = ctr;
			for (int k = 0; k < 3; k++)
				q += u[k] * Mathf.Clamp(Vector3.Dot(p - ctr, u[k]), -e[k], e[k]);
			return q;
		}

		public float InvMass { get { return rb != null && !rb.isKinematic ? 1f / rb.mass : 0f; } }
		public Vector3 Velocity { get { return rb != null ? rb.velocity : Vector3.zero; } }
	}

	internal static Box MakeBox(BoxCollider b) {
		Transform t = b.transform;
		Box x = new Box();
		x.c = b;
		x.rb = b.attachedRigidbody;
		x.ctr = t.TransformPoint(b.center);
		Vector3[] dirs = { Vector3.right, Vector3.up, Vector3.forward };
		float[] half = { b.size.x * 0.5f, b.size.y * 0.5f, b.size.z * 0.5f };
		for (int k = 0; k < 3; k++) {
			x.u[k] = t.TransformDirection(dirs[k]).normalized;
			x.e[k] = Mathf.Abs(Vector3.Dot(t.TransformPoint(b.center + dirs[k] * half[k]) - x.ctr, x.u[k]));
		}
		return x;
	}

	/// Slab test; a ray starting inside the box does not hit it.
	internal static bool RayBox(Box x, Vector3 origin, Vector3 dir, float distance, ref RaycastHit hit) {
		float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
		Vector3 rel = origin - x.ctr;
		for (int k = 0; k < 3; k++) {
			float p = Vector3.Dot(rel, x.u[k]), q = Vector3.Dot(dir, x.u[k]);
			if (Mathf.Abs(q) < 1e-9f) {
				if (Mathf.Abs(p) > x.e[k]) return false;
				continue;
			}
			float t1 = (-x.e[k] - p) / q, t2 = (x.e[k] - p) / q;
			tmin = Math.Max(tmin, Math.Min(t1, t2));
			tmax = Math.Min(tmax, Math.Max(t1, t2));
		}
		if (tmin > tmax || tmin < 0f || tmin > distance) return false;
		hit.point = origin + dir * tmin;
		hit.distance = tmin;
		hit.collider = x.c;
		return true;
	}

	public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance, int layerMask) {
		hitInfo = new RaycastHit();
		Vector3 dir = direction.normalized;
		bool found = false;
		foreach (BoxCollider b in (BoxCollider[])Object.FindObjectsOfType(typeof(BoxCollider))) {
			if (!b.enabled || (layerMask & (1 << b.gameObject.layer)) == 0) continue;
			RaycastHit h = new RaycastHit();
			if (RayBox(MakeBox(b), origin, dir, found ? hitInfo.distance : distance, ref h)) {
				hitInfo = h;
				found = true;
			}
		}
		return found;
	}

	public static bool Raycast(Vector3 origin, Vector3 direction, float distance, int layerMask) {
		RaycastHit hit;
		return Raycast(origin, direction, out hit, distance, layerMask);
	}

	/// By default every layer but the engine's "Ignore Raycast" (2).
	public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance = float.PositiveInfinity, int layerMask = ~(1 << 2)) {
		return Raycast(ray.origin, ray.direction, out hitInfo, distance, layerMask);
	}

	/// One fixed step: move the bodies, then find the boxes' overlaps and send their messages.
	internal static void Simulate(float dt) {
		WheelCollider[] wheels = (WheelCollider[])Object.FindObjectsOfType(typeof(WheelCollider));
		BoxCollider[] boxes = (BoxCollider[])Object.FindObjectsOfType(typeof(BoxCollider));
		foreach (Rigidbody rb in (Rigidbody[])Object.FindObjectsOfType(typeof(Rigidbody))) {
			if (!rb.isKinematic) rb.Step(dt, wheels, boxes);
			rb.force = rb.torque = Vector3.zero;
		}

		List<Box> live = new List<Box>();
		HashSet<int> alive = new HashSet<int>();
		foreach (BoxCollider b in boxes) {
			if (!b.enabled) continue;
			live.Add(MakeBox(b));
			alive.Add(b.GetInstanceID());
		}

		HashSet<long> nowTouching = new HashSet<long>();
		Dictionary<long, Collider[]> nowInside = new Dictionary<long, Collider[]>();
		for (int i = 0; i < live.Count; i++) {
			for (int j = i + 1; j < live.Count; j++) {
				Box a = live[i], b = live[j];
				if ((object)a.rb == (object)b.rb) continue;		// both static, or one body
				bool trigger = a.c.isTrigger || b.c.isTrigger;
				float ia = a.InvMass, ib = b.InvMass;
				if (!trigger && ia + ib == 0f) continue;
				Vector3 n;
				float pen;
				if (!Overlap(a, b, trigger ? 0f : SKIN, out n, out pen)) continue;
				long key = Key(a.c, b.c);
				if (trigger) {
					nowInside[key] = new Collider[] { a.c, b.c };
					if (!inside.ContainsKey(key)) {
						Send(a.c, "OnTriggerEnter", b.c);
						Send(b.c, "OnTriggerEnter", a.c);
					}
					continue;
				}
				nowTouching.Add(key);
				Vector3 rv = a.Velocity - b.Velocity;
				// Push apart by mass, and take away the closing speed along the normal.
				if (pen > 0f) {
					if (ia > 0f) a.rb.transform.position += n * (pen * ia / (ia + ib));
					if (ib > 0f) b.rb.transform.position -= n * (pen * ib / (ia + ib));
				}
				float closing = Vector3.Dot(rv, n);
				if (closing < 0f) {
					float imp = -closing / (ia + ib);
					if (ia > 0f) a.rb.velocity += n * (imp * ia);
					if (ib > 0f) b.rb.velocity -= n * (imp * ib);
				}
				string msg = touching.Contains(key) ? "OnCollisionStay" : "OnCollisionEnter";
				Send(a.c, msg, Contact(b, a.ctr, n, rv));
				Send(b.c, msg, Contact(a, b.ctr, -n, -rv));
			}
		}
		foreach (KeyValuePair<long, Collider[]> kv in inside) {
			Collider a = kv.Value[0], b = kv.Value[1];
			if (nowInside.ContainsKey(kv.Key) || !alive.Contains(a.GetInstanceID()) || !alive.Contains(b.GetInstanceID()))
				continue;
			Send(a, "OnTriggerExit", b);
			Send(b, "OnTriggerExit", a);
		}
		touching = nowTouching;
		inside = nowInside;
	}

	/// Separating axis test of two boxes; n is the axis of least penetration, pointing from b to a.
	private static bool Overlap(Box a, Box b, float skin, out Vector3 n, out float pen) {
		n = Vector3.up;
		pen = float.MaxValue;
		Vector3 d = a.ctr - b.ctr;
		for (int k = 0; k < 15; k++) {
			Vector3 axis = k < 3 ? a.u[k] : k < 6 ? b.u[k - 3] : Vector3.Cross(a.u[(k - 6) / 3], b.u[(k - 6) % 3]);
			if (axis.sqrMagnitude < 1e-6f) continue;
			axis = axis.normalized;
			float dist = Vector3.Dot(d, axis);
			float p = a.Radius(axis) + b.Radius(axis) - Mathf.Abs(dist);
			if (p < -skin) return false;
			if (p < pen) {
				pen = p;
				n = dist < 0f ? -axis : axis;
			}
		}
		return true;
	}

	private static Collision Contact(Box other, Vector3 ownCentre, Vector3 normal, Vector3 relativeVelocity) {
		Collision c = new Collision();
		c.relativeVelocity = relativeVelocity;
		ContactPoint cp = new ContactPoint();
		cp.point = other.Closest(ownCentre);
		cp.normal = normal;
		cp.otherCollider = other.c;
		c.contacts = new ContactPoint[] { cp };
		return c;
	}

	private static long Key(Collider a, Collider b) {
		int x = a.GetInstanceID(), y = b.GetInstanceID();
		return x < y ? ((long)x << 32) | (uint)y : ((long)y << 32) | (uint)x;
	}

	/// To the collider's object, and to its body's object when that is another one.
	private static void Send(Collider c, string message, object arg) {
		c.gameObject.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
		Rigidbody r = c.attachedRigidbody;
		if (r != null && (object)r.gameObject != (object)c.gameObject)
			r.gameObject.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
	}
}

}
