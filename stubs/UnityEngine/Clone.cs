// Stand-in for Unity's Object.Instantiate: copies a GameObject, its children and
// the serialized fields of its components, pointing references inside the copied
// tree at their copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	static class Clone
	{
		const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		internal static Object Copy(Object original, Action<Transform> place)
		{
			GameObject source = original as GameObject ?? ((Component)original).gameObject;
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			GameObject copy = CopyTree(source, map);
			foreach (KeyValuePair<object, object> pair in new List<KeyValuePair<object, object>>(map))
			{
				if (pair.Key is Component && !(pair.Key is Transform))
				{
					CopyFields(pair.Key, pair.Value, pair.Key.GetType(), map);
				}
			}
			copy.name = source.name + "(Clone)";
			if (place != null)
			{
				place(copy.transform);
			}
			if (copy.activeInHierarchy)
			{
				Engine.ActiveChanged(copy, true);
			}
			return (Object)map[original];
		}

		static GameObject CopyTree(GameObject source, Dictionary<object, object> map)
		{
			GameObject copy = new GameObject(source.name);
			copy.tag = source.tag;
			copy.layer = source.layer;
			copy.SetActiveRaw(source.activeSelf);
			map[source] = copy;
			map[source.transform] = copy.transform;
			// Local values are copied as they are. With a null place the copy stays a root at
			// those values, whereas Unity's Instantiate keeps the original's world position and
			// rotation.
			copy.transform.localPosition = source.transform.localPosition;
			copy.transform.localRotation = source.transform.localRotation;
			copy.transform.localScale = source.transform.localScale;
			foreach (Component c in source.components)
			{
				if (c is Transform || c.destroyed)
				{
					continue;
				}
				Component n = (Component)Activator.CreateInstance(c.GetType(), true);
				n.gameObject = copy;
				copy.components.Add(n);
				map[c] = n;
			}
			foreach (Transform child in source.transform.children)
			{
				GameObject childCopy = CopyTree(child.gameObject, map);
				childCopy.transform.SetParentRaw(copy.transform);
			}
			return copy;
		}

		static void CopyFields(object from, object to, Type type, Dictionary<object, object> map)
		{
			for (; type != null && type != typeof(Component) && type != typeof(object); type = type.BaseType)
			{
				bool engineType = type.Assembly == typeof(Clone).Assembly;
				foreach (FieldInfo f in type.GetFields(Fields))
				{
					if (f.IsInitOnly || f.IsNotSerialized)
					{
						continue;
					}
					if (!engineType && !f.IsPublic && !f.IsDefined(typeof(SerializeField), false))
					{
						continue;
					}
					object value = CopyValue(f.GetValue(from), map);
					if (value != Skip)
					{
						f.SetValue(to, value);
					}
				}
			}
		}

		// a value that Unity does not serialize: the copy keeps its own initial value
		static readonly object Skip = new object();

		static object CopyValue(object value, Dictionary<object, object> map)
		{
			if (value == null || value is string || value.GetType().IsPrimitive || value.GetType().IsEnum)
			{
				return value;
			}
			object mapped;
			if (map.TryGetValue(value, out mapped))
			{
				return mapped;
			}
			if (value is Object)
			{
				return value;
			}
			if (value is Array)
			{
				Array array = (Array)((Array)value).Clone();
				for (int i = 0; i < array.Length; i++)
				{
					object item = CopyValue(array.GetValue(i), map);
					if (item == Skip)
					{
						return Skip;
					}
					array.SetValue(item, i);
				}
				return array;
			}
			Type type = value.GetType();
			if (value is IList && type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList list = (IList)Activator.CreateInstance(type);
				foreach (object item in (IList)value)
				{
					object itemCopy = CopyValue(item, map);
					if (itemCopy == Skip)
					{
						return Skip;
					}
					list.Add(itemCopy);
				}
				return list;
			}
			if (type.IsValueType)
			{
				return value;
			}
			if (!type.IsSerializable || type.Namespace != null && type.Namespace.StartsWith("System"))
			{
				return Skip;
			}
			object copy = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
			// Here a serializable object reached twice is copied once and shared, and null stays
			// null. Unity serializes such values inline, giving each field its own copy and a new
			// instance in place of null.
			map[value] = copy;
			CopyFields(value, copy, type, map);
			return copy;
		}
	}
}
