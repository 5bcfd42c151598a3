// Stand-in for the Unity engine: plain 2D physics. Bodies move by their velocities; colliders touch
// when their bounding circles overlap, and the scripts of both objects hear of it once.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
	public class Rigidbody2D : Component {
		public Vector2 velocity;
		public float angularVelocity;
		public Vector2 centerOfMass;
		[NonSerialized] Vector2? moveTo;

		public void MovePosition(Vector2 position) => moveTo = position;

		/// <summary>
		/// Unlike Unity, no gravity acts here and nothing slows or stops a body: it moves only by
		/// its velocity or a MovePosition target, and solid colliders pass through each other.
		/// </summary>
		internal void Step(float deltaTime) {
			Vector3 p = transform.position;
			transform.position = moveTo.HasValue ? new Vector3(moveTo.Value.x, moveTo.Value.y, p.z) : p + (Vector3)velocity * deltaTime;
			transform.rotation = Quaternion.Euler(0, 0, angularVelocity * deltaTime) * transform.rotation;
			moveTo = null;
		}
	}

	public class Collider2D : Component {
		public Vector2 offset;
		public bool isTrigger;

		internal virtual float Radius => 0.5f;

		internal Vector3 Center => transform.position + transform.rotation * (Vector3)offset;

		internal float Reach {
			get {
				Vector3 s = transform.localScale;
				return Radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y));
			}
		}
	}

	public class BoxCollider2D : Collider2D {
		public Vector2 size = new Vector2(1, 1);
		internal override float Radius => Math.Max(size.x, size.y) / 2;
	}

	public class CapsuleCollider2D : Collider2D {
		public Vector2 size = new Vector2(0.5f, 1);
		internal override float Radius => Math.Max(size.x, size.y) / 2;
	}

	public class CircleCollider2D : Collider2D {
		public float radius = 0.5f;
		internal override float Radius => radius;
	}

	public class Collision2D {
		public GameObject gameObject { get; }
		internal Collision2D(GameObject gameObject) { this.gameObject = gameObject; }
	}

	public static class Physics2D {
		static readonly HashSet<(Collider2D, Collider2D)> ignored = new HashSet<(Collider2D, Collider2D)>();
		static HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();

		public static void IgnoreCollision(Collider2D collider1, Collider2D collider2, bool ignore = true) {
			if (ignore) {
				ignored.Add((collider1, collider2));
			} else {
				ignored.Remove((collider1, collider2));
				ignored.Remove((collider2, collider1));
			}
		}

		public static bool GetIgnoreCollision(Collider2D collider1, Collider2D collider2) =>
			ignored.Contains((collider1, collider2)) || ignored.Contains((collider2, collider1));

		internal static void Clear() {
			ignored.Clear();
			touching.Clear();
		}

		internal static void Step(float deltaTime, List<GameObject> live) {
			foreach (Rigidbody2D body in live.SelectMany(o => o.components.OfType<Rigidbody2D>())) body.Step(deltaTime);
			List<Collider2D> colliders = live.SelectMany(o => o.components.OfType<Collider2D>()).ToList();
			var now = new HashSet<(Collider2D, Collider2D)>();
			for (int i = 0; i < colliders.Count; i++) {
				for (int j = i + 1; j < colliders.Count; j++) {
					Collider2D a = colliders[i], b = colliders[j];
					if (a.gameObject == b.gameObject || GetIgnoreCollision(a, b)) continue;
					if (!a.gameObject.activeInHierarchy || !b.gameObject.activeInHierarchy) continue;
					if ((a.Center - b.Center).magnitude >= a.Reach + b.Reach) continue;
					now.Add((a, b));
					// Unity also sends Stay and Exit messages; this stub sends only the Enter
					// ones, once when a pair starts touching.
					if (touching.Contains((a, b)) || touching.Contains((b, a))) continue;
					if (a.isTrigger || b.isTrigger) {
						Tell(a.gameObject, "OnTriggerEnter2D", b);
						Tell(b.gameObject, "OnTriggerEnter2D", a);
					} else {
						Tell(a.gameObject, "OnCollisionEnter2D", new Collision2D(b.gameObject));
						Tell(b.gameObject, "OnCollisionEnter2D", new Collision2D(a.gameObject));
					}
				}
			}
			touching = now;
		}

		static void Tell(GameObject go, string message, object arg) {
			foreach (MonoBehaviour b in go.components.OfType<MonoBehaviour>().ToList()) Engine.Call(b, message, arg);
		}
	}
}
