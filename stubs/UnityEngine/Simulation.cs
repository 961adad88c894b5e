// Stand-in for Unity's physics step, which Engine runs after each FixedUpdate. A Rigidbody
// that is not kinematic moves by its velocity (force, gravity and drag applied first). A trigger
// collider that comes to overlap another collider sends OnTriggerEnter(Collider) to the scripts of
// both objects, when at least one of the two has a Rigidbody (Unity's rule). A body stops against
// the box colliders that have no Rigidbody (walls); bodies do not collide with each other.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	static class Simulation
	{
		static readonly Vector3 gravity = new Vector3(0, -9.81f, 0);
		static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

		internal static void Step(float dt)
		{
			GameObject[] active = Engine.Objects().Where(go => go.activeInHierarchy).ToArray();
			foreach (Rigidbody body in active.Select(go => go.rigidbody).Where(b => b != null))
			{
				if (!body.isKinematic)
				{
					body.velocity += body.force / body.mass * dt + (body.useGravity ? gravity * dt : Vector3.zero);
					body.velocity *= Mathf.Clamp01(1f - body.drag * dt);
					if (!body.sleeping)
					{
						body.transform.position += body.velocity * dt;
					}
				}
				body.force = Vector3.zero;
			}

			Collider[] colliders = active.SelectMany(go => go.GetComponents<Collider>()).Where(c => c.enabled).ToArray();
			foreach (Collider c in colliders.Where(c => !c.isTrigger && Body(c) != null && !Body(c).isKinematic))
			{
				foreach (BoxCollider wall in colliders.OfType<BoxCollider>().Where(w => !w.isTrigger && Body(w) == null))
				{
					Vector3 normal = c.transform.position - wall.ClosestPoint(c.transform.position);
					float depth = c.Reach - normal.magnitude;
					if (depth > 0 && normal.sqrMagnitude > 0)
					{
						Rigidbody body = Body(c);
						normal.Normalize();
						body.transform.position += normal * depth;
						body.velocity -= normal * Mathf.Min(0f, Vector3.Dot(body.velocity, normal));
					}
				}
			}
			HashSet<(Collider, Collider)> now = new HashSet<(Collider, Collider)>();
			for (int i = 0; i < colliders.Length; i++)
			{
				for (int j = i + 1; j < colliders.Length; j++)
				{
					Collider a = colliders[i], b = colliders[j];
					Rigidbody ra = Body(a), rb = Body(b);
					if ((a.isTrigger || b.isTrigger) && (ra != null || rb != null) && ra != rb && a.gameObject != b.gameObject
						&& (b.Distance(a.transform.position) <= a.Reach || a.Distance(b.transform.position) <= b.Reach))
					{
						now.Add((a, b));
					}
				}
			}
			foreach ((Collider, Collider) pair in now.Where(p => !touching.Contains(p)).ToArray())
			{
				Enter(pair.Item1, pair.Item2);
				Enter(pair.Item2, pair.Item1);
			}
			touching = now;
		}

		// the Rigidbody the collider moves with: its own, or its parents'
		static Rigidbody Body(Collider c)
		{
			for (Transform t = c.transform; t != null; t = t.parent)
			{
				if (t.gameObject.rigidbody != null)
				{
					return t.gameObject.rigidbody;
				}
			}
			return null;
		}

		// disabled scripts get the message too, as in Unity
		static void Enter(Collider self, Collider other)
		{
			foreach (Component c in self.gameObject.components.ToArray())
			{
				if (c is MonoBehaviour && !c.destroyed && c.awoken && !self.destroyed && !other.destroyed)
				{
					Engine.Send(c, "OnTriggerEnter", other);
				}
			}
		}
	}
}
