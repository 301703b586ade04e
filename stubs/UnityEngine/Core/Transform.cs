// Stand-in for Unity's UnityEngine.Transform: hierarchy and position maths (translation, rotation, scale).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Keeps parent and child links and local position, rotation and scale, and derives world
	/// values up the parent chain. SetParent moves the object into the parent's scene and sends
	/// activation messages when activeInHierarchy changes.
	/// </summary>
	public class Transform : Component, IEnumerable
	{
		[System.NonSerialized] internal Transform _parent;
		[System.NonSerialized] internal readonly List<Transform> _children = new List<Transform>();
		internal Vector3 _localPosition;
		internal Quaternion _localRotation = Quaternion.identity;
		internal Vector3 _localScale = Vector3.one;

		internal Transform() { }

		public Transform parent { get => _parent; set => SetParent(value, true); }
		public int childCount => _children.Count;
		public Transform GetChild(int index) => _children[index];
		public IEnumerator GetEnumerator() => new List<Transform>(_children).GetEnumerator();

		public Vector3 localPosition { get => _localPosition; set => _localPosition = value; }
		public Vector3 localScale { get => _localScale; set => _localScale = value; }

		public Vector3 position
		{
			get => _parent == null ? _localPosition : _parent.TransformPoint(_localPosition);
			set => _localPosition = _parent == null ? value : _parent.InverseTransformPoint(value);
		}

		public Quaternion rotation
		{
			get => _parent == null ? _localRotation : _parent.rotation * _localRotation;
			set => _localRotation = _parent == null ? value : _parent.rotation.inverse * value;
		}

		internal Vector3 lossyScale => _parent == null ? _localScale : Vector3.Scale(_parent.lossyScale, _localScale);

		public Vector3 TransformPoint(Vector3 local) => position + rotation * Vector3.Scale(lossyScale, local);

		internal Vector3 InverseTransformPoint(Vector3 world)
		{
			var v = rotation.inverse * (world - position);
			var s = lossyScale;
			return new Vector3(s.x == 0f ? 0f : v.x / s.x, s.y == 0f ? 0f : v.y / s.y, s.z == 0f ? 0f : v.z / s.z);
		}

		// In the transform's own space (Space.Self), as Unity's default.
		public void Translate(Vector3 translation) => position += rotation * translation;

		public void SetParent(Transform parent) => SetParent(parent, true);

		public void SetParent(Transform parent, bool worldPositionStays)
		{
			if (parent == _parent)
				return;
			for (var p = parent; p != null; p = p._parent)
				if (p == this)
					return;
			Vector3 pos = position;
			Quaternion rot = rotation;
			Vector3 scale = lossyScale;
			var go = _gameObject;
			bool wasActive = go.activeInHierarchy;
			_parent?._children.RemoveAll(c => ReferenceEquals(c, this));
			_parent = parent;
			parent?._children.Add(this);
			if (parent != null && !parent._gameObject._isAsset)
				go.SetSceneTree(parent._gameObject._scene);
			if (worldPositionStays)
			{
				position = pos;
				rotation = rot;
				var ps = parent == null ? Vector3.one : parent.lossyScale;
				_localScale = new Vector3(ps.x == 0f ? 0f : scale.x / ps.x, ps.y == 0f ? 0f : scale.y / ps.y, ps.z == 0f ? 0f : scale.z / ps.z);
			}
			if (go.isLive && wasActive != go.activeInHierarchy)
				Runtime.ActiveChanged(go, !wasActive);
		}

		public void DetachChildren()
		{
			foreach (var child in _children.ToArray())
				child.SetParent(null, true);
		}

		public Transform Find(string n)
		{
			var t = this;
			foreach (var part in n.Split('/'))
			{
				Transform next = null;
				foreach (var child in t._children)
					if (child.name == part)
					{
						next = child;
						break;
					}
				if (next == null)
					return null;
				t = next;
			}
			return t;
		}

		public void SetAsFirstSibling() => SetSiblingIndex(0);
		public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

		public void SetSiblingIndex(int index)
		{
			// A root transform keeps its place here, while Unity reorders root objects within
			// their scene.
			if (_parent == null)
				return;
			var list = _parent._children;
			list.RemoveAll(c => ReferenceEquals(c, this));
			list.Insert(Mathf.Clamp(index, 0, list.Count), this);
		}

		// AddComponent<RectTransform> on a plain Transform: the RectTransform takes its place.
		internal static RectTransform Replace(Transform old)
		{
			var rt = new RectTransform { _gameObject = old._gameObject };
			rt._parent = old._parent;
			rt._localPosition = old._localPosition;
			rt._localRotation = old._localRotation;
			rt._localScale = old._localScale;
			rt._children.AddRange(old._children);
			foreach (var child in rt._children)
				child._parent = rt;
			if (old._parent != null)
				old._parent._children[old._parent._children.IndexOf(old)] = rt;
			old._gameObject._components[0] = rt;
			old._destroyed = true;
			return rt;
		}
	}
}
