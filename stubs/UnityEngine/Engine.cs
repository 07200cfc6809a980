// A plain stand-in for the Unity engine: not Unity, only the members that the project's scripts
// call, under their Unity names, so that the scripts build and run. Objects live in one scene
// graph; EngineLoop.Frame, called by the host, runs one frame: pending scene loads, Awake and
// Start, Update, coroutines, then the end of the frame (destroyed objects go, input is cleared).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		public string name;
		internal bool destroyed;

		public static implicit operator bool(Object obj) { return !ReferenceEquals(obj, null) && !obj.destroyed; }
		// As in Unity, a destroyed object compares equal to null.
		public static bool operator ==(Object a, Object b) { return (!a && !b) || ReferenceEquals(a, b); }
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public override bool Equals(object other) { return ReferenceEquals(this, other); }
		public override int GetHashCode() { return base.GetHashCode(); }

		/// <summary>Copies a GameObject with its children and components, the only kind the scripts copy.</summary>
		public static T Instantiate<T>(T original) where T : Object
		{
			// Only GameObjects work here: a Component throws InvalidCastException, while Unity
			// copies its GameObject and returns the copy's component.
			return (T)(Object)((GameObject)(Object)original).Copy(null);
		}

		internal Object Clone() { return (Object)MemberwiseClone(); }

		public static void Destroy(Object obj)
		{
			if (obj) EngineLoop.toDestroy.Add(obj);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			var go = target as GameObject ?? (target as Component)?.gameObject;
			go.transform.root.gameObject.keepOnLoad = true;
		}
	}

	public class GameObject : Object
	{
		public readonly Transform transform;
		internal readonly List<Component> components = new List<Component>();
		internal bool keepOnLoad;
		public bool activeSelf { get; private set; } = true;
		public bool activeInHierarchy { get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

		public GameObject(string name = "New Game Object")
		{
			this.name = name;
			transform = new Transform { gameObject = this };
			components.Add(transform);
			EngineLoop.roots.Add(this);
		}

		public void SetActive(bool value) { activeSelf = value; }

		public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(); }

		/// <summary>
		/// Awake is queued for the next AwakeNew, unlike Unity, which calls it inside AddComponent
		/// on an active object.
		/// </summary>
		public T AddComponent<T>() where T : Component, new()
		{
			var component = new T { gameObject = this };
			components.Add(component);
			EngineLoop.toAwake.Add(component);
			return component;
		}

		/// <summary>An active object by name, or by a path such as "/A/B" from the roots.</summary>
		public static GameObject Find(string name)
		{
			if (name.Contains("/"))
			{
				var parts = name.Trim('/').Split('/');
				var found = EngineLoop.roots.FirstOrDefault(go => go.name == parts[0] && go.activeSelf && go);
				for (var i = 1; found != null && i < parts.Length; i++)
				{
					found = found.transform.children.Select(t => t.gameObject).FirstOrDefault(go => go.name == parts[i] && go.activeSelf && go);
				}
				return found;
			}
			return EngineLoop.AllObjects().FirstOrDefault(go => go.name == name && go.activeInHierarchy);
		}

		/// <summary>Calls the named method, public or not, on every MonoBehaviour of this object.</summary>
		public void SendMessage(string methodName, object value = null)
		{
			foreach (var behaviour in components.OfType<MonoBehaviour>().ToList())
			{
				var method = behaviour.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				// A method found on no component is skipped silently, whereas Unity by default
				// logs an error when nothing receives the message.
				method?.Invoke(behaviour, method.GetParameters().Length == 0 ? null : new[] { value });
			}
		}

		internal GameObject Copy(Transform parent)
		{
			// The copy keeps the name without Unity's "(Clone)" and takes only localPosition.
			// MemberwiseClone copies fields as they are, so references into the copied tree still
			// point at the original's, and a MonoBehaviour that had started gets no Start, unlike
			// Unity.
			var copy = new GameObject(name) { activeSelf = activeSelf };
			copy.transform.localPosition = transform.localPosition;
			copy.transform.parent = parent;
			foreach (var component in components.Where(c => !(c is Transform)))
			{
				var clone = (Component)component.Clone();
				clone.gameObject = copy;
				copy.components.Add(clone);
				EngineLoop.toAwake.Add(clone);
			}
			foreach (var child in transform.children.ToList())
			{
				child.gameObject.Copy(copy.transform);
			}
			return copy;
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }
		public new string name { get { return gameObject.name; } set { gameObject.name = value; } }
		public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
	}

	public class Transform : Component, IEnumerable
	{
		private Transform parentTransform;
		internal readonly List<Transform> children = new List<Transform>();
		public Vector3 localPosition;
		/// <summary>
		/// position and localPosition are separate fields; neither is derived from the other or
		/// from the parent as in Unity.
		/// </summary>
		public Vector3 position;
		public Quaternion localRotation;
		public Quaternion rotation;
		public Vector3 localScale = Vector3.one;

		public Transform parent
		{
			get { return parentTransform; }
			set
			{
				if (parentTransform != null) parentTransform.children.Remove(this);
				else EngineLoop.roots.Remove(gameObject);
				parentTransform = value;
				if (value != null) value.children.Add(this);
				else EngineLoop.roots.Add(gameObject);
			}
		}
		public Transform root { get { return parentTransform == null ? this : parentTransform.root; } }

		public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }
	}

	public class Behaviour : Component
	{
		private bool isEnabled = true;
		public bool enabled
		{
			get { return isEnabled; }
			set
			{
				var enabling = value && !isEnabled;
				isEnabled = value;
				// No OnEnable or OnDisable message reaches scripts, unlike Unity.
				if (enabling) OnEnabled();
			}
		}
		internal virtual void OnEnabled() { }
		internal virtual void FrameUpdate() { }
	}

	public class Coroutine : YieldInstruction
	{
		internal IEnumerator routine;
		internal object waitingFor;
		internal float waitUntil;
		internal bool finished;
		internal MonoBehaviour owner;
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool started;

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			var coroutine = new Coroutine { owner = this, routine = routine };
			EngineLoop.Step(coroutine);
			if (!coroutine.finished) EngineLoop.coroutines.Add(coroutine);
			return coroutine;
		}

		public Coroutine StartCoroutine(string methodName)
		{
			var method = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			return StartCoroutine((IEnumerator)method.Invoke(this, null));
		}

		internal void Call(string methodName)
		{
			try
			{
				// An IEnumerator Start is called and its result dropped, so its body never runs;
				// Unity runs such a Start as a coroutine.
				GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.Invoke(this, null);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
			}
		}
	}

	public class YieldInstruction { }
	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}
	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; internal set; }
	}

	/// <summary>The host's side of the stand-in: it runs frames; nothing in the scripts calls it.</summary>
	public static class EngineLoop
	{
		internal static readonly List<GameObject> roots = new List<GameObject>();
		internal static readonly List<Component> toAwake = new List<Component>();
		internal static readonly List<Object> toDestroy = new List<Object>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static readonly List<Action> pending = new List<Action>();
		private static bool endOfFrame;

		/// <summary>Every object in the scene graph, active or not.</summary>
		public static IEnumerable<GameObject> AllObjects()
		{
			return roots.ToList().SelectMany(Tree);
		}

		private static IEnumerable<GameObject> Tree(GameObject go)
		{
			return go ? new[] { go }.Concat(go.transform.children.ToList().SelectMany(child => Tree(child.gameObject))) : Enumerable.Empty<GameObject>();
		}

		private static bool Live(Component c) { return c && c.gameObject && c.gameObject.activeInHierarchy; }

		/// <summary>Calls Awake on the components added since the last call.</summary>
		public static void AwakeNew()
		{
			while (toAwake.Count > 0)
			{
				// Awake runs whether or not the object is active, unlike Unity, which waits until
				// it is activated.
				var component = toAwake[0];
				toAwake.RemoveAt(0);
				(component as MonoBehaviour)?.Call("Awake");
			}
		}

		public static void Frame(float deltaTime)
		{
			Time.deltaTime = deltaTime;
			Time.time += deltaTime;
			foreach (var action in pending.ToList())
			{
				pending.Remove(action);
				action();
			}
			AwakeNew();
			var behaviours = AllObjects().SelectMany(go => go.components.OfType<Behaviour>()).ToList();
			foreach (var behaviour in behaviours)
			{
				if (!Live(behaviour) || !behaviour.enabled) continue;
				var mono = behaviour as MonoBehaviour;
				if (mono != null && !mono.started)
				{
					mono.started = true;
					mono.Call("Start");
				}
			}
			foreach (var behaviour in behaviours)
			{
				if (!Live(behaviour) || !behaviour.enabled) continue;
				behaviour.FrameUpdate();
				(behaviour as MonoBehaviour)?.Call("Update");
			}
			RunCoroutines();
			endOfFrame = true;
			RunCoroutines();
			endOfFrame = false;
			foreach (var obj in toDestroy.ToList()) DestroyNow(obj);
			toDestroy.Clear();
			Input.EndFrame();
		}

		private static void RunCoroutines()
		{
			foreach (var coroutine in coroutines.ToList())
			{
				if (!Live(coroutine.owner)) coroutine.finished = true;
				else if (Ready(coroutine)) Step(coroutine);
				if (coroutine.finished) coroutines.Remove(coroutine);
			}
		}

		private static bool Ready(Coroutine coroutine)
		{
			var wait = coroutine.waitingFor;
			if (wait is WaitForEndOfFrame) return endOfFrame;
			if (endOfFrame) return false;
			if (wait is WaitForSeconds) return Time.time >= coroutine.waitUntil;
			if (wait is Coroutine) return ((Coroutine)wait).finished;
			if (wait is AsyncOperation) return ((AsyncOperation)wait).isDone;
			return true;
		}

		/// <summary>Runs a coroutine up to its next yield.</summary>
		internal static void Step(Coroutine coroutine)
		{
			var routine = coroutine.routine;
			try
			{
				if (!routine.MoveNext())
				{
					coroutine.finished = true;
					return;
				}
			}
			catch (Exception e)
			{
				// As in Unity, an exception ends the coroutine and is logged.
				coroutine.finished = true;
				Debug.LogException(e);
				return;
			}
			coroutine.waitingFor = routine.Current;
			var seconds = routine.Current as WaitForSeconds;
			if (seconds != null) coroutine.waitUntil = Time.time + seconds.seconds;
		}

		private static void DestroyNow(Object obj)
		{
			// No OnDestroy is called, unlike Unity.
			obj.destroyed = true;
			var go = obj as GameObject;
			var component = obj as Component;
			if (go != null)
			{
				go.transform.parent = null;
				roots.Remove(go);
				foreach (var c in go.components) c.destroyed = true;
				foreach (var child in go.transform.children.ToList()) DestroyNow(child.gameObject);
			}
			else if (component != null)
			{
				component.gameObject.components.Remove(component);
			}
		}

		/// <summary>Removes every object and coroutine, as a new start of the engine does.</summary>
		public static void Reset()
		{
			foreach (var go in roots.ToList()) DestroyNow(go);
			toAwake.Clear();
			toDestroy.Clear();
			coroutines.Clear();
			pending.Clear();
		}

		internal static void UnloadScene()
		{
			foreach (var go in roots.Where(go => !go.keepOnLoad).ToList()) DestroyNow(go);
		}
	}
}
