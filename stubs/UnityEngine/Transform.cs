// Stand-in for Unity's Transform: parent and children, local and world position,
// rotation and scale.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Keeps parent and children lists in step and derives world position, rotation and scale by
	/// walking up the parents from the local fields. Setting parent ignores itself or a descendant,
	/// keeps the world values as Unity does, and tells Engine when the move changes whether the
	/// object is active in the hierarchy.
	/// </summary>
	public class Transform : Component, IEnumerable
	{
		internal readonly List<Transform> children = new List<Transform>();
		Transform _parent;

		public Vector3 localPosition = Vector3.zero;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;

		internal Transform()
		{
		}

		#region hierarchy
		public Transform parent
		{
			get { return _parent; }
			set
			{
				if (value == this || value != null && value.IsChildOfRaw(this))
				{
					return;
				}
				Vector3 p = position;
				Quaternion r = rotation;
				Vector3 s = lossyScale;
				bool wasActive = gameObject.activeInHierarchy;
				SetParentRaw(value);
				position = p;
				rotation = r;
				Vector3 ps = _parent == null ? Vector3.one : _parent.lossyScale;
				localScale = new Vector3(ps.x == 0 ? 0 : s.x / ps.x, ps.y == 0 ? 0 : s.y / ps.y, ps.z == 0 ? 0 : s.z / ps.z);
				if (wasActive != gameObject.activeInHierarchy)
				{
					Engine.ActiveChanged(gameObject, !wasActive);
				}
			}
		}

		internal void SetParentRaw(Transform value)
		{
			if (_parent != null)
			{
				_parent.children.Remove(this);
			}
			_parent = value;
			if (value != null)
			{
				value.children.Add(this);
			}
		}

		public Transform root { get { return _parent == null ? this : _parent.root; } }

		internal bool IsChildOfRaw(Transform ancestor)
		{
			return _parent != null && (_parent == ancestor || _parent.IsChildOfRaw(ancestor));
		}

		public int childCount { get { return children.Count; } }

		public Transform GetChild(int index)
		{
			return children[index];
		}

		public Transform Find(string name)
		{
			Transform t = this;
			foreach (string part in name.Split('/'))
			{
				t = t.children.Find(c => c.name == part);
				if (t == null)
				{
					return null;
				}
			}
			return t;
		}

		public Transform FindChild(string name)
		{
			return Find(name);
		}

		public IEnumerator GetEnumerator()
		{
			return children.ToArray().GetEnumerator();
		}
		#endregion

		#region space
		public Vector3 position
		{
			get { return _parent == null ? localPosition : _parent.TransformPoint(localPosition); }
			set { localPosition = _parent == null ? value : _parent.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return _parent == null ? localRotation : _parent.rotation * localRotation; }
			set { localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value; }
		}

		public Vector3 lossyScale
		{
			get { return _parent == null ? localScale : Vector3.Scale(_parent.lossyScale, localScale); }
		}

		public Vector3 eulerAngles
		{
			get { return rotation.eulerAngles; }
			set { rotation = Quaternion.Euler(value); }
		}

		public Vector3 localEulerAngles
		{
			get { return localRotation.eulerAngles; }
			set { localRotation = Quaternion.Euler(value); }
		}

		public Vector3 forward { get { return rotation * Vector3.forward; } }

		public Vector3 TransformPoint(Vector3 position)
		{
			Vector3 p = localPosition + localRotation * Vector3.Scale(localScale, position);
			return _parent == null ? p : _parent.TransformPoint(p);
		}

		public Vector3 InverseTransformPoint(Vector3 position)
		{
			Vector3 p = (_parent == null ? position : _parent.InverseTransformPoint(position)) - localPosition;
			p = Quaternion.Inverse(localRotation) * p;
			return new Vector3(localScale.x == 0 ? 0 : p.x / localScale.x, localScale.y == 0 ? 0 : p.y / localScale.y, localScale.z == 0 ? 0 : p.z / localScale.z);
		}

		public void Rotate(float xAngle, float yAngle, float zAngle)
		{
			localRotation = localRotation * Quaternion.Euler(xAngle, yAngle, zAngle);
		}
		#endregion
	}
}
