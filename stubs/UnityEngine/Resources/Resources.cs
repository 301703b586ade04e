// Stand-in for Unity's UnityEngine.Resources and UnityEngine.AssetBundle (file format: AssetLoader.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public static class Resources
	{
		public static Object Load(string path) => AssetLoader.resources.Load(path, typeof(Object));

		public static T Load<T>(string path) where T : Object => (T)AssetLoader.resources.Load(path, typeof(T));

		public static T[] LoadAll<T>(string path) where T : Object => AssetLoader.resources.LoadAll(path, typeof(T)).Cast<T>().ToArray();

		// Unity's built-in assets (such as "Arial.ttf") are blank placeholders here, as the game's art is.
		public static Object GetBuiltinResource(Type type, string path)
		{
			return AssetLoader.resources.Placeholder("builtin:" + path.ToLowerInvariant(), Path.GetFileNameWithoutExtension(path), type);
		}

		// Every object of the type, inactive ones and loaded assets (prefabs) included.
		public static T[] FindObjectsOfTypeAll<T>() where T : Object
		{
			var found = new List<T>();
			var roots = AssetLoader.resources.Loaded().OfType<GameObject>().ToList();
			foreach (var go in Runtime.LiveObjects().Concat(roots.SelectMany(Tree)))
			{
				if (go is T g)
					found.Add(g);
				foreach (var c in go._components)
					if (c is T t && !c._destroyed)
						found.Add(t);
			}
			found.AddRange(AssetLoader.resources.Loaded().OfType<T>().Where(o => !(o is GameObject)));
			return found.ToArray();
		}

		static IEnumerable<GameObject> Tree(GameObject go)
		{
			yield return go;
			foreach (var child in go.transform._children)
				foreach (var x in Tree(child._gameObject))
					yield return x;
		}
	}

	// A bundle here is a folder in the Resources file format; a missing one loads as null, as in Unity.
	public class AssetBundle : Object
	{
		AssetLoader _loader;

		public static AssetBundle LoadFromFile(string path)
		{
			if (!Directory.Exists(path))
			{
				Debug.LogError("Unable to open archive file: " + path);
				return null;
			}
			return new AssetBundle { _loader = new AssetLoader(Path.GetFullPath(path)), name = Path.GetFileName(path) };
		}

		public Object LoadAsset(string name, Type type) => _loader.Load(name, type);

		public void Unload(bool unloadAllLoadedObjects)
		{
			if (unloadAllLoadedObjects)
				foreach (var obj in _loader.Loaded().ToList())
					Runtime.DestroyNow(obj);
			_destroyed = true;
		}
	}
}
