// Stand-in for the Unity engine (UnityEngine.dll): game objects, components, the MonoBehaviour life cycle
// (Awake and OnEnable on AddComponent, Start before the first frame, Update and coroutines once a frame),
// SendMessage by reflection, the main thread's SynchronizationContext, and Player.RunFrames, which plays the engine's
// frame loop. No rendering.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
	public class Object
	{
		public virtual string name { get; set; }

		static Object() { IOSPluginLoader.Register(); }
	}

	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		public Transform transform { get; private set; }
		public bool activeSelf { get; private set; } = true;
		public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

		public GameObject(string name)
		{
			this.name = name;
			transform = AddComponent<Transform>();
			Player.objects.Add(this);
		}

		public static GameObject Find(string name)
		{
			lock (Player.objects) return Player.objects.FirstOrDefault(o => o.name == name && o.activeInHierarchy);
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

		public Component AddComponent(Type type)
		{
			Component c = (Component)Activator.CreateInstance(type, true);
			c.gameObject = this;
			if (c is Transform t)
			{
				if (transform != null)
				{
					t.parent = transform.parent;
					t.children.AddRange(transform.children);
					components.Remove(transform);
				}
				transform = t;
			}
			components.Add(c);
			if (c is MonoBehaviour b && activeInHierarchy) b.Enable();
			return c;
		}

		public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

		/// <summary>
		/// Only this object's own behaviours are switched here, and SetActive(true) enables them
		/// even under an inactive parent; in Unity the change also reaches the object's children,
		/// and behaviours under an inactive parent stay disabled.
		/// </summary>
		public void SetActive(bool value)
		{
			activeSelf = value;
			foreach (MonoBehaviour b in components.OfType<MonoBehaviour>().ToList())
			{
				if (value) b.Enable(); else b.Disable();
			}
		}

		public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);

		public void SendMessage(string methodName, object value, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			bool received = false;
			foreach (MonoBehaviour b in components.OfType<MonoBehaviour>().ToList())
			{
				foreach (MethodInfo m in b.GetType().GetMethods(MonoBehaviour.AnyInstance).Where(m => m.Name == methodName))
				{
					ParameterInfo[] p = m.GetParameters();
					if (p.Length == 0) m.Invoke(b, null);
					else if (p.Length == 1 && (value == null || p[0].ParameterType.IsInstanceOfType(value))) m.Invoke(b, new[] { value });
					else continue;
					received = true;
					break;
				}
			}
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public override string name { get => gameObject.name; set => gameObject.name = value; }
		public Transform transform => gameObject.transform;
		public T GetComponent<T>() => gameObject.GetComponent<T>();
		public void SendMessage(string methodName, SendMessageOptions options) => gameObject.SendMessage(methodName, options);
		public void SendMessage(string methodName, object value, SendMessageOptions options = SendMessageOptions.RequireReceiver) => gameObject.SendMessage(methodName, value, options);
	}

	public class Transform : Component, IEnumerable
	{
		internal readonly List<Transform> children = new List<Transform>();
		public Transform parent { get; internal set; }

		public void SetParent(Transform newParent)
		{
			parent?.children.Remove(this);
			parent = newParent;
			newParent?.children.Add(this);
		}

		public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
	}

	public class RectTransform : Transform
	{
		public Vector2 anchoredPosition { get; set; }
	}

	public class Behaviour : Component { }

	public class Coroutine
	{
		internal IEnumerator routine;
	}

	public class MonoBehaviour : Behaviour
	{
		internal const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
		internal readonly List<Coroutine> coroutines = new List<Coroutine>();
		bool awoken, enabled, started;

		internal void Call(string method) => GetType().GetMethod(method, AnyInstance, null, Type.EmptyTypes, null)?.Invoke(this, null);

		internal void Enable()
		{
			if (!awoken) { awoken = true; Call("Awake"); }
			if (!enabled) { enabled = true; Call("OnEnable"); }
		}

		internal void Disable()
		{
			if (!enabled) return;
			enabled = false;
			coroutines.Clear();
			Call("OnDisable");
		}

		// one frame of this behaviour: Start before its first frame, then Update, then its coroutines
		internal void Frame()
		{
			if (!enabled || !gameObject.activeInHierarchy) return;
			if (!started) { started = true; Call("Start"); }
			Call("Update");
			// Each coroutine moves on one step every frame whatever it yields, so a yielded
			// WaitForSeconds or nested routine is not waited for as it is in Unity.
			foreach (Coroutine c in coroutines.ToList())
				if (!c.routine.MoveNext()) coroutines.Remove(c);
		}

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			Coroutine c = new Coroutine { routine = routine };
			if (routine.MoveNext()) coroutines.Add(c);
			return c;
		}
	}

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T), true);
	}

	// The engine's frame loop, which a Unity player runs by itself: here the example and the tests run it.
	public static class Player
	{
		internal static readonly List<GameObject> objects = new List<GameObject>();
		static readonly ConcurrentQueue<Action> posted = new ConcurrentQueue<Action>();

		// Work from other threads (the plugin's UnitySendMessage), done on the main thread at the next frame.
		internal static void Post(Action work) => posted.Enqueue(work);

		// The main thread's SynchronizationContext while frames run, as Unity's: what is posted to it runs at the next frame.
		sealed class MainThreadContext : SynchronizationContext
		{
			public override void Post(SendOrPostCallback d, object state) => Player.Post(() => d(state));
		}
		static readonly SynchronizationContext mainThread = new MainThreadContext();

		public static void RunFrames(int frames)
		{
			SynchronizationContext previous = SynchronizationContext.Current;
			SynchronizationContext.SetSynchronizationContext(mainThread);
			for (int i = 0; i < frames; i++)
			{
				while (posted.TryDequeue(out Action work)) work();
				List<GameObject> scene;
				lock (objects) scene = objects.ToList();
				foreach (GameObject o in scene)
					foreach (MonoBehaviour b in o.components.OfType<MonoBehaviour>().ToList()) b.Frame();
			}
			SynchronizationContext.SetSynchronizationContext(previous);
		}

		// Unloads every object of the active scene.
		public static void Clear()
		{
			lock (objects)
			{
				// Objects are only deactivated here, so OnDisable runs but OnDestroy never does,
				// unlike Unity destroying a scene's objects.
				foreach (GameObject o in objects) o.SetActive(false);
				objects.Clear();
			}
		}
	}
}
