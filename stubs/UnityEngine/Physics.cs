// Stand-in for the Unity engine's 2D physics, plain: Rigidbody2D integrates velocity, forces,
// gravity, drag and spin (kinematic bodies don't move by themselves); colliders are boxes, circles
// and polygons by their bounds; point and circle queries with layer masks; OnTriggerEnter2D when a
// trigger starts to overlap another collider. The only collision response: a moving body's live
// collider is held out of solid colliders that have no body, such as a floor.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum ForceMode2D { Force, Impulse }

	public class Rigidbody2D : Component
	{
		public Vector2 velocity;
		public float angularVelocity;
		public float mass = 1;
		public float drag;
		public float angularDrag = 0.05f;
		public float gravityScale = 1;
		public bool isKinematic;
		public Vector2 centerOfMass;
		[NonSerialized] Vector2 force;

		public void AddForce(Vector2 f) { AddForce(f, ForceMode2D.Force); }
		public void AddForce(Vector2 f, ForceMode2D mode)
		{
			if (mode == ForceMode2D.Impulse) velocity += f / mass;
			else force += f;
		}
		/// <summary>
		/// Sets the transform at once, so the body is there before the next step; Unity instead
		/// moves the body there during the next physics update.
		/// </summary>
		public void MovePosition(Vector2 p) { transform.position = new Vector3(p.x, p.y, transform.position.z); }
		/// <summary>
		/// Bodies never sleep in this stub, so this does nothing; Unity's WakeUp wakes a sleeping
		/// body.
		/// </summary>
		public void WakeUp() { }

		internal void Integrate(float dt)
		{
			if (isKinematic) { force = Vector2.zero; return; }
			velocity += (Physics2D.gravity * gravityScale + force / mass) * dt;
			velocity *= 1f / (1f + drag * dt);
			angularVelocity *= 1f / (1f + angularDrag * dt);
			force = Vector2.zero;
			transform.position += (Vector3)(velocity * dt);
			transform.Rotate(0, 0, angularVelocity * dt);
		}
	}

	public abstract class Collider2D : Behaviour
	{
		public bool isTrigger;
		public Vector2 offset;
		internal abstract Vector2 HalfSize { get; }
		internal Vector2 Center { get { return transform.TransformPoint(offset); } }
		internal Vector2 Half { get { var s = transform.lossyScale; var h = HalfSize; return new Vector2(Math.Abs(h.x * s.x), Math.Abs(h.y * s.y)); } }

		internal virtual bool Contains(Vector2 p)
		{
			Vector2 c = Center, h = Half;
			return Math.Abs(p.x - c.x) <= h.x && Math.Abs(p.y - c.y) <= h.y;
		}

		internal bool Overlaps(Collider2D o)
		{
			Vector2 a = Center, b = o.Center, ha = Half, hb = o.Half;
			return Math.Abs(a.x - b.x) <= ha.x + hb.x && Math.Abs(a.y - b.y) <= ha.y + hb.y;
		}

		internal bool Live { get { return enabled && !destroyed && gameObject.activeInHierarchy; } }
	}

	public class BoxCollider2D : Collider2D
	{
		public Vector2 size = new Vector2(1, 1);
		internal override Vector2 HalfSize { get { return size * 0.5f; } }
	}

	public class CircleCollider2D : Collider2D
	{
		public float radius = 0.5f;
		internal override Vector2 HalfSize { get { return new Vector2(radius, radius); } }
		internal override bool Contains(Vector2 p) { return (p - Center).magnitude <= Half.x; }
	}

	public class PolygonCollider2D : Collider2D
	{
		public Vector2[] points = { new Vector2(-0.5f, -0.5f), new Vector2(0.5f, 0.5f) };
		internal override Vector2 HalfSize
		{
			get { return new Vector2(points.Max(p => Math.Abs(p.x)), points.Max(p => Math.Abs(p.y))); }
		}
	}

	public struct RaycastHit2D
	{
		public Collider2D collider;
		public Vector2 point;
		public Transform transform { get { return collider != null ? collider.transform : null; } }
		public static implicit operator bool(RaycastHit2D h) { return h.collider != null; }
	}

	public static class Physics2D
	{
		public static Vector2 gravity = new Vector2(0, -9.81f);
		public const int DefaultRaycastLayers = ~4;
		static HashSet<long> touching = new HashSet<long>();

		static IEnumerable<Collider2D> Colliders(int mask)
		{
			return Engine.AllObjects().Where(g => g.activeInHierarchy && (mask & (1 << g.layer)) != 0)
				.SelectMany(g => g.components.OfType<Collider2D>()).Where(c => c.Live).ToList();
		}

		/// <summary>A zero direction tests the point; otherwise steps along the ray.</summary>
		public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			var cols = Colliders(layerMask);
			// The ray is only sampled every 0.1 units, at most 2000 steps (200 units), and the hit
			// point is that sample; Unity tests the exact segment and gives the surface point, so
			// thin colliders can be missed here.
			int steps = direction.sqrMagnitude == 0 ? 0 : (int)Math.Min(Math.Max(distance, 0) * 10, 2000);
			Vector2 d = direction.sqrMagnitude == 0 ? Vector2.zero : direction / direction.magnitude;
			for (int i = 0; i <= steps; i++)
			{
				Vector2 p = origin + d * (i * 0.1f);
				var c = cols.LastOrDefault(k => k.Contains(p));
				if (c != null) return new RaycastHit2D { collider = c, point = p };
			}
			return new RaycastHit2D();
		}

		public static Collider2D OverlapPoint(Vector2 point, int layerMask = DefaultRaycastLayers)
		{
			return Colliders(layerMask).LastOrDefault(c => c.Contains(point));
		}

		public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = DefaultRaycastLayers)
		{
			return Colliders(layerMask).Where(c => (c.Center - point).magnitude <= radius + Math.Max(c.Half.x, c.Half.y)).ToArray();
		}

		internal static void Step(float dt)
		{
			var bodies = Engine.AllObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<Rigidbody2D>()).ToList();
			foreach (var rb in bodies)
				if (!rb.destroyed) rb.Integrate(dt);

			// A moving body's live collider is pushed out of a solid collider that has no body (a floor),
			// along the shorter way, and stops moving into it.
			var cols = Colliders(-1);
			var solids = cols.Where(c => !c.isTrigger && c.gameObject.GetComponent<Rigidbody2D>() == null).ToList();
			foreach (var rb in bodies.Where(b => !b.destroyed && !b.isKinematic))
				foreach (var c in rb.gameObject.components.OfType<Collider2D>().Where(k => k.Live && !k.isTrigger))
					foreach (var s in solids.Where(s => c.Overlaps(s)))
					{
						Vector2 d = c.Center - s.Center, depth = c.Half + s.Half - new Vector2(Math.Abs(d.x), Math.Abs(d.y));
						Vector2 push = depth.x < depth.y ? new Vector2(Math.Sign(d.x) * depth.x, 0) : new Vector2(0, Math.Sign(d.y) * depth.y);
						rb.transform.position += (Vector3)push;
						if (push.x * rb.velocity.x < 0) rb.velocity.x = 0;
						if (push.y * rb.velocity.y < 0) rb.velocity.y = 0;
					}

			var triggers = cols.Where(c => c.isTrigger).ToList();
			var now = new HashSet<long>();
			foreach (var t in triggers)
				foreach (var o in cols)
				{
					// No body is needed on either side and no OnTriggerStay2D or OnTriggerExit2D
					// is sent; Unity needs a Rigidbody2D on one of the pair and sends all three.
					if (o == t || o.gameObject == t.gameObject || !t.Overlaps(o)) continue;
					if (o.isTrigger && o.GetHashCode() < t.GetHashCode()) continue;
					long key = ((long)t.GetHashCode() << 32) ^ (uint)o.GetHashCode();
					now.Add(key);
					if (touching.Contains(key)) continue;
					foreach (var mb in t.gameObject.components.OfType<MonoBehaviour>().ToList()) if (mb.isActiveAndEnabled) Engine.Invoke(mb, "OnTriggerEnter2D", o);
					if (!o.Live || !t.Live) continue;
					foreach (var mb in o.gameObject.components.OfType<MonoBehaviour>().ToList()) if (mb.isActiveAndEnabled) Engine.Invoke(mb, "OnTriggerEnter2D", t);
				}
			touching = now;
		}
	}
}
