// Stand-in for Unity's UnityEngine.Object: the base of every engine object.
// A destroyed object compares equal to null, as in Unity.
using System;

namespace UnityEngine
{
	public class Object
	{
		string _name = string.Empty;
		internal bool destroyed;

		public virtual string name { get { return _name; } set { _name = value; } }

		public override string ToString()
		{
			return name + " (" + GetType().FullName + ")";
		}

		public override bool Equals(object other)
		{
			return other is Object ? this == (Object)other : (other == null && destroyed);
		}

		public override int GetHashCode()
		{
			return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
		}

		static bool IsNull(Object o)
		{
			return (object)o == null || o.destroyed;
		}

		public static bool operator ==(Object x, Object y)
		{
			bool xNull = IsNull(x), yNull = IsNull(y);
			if (xNull || yNull)
			{
				return xNull && yNull;
			}
			return ReferenceEquals(x, y);
		}

		public static bool operator !=(Object x, Object y)
		{
			return !(x == y);
		}

		public static implicit operator bool(Object o)
		{
			return !IsNull(o);
		}

		public static void Destroy(Object obj)
		{
			Destroy(obj, 0f);
		}

		public static void Destroy(Object obj, float t)
		{
			if (IsNull(obj))
			{
				return;
			}
			Engine.Destroy(obj, t);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go != null)
			{
				go.transform.root.gameObject.dontDestroyOnLoad = true;
			}
		}

		/// <summary>
		/// Only components of active objects are searched, so asking for the GameObject type gives
		/// null in this stub, while Unity can return a GameObject.
		/// </summary>
		public static Object FindObjectOfType(Type type)
		{
			foreach (GameObject go in Engine.Objects())
			{
				Component c = go.activeInHierarchy ? go.GetComponent(type) : null;
				if (c != null)
				{
					return c;
				}
			}
			return null;
		}

		public static Object Instantiate(Object original)
		{
			return Clone.Copy(original, null);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return Clone.Copy(original, t =>
			{
				t.position = position;
				t.rotation = rotation;
			});
		}
	}
}
