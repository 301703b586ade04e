// Stand-in for Unity's player loop: the object registry, MonoBehaviour messages, Destroy, and the frame.
//
// Hooks for the Resources/Physics2D part (internal, same assembly):
//   Runtime.CreateAsset(name)            a prefab-asset GameObject: in no scene, no Awake/OnEnable, not found by
//                                         FindObjectOfType; children: CreateAsset + transform.SetParent(parent, false);
//                                         components: go.AddComponent(type) (fields get Unity's empty instances);
//                                         Object.Instantiate(asset) returns a live clone that runs the lifecycle.
//   Serializer.InitFields(obj)           Unity's serializer defaults (empty UnityEvent/List/array/string/[Serializable]).
//   Serializer.IsSerialized(field)       whether Unity would serialize a field.
//   Runtime.SendToAll(go, message, arg)  calls message(arg) (or message()) on every awake MonoBehaviour of go.
//   Runtime.LiveObjects()                 live GameObjects (all scenes incl. DontDestroyOnLoad, inactive too).
//   Runtime.AllComponents()               their components.
//   Runtime.fixedStep                     raised in each fixed step after FixedUpdate (physics, triggers).
//   Placeholder assets: new TextAsset(byte[]), new AudioClip() (+ _length), new Material(), new Font(),
//   new Texture2D(w, h), Sprite.Create(...), new AudioMixer(),
//   UnityEventBase.AddPersistentListener(target, method) for listeners set up in a prefab.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Runtime
	{
		static readonly List<GameObject> s_objects = new List<GameObject>();
		static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
		static readonly List<KeyValuePair<Object, double>> s_destroyQueue = new List<KeyValuePair<Object, double>>();
		static readonly Dictionary<(Type, string), (MethodInfo method, bool hasArg)> s_messages = new Dictionary<(Type, string), (MethodInfo, bool)>();

		// Stands in for the Newtonsoft.Json-for-Unity converters package, whose initializer Unity runs before the
		// first scene loads: JsonConvert.DefaultSettings hands out one shared settings object.
		static Runtime()
		{
			var settings = new Newtonsoft.Json.JsonSerializerSettings();
			Newtonsoft.Json.JsonConvert.DefaultSettings = () => settings;
		}

		internal static event Action fixedStep;

		internal static GameObject CreateAsset(string name) => new GameObject(name, true);

		internal static void Register(GameObject go) => s_objects.Add(go);

		internal static IEnumerable<GameObject> LiveObjects()
		{
			foreach (var go in s_objects.ToArray())
				if (!go._destroyed)
					yield return go;
		}

		internal static IEnumerable<Component> AllComponents()
		{
			foreach (var go in LiveObjects())
				foreach (var c in go._components.ToArray())
					if (!c._destroyed)
						yield return c;
		}

		internal static IEnumerable<Object> FindAll(Type type)
		{
			if (!typeof(Component).IsAssignableFrom(type) && !type.IsAssignableFrom(typeof(GameObject)))
				yield break;
			foreach (var go in LiveObjects())
			{
				if (!go.activeInHierarchy)
					continue;
				if (type.IsInstanceOfType(go))
					yield return go;
				foreach (var c in go._components.ToArray())
					if (type.IsInstanceOfType(c) && !c._destroyed)
						yield return c;
			}
		}

		// Turns a finished prefab-asset tree (a clone) into live objects and runs Awake/OnEnable.
		internal static void MakeLive(GameObject root, SceneManagement.SceneData scene)
		{
			MarkLive(root, scene);
			if (root.activeInHierarchy)
				ActivationChanged(root, true);
		}

		static void MarkLive(GameObject go, SceneManagement.SceneData scene)
		{
			go._isAsset = false;
			go._scene = scene;
			s_objects.Add(go);
			foreach (var c in go._components)
				if (c is MonoBehaviour mb)
					s_behaviours.Add(mb);
			foreach (var child in go.transform._children)
				MarkLive(child._gameObject, scene);
		}

		#region Messages

		// The message method of a type, most derived first, private or public; with one argument if argType fits.
		static (MethodInfo method, bool hasArg) Find(Type type, string message, Type argType)
		{
			if (s_messages.TryGetValue((type, message), out var found))
				return found;
			for (var t = type; found.method == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name != message || m.IsGenericMethodDefinition)
						continue;
					var ps = m.GetParameters();
					if (ps.Length == 0 && found.method == null)
						found = (m, false);
					else if (ps.Length == 1 && argType != null && ps[0].ParameterType.IsAssignableFrom(argType))
						found = (m, true);
				}
			return s_messages[(type, message)] = found;
		}

		// Calls a message; an exception in it is logged and the loop goes on, as in Unity.
		static object Call(MonoBehaviour mb, string message, object arg = null, Type argType = null)
		{
			var (m, hasArg) = Find(mb.GetType(), message, argType);
			if (m == null)
				return null;
			try
			{
				return m.Invoke(mb, hasArg ? new[] { arg } : null);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException, mb);
				return null;
			}
		}

		internal static void SendToAll(GameObject go, string message, object arg)
		{
			foreach (var c in go._components.ToArray())
				if (c is MonoBehaviour mb && mb._awoken && !mb._destroyed)
					Call(mb, message, arg, arg?.GetType());
		}

		// Raises an event; an exception in a handler is logged and the next handler runs.
		internal static void Raise(Delegate handlers, params object[] args)
		{
			if (handlers == null)
				return;
			foreach (var h in handlers.GetInvocationList())
			{
				try
				{
					h.DynamicInvoke(args);
				}
				catch (TargetInvocationException e)
				{
					Debug.LogException(e.InnerException);
				}
			}
		}

		#endregion

		#region Life

		// A live component was added: Awake and OnEnable now if its object is active.
		internal static void Added(Component c)
		{
			if (!(c is MonoBehaviour mb) || !c._gameObject.isLive)
				return;
			s_behaviours.Add(mb);
			if (c._gameObject.activeInHierarchy)
				Activate(mb);
		}

		// An object's activeInHierarchy changed (SetActive, SetParent): the messages, then the 2D contacts that end.
		internal static void ActiveChanged(GameObject go, bool active)
		{
			ActivationChanged(go, active);
			if (!active)
				Physics2D.EndContacts();
		}

		// Sends Awake/OnEnable (active) or OnDisable (not active) down the tree; a callback that flips the state
		// again ends the walk. On destroy the object is still active while its behaviours get OnDisable.
		internal static void ActivationChanged(GameObject go, bool active, bool destroying = false)
		{
			foreach (var c in go._components.ToArray())
			{
				if (go._destroyed || !destroying && go.activeInHierarchy != active)
					return;
				if (c is MonoBehaviour mb && !mb._destroyed)
				{
					if (active)
						Activate(mb);
					else
						Deactivate(mb);
				}
			}
			foreach (var child in go.transform._children.ToArray())
				if (child._gameObject._activeSelf && !child._destroyed)
					ActivationChanged(child._gameObject, active, destroying);
		}

		static void Activate(MonoBehaviour mb)
		{
			if (!mb._awoken)
			{
				mb._awoken = true;
				Call(mb, "Awake");
				if (mb._destroyed || !mb._gameObject.activeInHierarchy)
					return;
			}
			if (mb.enabled && !mb._onEnabled)
			{
				mb._onEnabled = true;
				Call(mb, "OnEnable");
			}
		}

		static void Deactivate(MonoBehaviour mb)
		{
			Coroutines.StopAll(mb);
			if (mb._onEnabled)
			{
				mb._onEnabled = false;
				Call(mb, "OnDisable");
			}
		}

		internal static void EnabledChanged(MonoBehaviour mb)
		{
			if (!mb.isLive || !mb._awoken || !mb._gameObject.activeInHierarchy)
				return;
			if (mb.enabled && !mb._onEnabled)
			{
				mb._onEnabled = true;
				Call(mb, "OnEnable");
			}
			else if (!mb.enabled && mb._onEnabled)
			{
				mb._onEnabled = false;
				Call(mb, "OnDisable");
			}
		}

		#endregion

		#region Destroy

		internal static void DestroyLater(Object obj, float t)
		{
			if (obj != null)
				s_destroyQueue.Add(new KeyValuePair<Object, double>(obj, Time.s_time + t));
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj == null)
				return;
			switch (obj)
			{
				case GameObject go:
					if (go.isLive && go.activeInHierarchy)
						ActivationChanged(go, false, true);
					if (go._destroyed)
						return;
					Physics2D.EndContacts(go);
					var parent = go.transform._parent;
					parent?._children.RemoveAll(t => ReferenceEquals(t, go.transform));
					DestroyTree(go);
					break;
				case Transform t:
					Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
					break;
				case Component c:
					if (c is MonoBehaviour mb)
					{
						Deactivate(mb);
						if (mb._awoken && mb.isLive)
							Call(mb, "OnDestroy");
					}
					c._gameObject._components.RemoveAll(x => ReferenceEquals(x, c));
					c._destroyed = true;
					if (c is Collider2D)
						Physics2D.EndContacts();
					break;
				default:
					obj._destroyed = true;
					break;
			}
		}

		static void DestroyTree(GameObject go)
		{
			foreach (var c in go._components.ToArray())
				if (c is MonoBehaviour mb && !mb._destroyed)
				{
					Coroutines.StopAll(mb);
					if (mb._awoken && go.isLive)
						Call(mb, "OnDestroy");
				}
			foreach (var child in go.transform._children.ToArray())
				DestroyTree(child._gameObject);
			foreach (var c in go._components)
				c._destroyed = true;
			go._destroyed = true;
		}

		static void RunDestroyQueue()
		{
			if (s_destroyQueue.Count == 0)
				return;
			var due = s_destroyQueue.FindAll(e => e.Value <= Time.s_time + 1e-9);
			s_destroyQueue.RemoveAll(e => e.Value <= Time.s_time + 1e-9);
			foreach (var e in due)
				DestroyNow(e.Key);
		}

		// Destroys every live object (scene unload, Engine.Reset).
		internal static void DestroyWhere(Predicate<GameObject> match)
		{
			foreach (var go in LiveObjects())
				if (go.transform._parent == null && match(go))
					DestroyNow(go);
		}

		#endregion

		#region Frame

		internal static void Frame()
		{
			Time.BeginFrame();
			Input.BeginFrame();
			Engine.RaiseEarlyUpdate();
			SceneManagement.SceneManager.RunLoads();
			RunStarts();
			while (Time.NextFixedStep())
			{
				RunStarts();
				Each("FixedUpdate");
				Raise(fixedStep);
				Coroutines.ResumeFixed();
			}
			RunStarts();
			Each("Update");
			Coroutines.ResumeFrame();
			Each("LateUpdate");
			Canvas.Render();
			Coroutines.ResumeEndOfFrame();
			RunDestroyQueue();
			Input.EndFrame();
			s_objects.RemoveAll(go => go._destroyed);
			s_behaviours.RemoveAll(mb => mb._destroyed);
		}

		static void RunStarts()
		{
			bool any = true;
			while (any)
			{
				any = false;
				foreach (var mb in s_behaviours.ToArray())
				{
					if (mb._started || !mb._onEnabled || mb._destroyed)
						continue;
					mb._started = any = true;
					if (Call(mb, "Start") is IEnumerator routine && mb.isLive && mb._gameObject.activeInHierarchy)
						Coroutines.Start(routine, mb);
				}
			}
		}

		static void Each(string message)
		{
			foreach (var mb in s_behaviours.ToArray())
				if (mb._started && mb._onEnabled && !mb._destroyed)
					Call(mb, message);
		}

		internal static void Reset()
		{
			DestroyWhere(go => true);
			s_objects.Clear();
			s_behaviours.Clear();
			s_destroyQueue.Clear();
			Coroutines.Clear();
		}

		#endregion
	}
}
