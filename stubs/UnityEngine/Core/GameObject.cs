// Stand-in for Unity's UnityEngine.GameObject.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> _components = new List<Component>();
		internal bool _activeSelf = true;
		internal SceneData _scene;   // null for a prefab asset (see Runtime)
		internal bool _isAsset;
		string _tag = "Untagged";

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, null) { }

		public GameObject(string name, params Type[] components) : this(name, false)
		{
			if (components == null)
				return;
			foreach (var type in components)
				AddComponent(type);
		}

		internal GameObject(string name, bool asset)
		{
			this.name = name;
			_isAsset = asset;
			_components.Add(new Transform { _gameObject = this });
			if (!asset)
			{
				_scene = SceneManager.ActiveSceneData;
				Runtime.Register(this);
			}
		}

		public GameObject gameObject => this;
		public Transform transform => (Transform)_components[0];
		/// <summary>
		/// Any string is accepted here, unlike Unity, which throws a UnityException for a tag that
		/// is not defined in the tag manager.
		/// </summary>
		public string tag { get => _tag; set => _tag = value; }
		public int layer { get; set; }
		public bool activeSelf => _activeSelf;
		public bool activeInHierarchy
		{
			get
			{
				for (var t = transform; t != null; t = t._parent)
					if (!t._gameObject._activeSelf)
						return false;
				return true;
			}
		}
		internal bool isLive => !_isAsset && !_destroyed;

		public void SetActive(bool value)
		{
			if (value == _activeSelf)
				return;
			bool was = activeInHierarchy;
			_activeSelf = value;
			if (isLive && was != activeInHierarchy)
				Runtime.ActiveChanged(this, !was);
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

		// The components being added, whose [RequireComponent]s are being added first: a requirement that leads
		// back to one of them (A requires B, B requires A) is met by it, as in Unity.
		static readonly List<(GameObject, Type)> s_adding = new List<(GameObject, Type)>();

		public Component AddComponent(Type componentType)
		{
			s_adding.Add((this, componentType));
			try
			{
				foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
					foreach (var type in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
						if (type != null && GetComponent(type) == null && !s_adding.Exists(a => a.Item1 == this && type.IsAssignableFrom(a.Item2)))
							AddComponent(type);
			}
			finally
			{
				s_adding.RemoveAt(s_adding.Count - 1);
			}
			if (componentType == typeof(RectTransform))
				return transform is RectTransform rt ? rt : Transform.Replace(transform);
			if (componentType == typeof(Transform))
				return null;
			var component = AddRaw(componentType);
			Serializer.InitFields(component);
			Runtime.Added(component);
			return component;
		}

		// Attaches a new component without the serializer or the lifecycle (Instantiate and AddComponent use it).
		internal Component AddRaw(Type type)
		{
			var component = (Component)Activator.CreateInstance(type, true);
			component._gameObject = this;
			_components.Add(component);
			return component;
		}

		// By type name, as Unity's GetComponent(string): a component of that class or of a class derived from it.
		public Component GetComponent(string type)
		{
			foreach (var c in _components)
				for (var t = c.GetType(); t != null; t = t.BaseType)
					if (t.Name == type)
						return c;
			return null;
		}

		public Component GetComponent(Type type)
		{
			foreach (var c in _components)
				if (type.IsInstanceOfType(c))
					return c;
			return null;
		}

		public T GetComponent<T>()
		{
			foreach (var c in _components)
				if (c is T t)
					return t;
			return default(T);
		}

		public T[] GetComponents<T>()
		{
			var list = new List<T>();
			Collect(list, false, true);
			return list.ToArray();
		}

		public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
		// The object itself is searched even when inactive (as in Unity); its children only when active, or includeInactive.
		public T GetComponentInChildren<T>(bool includeInactive)
		{
			var c = GetComponent<T>();
			if (c != null)
				return c;
			foreach (var child in transform._children)
			{
				if (!includeInactive && !child._gameObject.activeInHierarchy)
					continue;
				c = child._gameObject.GetComponentInChildren<T>(includeInactive);
				if (c != null)
					return c;
			}
			return default(T);
		}

		public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			var list = new List<T>();
			if (includeInactive || activeInHierarchy)
				Collect(list, true, includeInactive);
			return list.ToArray();
		}

		void Collect<T>(List<T> list, bool recurse, bool includeInactive)
		{
			foreach (var c in _components)
				if (c is T t)
					list.Add(t);
			if (!recurse)
				return;
			foreach (var child in transform._children)
				if (includeInactive || child._gameObject._activeSelf)
					child._gameObject.Collect(list, true, includeInactive);
		}

		public T GetComponentInParent<T>()
		{
			for (var t = transform; t != null; t = t._parent)
			{
				if (!t._gameObject.activeInHierarchy)
					continue;
				var c = t._gameObject.GetComponent<T>();
				if (c != null)
					return c;
			}
			return default(T);
		}

		internal void SetSceneTree(SceneData scene)
		{
			_scene = scene;
			foreach (var child in transform._children)
				child._gameObject.SetSceneTree(scene);
		}

		// Active objects only; "a/b" is a path below an object named a ("/a/b": a is a root).
		public static GameObject Find(string name)
		{
			bool rootOnly = name.StartsWith("/");
			if (rootOnly)
				name = name.Substring(1);
			int slash = name.IndexOf('/');
			string head = slash < 0 ? name : name.Substring(0, slash);
			foreach (var go in Runtime.LiveObjects())
			{
				if (go.name != head || !go.activeInHierarchy || (rootOnly && go.transform._parent != null))
					continue;
				if (slash < 0)
					return go;
				var t = go.transform.Find(name.Substring(slash + 1));
				if (t != null && t.gameObject.activeInHierarchy)
					return t.gameObject;
			}
			return null;
		}

		/// <summary>
		/// A tag that is not defined gives null in this stub, unlike Unity, which throws a
		/// UnityException.
		/// </summary>
		public static GameObject FindWithTag(string tag)
		{
			foreach (var go in Runtime.LiveObjects())
				if (go._tag == tag && go.activeInHierarchy)
					return go;
			return null;
		}
	}
}
