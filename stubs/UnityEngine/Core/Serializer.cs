// Stand-in for Unity's serializer: which fields are serialized, their defaults on creation, and the copy of
// serialized state that Object.Instantiate makes (references into the cloned hierarchy point into the clone).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.Events;

namespace UnityEngine
{
	internal static class Serializer
	{
		const int MaxDepth = 7;
		static readonly Dictionary<Type, FieldInfo[]> s_fields = new Dictionary<Type, FieldInfo[]>();
		static readonly Dictionary<Type, bool> s_serializable = new Dictionary<Type, bool>();

		// Unity's rule: public or [SerializeField], not [NonSerialized], static, const or readonly.
		internal static bool IsSerialized(FieldInfo f)
		{
			return !f.IsStatic && !f.IsInitOnly && !f.IsLiteral && !f.IsDefined(typeof(NonSerializedAttribute), false)
				&& (f.IsPublic || f.IsDefined(typeof(SerializeField), false));
		}

		// The serialized fields of a type, base classes included. The stand-ins' own classes (namespace UnityEngine*)
		// hold the native state of Unity's components: all their fields count but readonly and [NonSerialized] ones.
		internal static FieldInfo[] Fields(Type type)
		{
			if (s_fields.TryGetValue(type, out var fields))
				return fields;
			var list = new List<FieldInfo>();
			for (var t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component) && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				bool native = t.Namespace != null && t.Namespace.StartsWith("UnityEngine");
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if ((native ? !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) : IsSerialized(f)) && IsSerializable(f.FieldType))
						list.Add(f);
			}
			return s_fields[type] = list.ToArray();
		}

		static bool IsNative(Type t) => t.Namespace != null && t.Namespace.StartsWith("UnityEngine");
		static bool IsSystem(Type t) => t.Namespace != null && t.Namespace.StartsWith("System");

		static bool IsSerializableClass(Type t)
		{
			return t.IsClass && !t.IsAbstract && t.IsDefined(typeof(SerializableAttribute), false)
				&& !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t) && !IsSystem(t);
		}

		// The element type of an array or List<>, else null.
		static Type Element(Type t)
		{
			if (t.IsArray)
				return t.GetArrayRank() == 1 ? t.GetElementType() : null;
			return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;
		}

		// Whether Unity serializes a field of this type (no nested collections; structs of Unity or [Serializable]).
		static bool IsSerializable(Type t)
		{
			if (s_serializable.TryGetValue(t, out bool ok))
				return ok;
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
				ok = true;
			else if (typeof(UnityEventBase).IsAssignableFrom(t))
				ok = !t.IsAbstract;
			else if (Element(t) is Type element)
				ok = Element(element) == null && IsSerializable(element);
			else if (t.IsValueType)
				ok = IsNative(t) || t.IsDefined(typeof(SerializableAttribute), false) && !IsSystem(t);
			else
				ok = IsSerializableClass(t);
			return s_serializable[t] = ok;
		}

		internal static object New(Type t)
		{
			return t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
				? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
		}

		// Unity's defaults on creation: a null UnityEvent, List, array, string or [Serializable] class becomes an
		// empty instance, and so on inside [Serializable] classes.
		internal static void InitFields(object obj) => InitFields(obj, 0);

		static void InitFields(object obj, int depth)
		{
			foreach (var f in Fields(obj.GetType()))
			{
				if (!IsSerialized(f))
					continue;
				var t = f.FieldType;
				var value = f.GetValue(obj);
				if (value == null)
				{
					if (t == typeof(string))
						value = "";
					else if (t.IsArray)
						value = Array.CreateInstance(t.GetElementType(), 0);
					else if (Element(t) != null || typeof(UnityEventBase).IsAssignableFrom(t))
						value = Activator.CreateInstance(t);
					else if (IsSerializableClass(t) && depth < MaxDepth)
						value = New(t);
					else
						continue;
					f.SetValue(obj, value);
				}
				if (IsSerializableClass(t) && depth < MaxDepth)
					InitFields(value, depth + 1);
			}
		}

		// Copies the serialized state of one object onto another of the same type; a value Unity would not
		// serialize is left as the target's constructor made it.
		internal static void CopyFields(object from, object to, Dictionary<Object, Object> remap, int depth = 0)
		{
			foreach (var f in Fields(from.GetType()))
				if (TryCopy(f.GetValue(from), f.FieldType, remap, depth, out var copy))
					f.SetValue(to, copy);
		}

		static bool TryCopy(object value, Type t, Dictionary<Object, Object> remap, int depth, out object copy)
		{
			copy = value;
			if (!IsSerializable(t))
				return false;
			if (t == typeof(string))
				copy = value ?? "";
			else if (typeof(Object).IsAssignableFrom(t))
			{
				if (value != null && remap.TryGetValue((Object)value, out var mapped))
					copy = mapped;
			}
			else if (typeof(UnityEventBase).IsAssignableFrom(t))
			{
				var e = (UnityEventBase)Activator.CreateInstance(value?.GetType() ?? t);
				if (value != null)
					e.CopyPersistent((UnityEventBase)value, o => o != null && remap.TryGetValue(o, out var m) ? m : o);
				copy = e;
			}
			else if (Element(t) is Type element)
			{
				var source = (IList)value ?? Array.Empty<object>();
				var result = t.IsArray ? Array.CreateInstance(element, source.Count) : (IList)Activator.CreateInstance(t);
				for (int i = 0; i < source.Count; i++)
				{
					TryCopy(source[i], element, remap, depth + 1, out var item);
					if (t.IsArray)
						result[i] = item;
					else
						result.Add(item);
				}
				copy = result;
			}
			else if (t.IsValueType && !t.IsPrimitive && !t.IsEnum && !IsNative(t))
			{
				copy = Activator.CreateInstance(t);
				CopyFields(value, copy, remap, depth + 1);
			}
			else if (t.IsClass)
			{
				copy = depth >= MaxDepth ? null : New(t);
				if (copy != null && value != null)
					CopyFields(value, copy, remap, depth + 1);
				else if (copy != null)
					InitFields(copy, depth + 1);
			}
			return true;
		}
	}

	// Object.Instantiate: clones a GameObject hierarchy (or a plain asset such as a ScriptableObject).
	internal static class Cloner
	{
		internal static Object Instantiate(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
		{
			if (original == null)
				throw new ArgumentException("The Object you want to instantiate is null.");
			var source = original as GameObject ?? (original as Component)?.gameObject;
			var remap = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			if (source == null)
			{
				var copy = (Object)Serializer.New(original.GetType());
				Serializer.CopyFields(original, copy, remap);
				copy.name = original.name + "(Clone)";
				return copy;
			}
			var root = CloneTree(source, remap);
			foreach (var pair in remap)
				if (pair.Key is Component)
					Serializer.CopyFields(pair.Key, pair.Value, remap);
			root.name = source.name + "(Clone)";
			var t = root.transform;
			if (position.HasValue)
			{
				t.SetParent(parent, false);
				t.position = position.Value;
				t.rotation = rotation.Value;
			}
			else if (parent == null || worldSpace)
			{
				t._localPosition = source.transform.position;
				t._localRotation = source.transform.rotation;
				t._localScale = source.transform.lossyScale;
				t.SetParent(parent, true);
			}
			else
				t.SetParent(parent, false);
			Runtime.MakeLive(root, parent != null && parent._gameObject.isLive ? parent._gameObject._scene : SceneManagement.SceneManager.ActiveSceneData);
			return remap[original];
		}

		// Builds the copy as prefab-asset objects (no lifecycle yet); fields are copied afterwards.
		static GameObject CloneTree(GameObject source, Dictionary<Object, Object> remap)
		{
			var go = new GameObject(source.name, true) { tag = source.tag, layer = source.layer };
			go._activeSelf = source._activeSelf;
			if (source.transform is RectTransform)
				Transform.Replace(go.transform);
			remap[source] = go;
			remap[source.transform] = go.transform;
			for (int i = 1; i < source._components.Count; i++)
			{
				var copy = remap[source._components[i]] = go.AddRaw(source._components[i].GetType());
				if (copy is Behaviour behaviour)
					behaviour._enabled = ((Behaviour)source._components[i])._enabled;
			}
			foreach (var child in source.transform._children)
			{
				var clone = CloneTree(child._gameObject, remap).transform;
				clone._parent = go.transform;
				go.transform._children.Add(clone);
			}
			return go;
		}
	}
}
