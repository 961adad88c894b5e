// Stand-in for the Unity player loop. It is not part of Unity's API: the host
// drives the game with Engine.Step(), one frame per call, and loads scenes
// through Engine.LevelLoader.
// Each step runs FixedUpdate and the physics (Simulation.cs), Update, the coroutines, LateUpdate and OnGUI,
// then the destroys and a pending level load.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		// one frame of game time, in seconds
		public const float FrameTime = 0.02f;

		// builds the GameObjects of a scene by its name (the host's table of scenes)
		public static Action<string> LevelLoader;

		static readonly List<GameObject> objects = new List<GameObject>();
		static readonly HashSet<Coroutine> coroutines = new HashSet<Coroutine>();
		static readonly List<KeyValuePair<Object, float>> destroys = new List<KeyValuePair<Object, float>>();
		static readonly Dictionary<string, MethodInfo> messages = new Dictionary<string, MethodInfo>();
		static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
		static string pendingLevel;
		static int fixedSteps;

		#region frame loop
		public static void Step()
		{
			Time.frameCount++;
			// Game time advances by exactly 0.02 s times timeScale per step, whatever real time
			// passed; Unity measures the real frame time.
			Time.deltaTime = FrameTime * Time.timeScale;
			Time.time += Time.deltaTime;
			RunStarts();
			while (Time.fixedTime + Time.fixedDeltaTime <= Time.time)
			{
				Time.fixedTime += Time.fixedDeltaTime;
				float delta = Time.deltaTime;
				Time.deltaTime = Time.fixedDeltaTime;
				Broadcast("FixedUpdate");
				Simulation.Step(Time.fixedDeltaTime);
				fixedSteps++;
				Resume(c => c.wait is WaitForFixedUpdate && c.fixedStep < fixedSteps);
				Time.deltaTime = delta;
				RunStarts();
			}
			Broadcast("Update");
			Resume(c => c.child == null && !(c.wait is YieldInstruction) && c.frame < Time.frameCount
				|| c.wait is WaitForSeconds && Time.time >= c.resumeAt
				|| c.child != null && c.child.done);
			RunStarts();
			Broadcast("LateUpdate");
			// OnGUI is called once per frame here; Unity calls it once for each GUI event, such as
			// layout, repaint and input.
			Broadcast("OnGUI");
			Resume(c => c.wait is WaitForEndOfFrame);
			EndOfFrame();
		}

		static void EndOfFrame()
		{
			// what an OnDestroy destroys goes in the same frame
			KeyValuePair<Object, float>[] due;
			while ((due = destroys.Where(d => d.Value <= Time.time).ToArray()).Length > 0)
			{
				foreach (KeyValuePair<Object, float> d in due)
				{
					destroys.Remove(d);
					DestroyNow(d.Key);
				}
			}
			if (pendingLevel != null)
			{
				string level = pendingLevel;
				pendingLevel = null;
				foreach (GameObject go in objects.ToArray())
				{
					if (go.transform.parent == null && !go.dontDestroyOnLoad)
					{
						DestroyNow(go);
					}
				}
				Application.loadedLevelName = level;
				Application.loadedLevel = Application.levels.IndexOf(level);
				if (Application.loadedLevel < 0)
				{
					Application.levels.Add(level);
					Application.loadedLevel = Application.levels.Count - 1;
				}
				if (LevelLoader != null)
				{
					LevelLoader(level);
				}
				SendToAll("OnLevelWasLoaded", Application.loadedLevel);
			}
		}

		// runs Start on every enabled script that has not started, before its first update
		static void RunStarts()
		{
			List<MonoBehaviour> pending;
			while ((pending = Behaviours().Where(b => !b.started).ToList()).Count > 0)
			{
				foreach (MonoBehaviour b in pending)
				{
					if (b.started || !Live(b))
					{
						continue;
					}
					b.started = true;
					IEnumerator routine = Call(b, "Start", null) as IEnumerator;
					if (routine != null)
					{
						StartCoroutine(b, routine);
					}
				}
			}
		}

		static IEnumerable<MonoBehaviour> Behaviours()
		{
			foreach (GameObject go in objects.ToArray())
			{
				if (!go.activeInHierarchy)
				{
					continue;
				}
				foreach (Component c in go.components.ToArray())
				{
					MonoBehaviour b = c as MonoBehaviour;
					if (b != null && Live(b))
					{
						yield return b;
					}
				}
			}
		}

		static bool Live(Behaviour b)
		{
			return !b.destroyed && b.awoken && b.enabled && b.gameObject.activeInHierarchy;
		}

		static void Broadcast(string message)
		{
			foreach (MonoBehaviour b in Behaviours())
			{
				if (b.started && Live(b))
				{
					Send(b, message, null);
				}
			}
		}

		// the OnApplicationQuit and OnApplicationPause messages of the host
		public static void SendToAll(string message, object value = null)
		{
			foreach (MonoBehaviour b in Behaviours())
			{
				Send(b, message, value);
			}
		}

		// what Unity does when the program quits: OnApplicationQuit, then every object is destroyed
		public static void Quit()
		{
			SendToAll("OnApplicationQuit");
			foreach (GameObject go in objects.Where(go => go.transform.parent == null).ToArray())
			{
				DestroyNow(go);
			}
		}
		#endregion

		#region objects
		internal static void Register(GameObject go)
		{
			objects.Add(go);
		}

		internal static IEnumerable<GameObject> Objects()
		{
			return objects.Where(go => !go.destroyed).ToArray();
		}

		internal static Type FindType(string name)
		{
			Type type;
			if (!types.TryGetValue(name, out type))
			{
				type = AppDomain.CurrentDomain.GetAssemblies()
					.SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
					.FirstOrDefault(t => t.Name == name && typeof(Component).IsAssignableFrom(t));
				types[name] = type;
			}
			return type;
		}

		internal static void Awaken(Component c)
		{
			if (c.awoken)
			{
				return;
			}
			c.awoken = true;
			if (c is MonoBehaviour)
			{
				// Only Awake is sent; Unity follows it with OnEnable for an enabled script.
				Send(c, "Awake", null);
			}
		}

		// Awake runs when an object first becomes active; its coroutines stop when it turns inactive
		internal static void ActiveChanged(GameObject go, bool active)
		{
			if (!active)
			{
				// Deactivation only stops coroutines here and sends no OnDisable, which Unity
				// would send.
				coroutines.RemoveWhere(co => co.owner.gameObject == go || co.owner.transform.IsChildOfRaw(go.transform));
				return;
			}
			foreach (Component c in go.components.ToArray())
			{
				if (!c.destroyed && go.activeInHierarchy)
				{
					Awaken(c);
				}
			}
			foreach (Transform child in go.transform.children.ToArray())
			{
				if (child.gameObject.activeInHierarchy)
				{
					ActiveChanged(child.gameObject, true);
				}
			}
		}

		internal static void Destroy(Object obj, float t)
		{
			destroys.Add(new KeyValuePair<Object, float>(obj, t > 0 ? Time.time + t : float.NegativeInfinity));
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj.destroyed)
			{
				return;
			}
			GameObject go = obj as GameObject;
			Component component = obj as Component;
			if (go != null)
			{
				foreach (Transform child in go.transform.children.ToArray())
				{
					DestroyNow(child.gameObject);
				}
				// the scripts get OnDestroy while the object's other components still stand, as in Unity
				Component[] components = go.components.ToArray();
				foreach (Component c in components.Where(c => !c.destroyed && c.awoken && c is MonoBehaviour))
				{
					Send(c, "OnDestroy", null);
					c.awoken = false;
				}
				foreach (Component c in components)
				{
					DestroyComponent(c);
				}
				go.transform.SetParentRaw(null);
				objects.Remove(go);
			}
			else if (component is Transform)
			{
				// Destroying a Transform is ignored silently; Unity refuses it with an error
				// message.
				return;
			}
			else if (component != null)
			{
				DestroyComponent(component);
				component.gameObject.components.Remove(component);
			}
			obj.destroyed = true;
		}

		static void DestroyComponent(Component c)
		{
			if (c.destroyed)
			{
				return;
			}
			if (c.awoken && c is MonoBehaviour)
			{
				Send(c, "OnDestroy", null);
			}
			coroutines.RemoveWhere(co => co.owner == c);
			c.destroyed = true;
		}

		internal static void LoadLevel(string name)
		{
			pendingLevel = name;
		}
		#endregion

		#region messages
		// calls a message method of the script, of any visibility; false when it has none
		internal static bool Send(Component c, string methodName, object value)
		{
			MethodInfo m = Message(c.GetType(), methodName);
			if (m == null)
			{
				return false;
			}
			Invoke(c, m, value);
			return true;
		}

		internal static object Call(Component c, string methodName, object value)
		{
			MethodInfo m = Message(c.GetType(), methodName);
			return m == null ? null : Invoke(c, m, value);
		}

		static object Invoke(Component c, MethodInfo m, object value)
		{
			try
			{
				return m.Invoke(c, m.GetParameters().Length == 0 ? null : new object[] { value });
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
				return null;
			}
		}

		static MethodInfo Message(Type type, string methodName)
		{
			string key = type.FullName + ":" + methodName;
			MethodInfo m;
			if (!messages.TryGetValue(key, out m))
			{
				for (Type t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				{
					m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.Where(mi => mi.Name == methodName && mi.GetParameters().Length <= 1)
						.OrderByDescending(mi => mi.GetParameters().Length)
						.FirstOrDefault();
				}
				messages[key] = m;
			}
			return m;
		}
		#endregion

		#region coroutines
		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			Coroutine c = new Coroutine(owner, routine);
			coroutines.Add(c);
			Advance(c);
			return c;
		}

		internal static void StopCoroutines(MonoBehaviour owner)
		{
			foreach (Coroutine c in coroutines.Where(co => co.owner == owner).ToArray())
			{
				c.done = true;
				coroutines.Remove(c);
			}
		}

		static void Resume(Func<Coroutine, bool> ready)
		{
			foreach (Coroutine c in coroutines.ToArray())
			{
				if (!c.done && coroutines.Contains(c) && ready(c))
				{
					Advance(c);
				}
			}
		}

		static void Advance(Coroutine c)
		{
			c.child = null;
			bool more;
			try
			{
				more = c.routine.MoveNext();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				more = false;
			}
			if (!more)
			{
				c.done = true;
				coroutines.Remove(c);
				return;
			}
			object wait = c.routine.Current;
			c.wait = wait;
			c.frame = Time.frameCount;
			c.fixedStep = fixedSteps;
			if (wait is WaitForSeconds)
			{
				c.resumeAt = Time.time + ((WaitForSeconds)wait).seconds;
			}
			else if (wait is Coroutine)
			{
				c.child = (Coroutine)wait;
			}
			else if (wait is IEnumerator)
			{
				c.child = StartCoroutine(c.owner, (IEnumerator)wait);
			}
		}
		#endregion
	}
}
