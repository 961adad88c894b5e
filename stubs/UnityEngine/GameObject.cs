// Stand-in for Unity's GameObject: a named holder of components in a transform tree.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool dontDestroyOnLoad;
		internal bool prefab;
		bool _activeSelf = true;
		string _tag = "Untagged";

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name) : this(name, false)
		{
		}

		internal GameObject(string name, bool prefab)
		{
			this.name = name;
			this.prefab = prefab;
			Transform t = new Transform();
			t.gameObject = this;
			components.Add(t);
			transform = t;
			if (!prefab)
			{
				Engine.Register(this);
			}
		}

		public Transform transform { get; private set; }
		public GameObject gameObject { get { return this; } }

		/// <summary>
		/// Any string is accepted as a tag in this stub, while Unity throws a UnityException for a
		/// tag that is not defined in its tag manager.
		/// </summary>
		public string tag { get { return _tag; } set { _tag = value; } }
		public int layer { get; set; }

		/// <summary>
		/// activeSelf and activeInHierarchy are internal here, so game code cannot read them,
		/// unlike Unity, where both are public.
		/// </summary>
		internal bool activeSelf { get { return _activeSelf; } }

		internal bool activeInHierarchy
		{
			get
			{
				if (!_activeSelf || prefab)
				{
					return false;
				}
				Transform p = transform.parent;
				return p == null || p.gameObject.activeInHierarchy;
			}
		}

		public void SetActive(bool value)
		{
			if (_activeSelf == value)
			{
				return;
			}
			bool wasActive = activeInHierarchy;
			_activeSelf = value;
			bool nowActive = activeInHierarchy;
			if (wasActive != nowActive)
			{
				Engine.ActiveChanged(this, nowActive);
			}
		}

		internal void SetActiveRaw(bool value)
		{
			_activeSelf = value;
		}

		#region components
		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(string className)
		{
			Type type = Engine.FindType(className);
			if (type == null)
			{
				Debug.LogError("AddComponent: no script named " + className);
				return null;
			}
			return AddComponent(type);
		}

		public Component AddComponent(Type componentType)
		{
			if (componentType.IsAbstract || !typeof(Component).IsAssignableFrom(componentType))
			{
				Debug.LogError("AddComponent: cannot add " + componentType.Name);
				return null;
			}
			foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
			{
				if (GetComponent(req.m_Type0) == null)
				{
					AddComponent(req.m_Type0);
				}
			}
			Component c = (Component)Activator.CreateInstance(componentType, true);
			c.gameObject = this;
			components.Add(c);
			if (activeInHierarchy)
			{
				Engine.Awaken(c);
			}
			return c;
		}

		public T GetComponent<T>()
		{
			return (T)(object)GetComponent(typeof(T));
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in components)
			{
				if (!c.destroyed && type.IsInstanceOfType(c))
				{
					return c;
				}
			}
			return null;
		}

		public T[] GetComponents<T>()
		{
			return components.Where(c => !c.destroyed && c is T).Cast<T>().ToArray();
		}

		public T GetComponentInChildren<T>()
		{
			return (T)(object)ComponentsInChildren(typeof(T), false).FirstOrDefault();
		}

		public T[] GetComponentsInChildren<T>()
		{
			return GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			return ComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray();
		}

		internal IEnumerable<Component> ComponentsInChildren(Type type, bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy && !prefab)
			{
				yield break;
			}
			foreach (Component c in components.ToArray())
			{
				if (!c.destroyed && type.IsInstanceOfType(c))
				{
					yield return c;
				}
			}
			foreach (Transform child in transform.children.ToArray())
			{
				foreach (Component c in child.gameObject.ComponentsInChildren(type, includeInactive))
				{
					yield return c;
				}
			}
		}
		#endregion

		#region messages
		public void SendMessage(string methodName, object value = null)
		{
			bool received = false;
			foreach (Component c in components.ToArray())
			{
				if (c is MonoBehaviour && !c.destroyed)
				{
					received |= Engine.Send(c, methodName, value);
				}
			}
			if (!received)
			{
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
			}
		}
		#endregion

		#region shortcuts of Unity 4
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }
		#endregion

		#region find
		public static GameObject Find(string name)
		{
			if (name.Contains("/"))
			{
				string[] path = name.Split(new[] { '/' }, 2);
				foreach (GameObject go in Engine.Objects())
				{
					if (go.transform.parent == null && go.name == path[0] && go.activeInHierarchy)
					{
						Transform t = go.transform.Find(path[1]);
						if (t != null && t.gameObject.activeInHierarchy)
						{
							return t.gameObject;
						}
					}
				}
				return null;
			}
			return Engine.Objects().FirstOrDefault(go => go.name == name && go.activeInHierarchy);
		}

		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			// A tag that is not defined gives an empty array in this stub, while Unity throws a
			// UnityException.
			return Engine.Objects().Where(go => go.tag == tag && go.activeInHierarchy).ToArray();
		}
		#endregion
	}
}
