// Stand-in for Unity's UnityEngine.Object: fake null, names, ids, Instantiate, Destroy, Find.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		static int s_nextId;
		internal readonly int _instanceId = --s_nextId;
		internal bool _destroyed;
		string _name = "";

		public string name { get => GetName(); set => SetName(value); }
		internal virtual string GetName() => _name;
		internal virtual void SetName(string value) => _name = value ?? "";

		public int GetInstanceID() => _instanceId;
		public override int GetHashCode() => _instanceId;
		public override bool Equals(object other)
		{
			if (other != null && !(other is Object))
				return false;
			return Same(this, (Object)other);
		}
		public override string ToString() => name + " (" + GetType().FullName + ")";

		// Unity's fake null: a destroyed object equals null.
		static bool Same(Object a, Object b)
		{
			bool aNull = (object)a == null || a._destroyed, bNull = (object)b == null || b._destroyed;
			if (aNull || bNull)
				return aNull && bNull;
			return ReferenceEquals(a, b);
		}
		public static bool operator ==(Object a, Object b) => Same(a, b);
		public static bool operator !=(Object a, Object b) => !Same(a, b);
		public static implicit operator bool(Object exists) => (object)exists != null && !exists._destroyed;

		public static Object Instantiate(Object original) => Cloner.Instantiate(original, null, false, null, null);
		public static Object Instantiate(Object original, Transform parent) => Cloner.Instantiate(original, parent, false, null, null);
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Cloner.Instantiate(original, null, true, position, rotation);
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => Cloner.Instantiate(original, parent, true, position, rotation);
		public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
		public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate((Object)original, parent);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Instantiate((Object)original, position, rotation);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Instantiate((Object)original, position, rotation, parent);

		public static void Destroy(Object obj) => Destroy(obj, 0f);
		/// <summary>
		/// Here a due destroy runs only at the end of Engine.Frame, after LateUpdate, rendering and
		/// WaitForEndOfFrame routines, whereas Unity destroys before rendering.
		/// </summary>
		public static void Destroy(Object obj, float t) => Runtime.DestroyLater(obj, t);
		public static void DestroyImmediate(Object obj) => Runtime.DestroyNow(obj);

		public static void DontDestroyOnLoad(Object target)
		{
			var go = target as GameObject ?? (target as Component)?.gameObject;
			if (go == null)
				return;
			if (go.transform.parent != null)
			{
				Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
				return;
			}
			go.SetSceneTree(SceneManagement.SceneManager.DontDestroyOnLoadScene);
		}

		// Active objects in loaded scenes (disabled components on active objects are found too, as in Unity).
		public static T FindObjectOfType<T>() where T : Object
		{
			foreach (var obj in Runtime.FindAll(typeof(T)))
				return (T)obj;
			return null;
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			var found = new List<T>();
			foreach (var obj in Runtime.FindAll(typeof(T)))
				found.Add((T)obj);
			return found.ToArray();
		}
	}
}
