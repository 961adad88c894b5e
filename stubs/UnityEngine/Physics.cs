// Stand-in for Unity's physics components. Colliders keep their shapes and
// Physics.OverlapSphere tests them; Simulation.cs moves the Rigidbodies and sends the triggers.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled = true;
		public bool isTrigger;

		// how far the shape reaches out from its centre (a sphere's radius)
		internal virtual float Reach { get { return 0f; } }

		// the distance from a world point to the surface of this collider (0 inside)
		internal virtual float Distance(Vector3 point)
		{
			return Vector3.Distance(point, transform.position);
		}
	}

	public class SphereCollider : Collider
	{
		public float radius = 0.5f;

		internal override float Reach
		{
			get
			{
				Vector3 s = transform.lossyScale;
				return radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
			}
		}

		internal override float Distance(Vector3 point)
		{
			return Mathf.Max(0f, Vector3.Distance(point, transform.position) - Reach);
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 size = Vector3.one;

		internal override float Distance(Vector3 point)
		{
			return Vector3.Distance(point, ClosestPoint(point));
		}

		// the point of the box nearest to a world point
		internal Vector3 ClosestPoint(Vector3 point)
		{
			Vector3 local = transform.InverseTransformPoint(point);
			Vector3 half = size / 2f;
			return transform.TransformPoint(new Vector3(Mathf.Clamp(local.x, -half.x, half.x), Mathf.Clamp(local.y, -half.y, half.y), Mathf.Clamp(local.z, -half.z, half.z)));
		}
	}

	public class CapsuleCollider : Collider
	{
		public float radius = 0.5f;
		public float height = 2f;

		internal override float Distance(Vector3 point)
		{
			Vector3 local = transform.InverseTransformPoint(point);
			float half = Mathf.Max(0f, height / 2f - radius);
			Vector3 axis = new Vector3(0, Mathf.Clamp(local.y, -half, half), 0);
			Vector3 s = transform.lossyScale;
			float r = radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.z));
			return Mathf.Max(0f, Vector3.Distance(point, transform.TransformPoint(axis)) - r);
		}
	}

	public class Rigidbody : Component
	{
		public Vector3 velocity;
		public Vector3 angularVelocity;
		public float mass = 1f;
		public float drag;
		public bool useGravity = true;
		public bool isKinematic;
		internal bool sleeping;
		internal Vector3 force;

		// ForceMode.Force: applied over the next physics step
		public void AddForce(Vector3 force)
		{
			this.force += force;
			sleeping = false;
		}

		public void Sleep()
		{
			sleeping = true;
		}

		public void WakeUp()
		{
			sleeping = false;
		}
	}

	public static class Physics
	{
		public static Collider[] OverlapSphere(Vector3 position, float radius)
		{
			List<Collider> hits = new List<Collider>();
			foreach (GameObject go in Engine.Objects())
			{
				if (!go.activeInHierarchy)
				{
					continue;
				}
				foreach (Collider c in go.GetComponents<Collider>())
				{
					if (c.enabled && c.Distance(position) <= radius)
					{
						hits.Add(c);
					}
				}
			}
			return hits.ToArray();
		}
	}
}
