// Stand-in for Unity's asset loading behind Resources and AssetBundle: a folder of the game's asset files.
//
// ==== File format of the game's Resources (the spec for writing them) ====
// Every folder named Resources under src/ is copied, merged, to <build output>/Resources/. An asset's path is its file
// path below Resources without extension, '/'-separated, case-insensitive ("Prefabs/Modal/WinLevelModal"):
//   X.prefab.json          a prefab: Load<GameObject>, or Load<SomeComponent> (that component of the prefab's root).
//   X.asset.json           a ScriptableObject (or other asset class): { "type": "KRPageData", <fields> }, as a
//                          prefab's component but with "res:" references only.
//   X.json, X.txt, X.bytes a TextAsset of the file's bytes.
//   any other file (X.png) art: the content is not read.
// Art: Load<T> of a type of the engine or a plugin (Sprite, Texture2D, AudioClip, Font, Material, SpineAtlasAsset...;
// not GameObject, components or TextAsset) returns a blank placeholder T named after the path's last segment, file
// or not (the game ships no art), unless an X.asset.json of that type exists. LoadAll<T>(folder) returns one per art
// file, so an empty Sprites/Grounds/forest/n.png gives LoadAll<Sprite>("Sprites/Grounds/forest/") a sprite "n".
// A placeholder Sprite is 256x256 transparent pixels (one shared texture), 100 pixels per unit, pivot in the centre.
// LoadAll(folder) takes the folder and its subfolders in path order ("" is everything); per path the first asset
// of the type, in the order prefab, asset, text, art. Untyped Load(path) finds no art. A loaded asset is cached:
// each Load returns the same object.
//
// Prefab: a GameObject as a JSON object (every key optional; "name" defaults to the file's name; // comments and
// trailing commas are allowed in every .prefab.json/.asset.json):
//   { "name": "Saw", "active": true, "tag": "Untagged", "layer": 9,
//     "position": [0, 0, 0], "rotation": [0, 0, 90], "scale": [1, 1, 1],          <- local; rotation: Euler degrees
//     "components": [
//       { "type": "CircleCollider2D", "radius": 0.5, "isTrigger": true },
//       { "type": "Saw", "speed": 2.5, "kind": "Metal", "sensor": "#Sensor:AttackSensor",
//         "debrisPrefab": "res:Prefabs/Debris/DebrisPiece", "onHit": [ { "target": "#:Saw", "method": "Stop" } ] } ],
//     "children": [ { "name": "Sensor", "components": [ { "type": "AttackSensor", "entity": "#:LevelEntity" } ] } ] }
// "type": a class name (its full name if two share it), the game's classes first, then the engine's and plugins'.
// A second "type" key in the same object sets the component's own member named type ({"type": "X", "type": "Rabbit"}).
// An unknown type is skipped with a warning (Unity's missing script). A component that a [RequireComponent]
// already added is filled by its entry, not added twice; a "Transform"/"RectTransform" entry fills the transform.
// The other keys name a field of the component (public or [SerializeField], inherited too) or else a public
// settable property (for Unity's components: "enabled", "radius", "sprite", "color", "sizeDelta"...). Values:
//   numbers, strings, bools; enums by name ("Up", "A, B") or number; Vector2/3/4, Color, Quaternion, Rect as
//   [x, y, ...] (Color [r, g, b(, a)], Quaternion [x, y, z] = Euler degrees) or {"x": 1, "y": 2}; arrays and
//   List<T> as [...]; [Serializable] classes and structs as {"field": value}; UnityEvent as a list of persistent
//   listeners [{"target": <reference>, "method": "Name"}] (with "argument": <value>, the static argument that
//   Unity's inspector gives a one-parameter method: {"target": "#:X", "method": "SetSpeed", "argument": 2}); a
//   UnityEngine.Object as null or
//     "#<path>[:Type]"  an object of this prefab: "#" its root, "#Child/Sub" below the root, ":Type" a component
//                       of it; a field of a component type takes that object's component of the field's type;
//     "res:<path>"      another asset, loaded as the field's type ("res:Sprites/Buttons/gold", "res:Prefabs/X").
// Loaded prefabs are prefab assets: in no scene, no Awake/OnEnable; Instantiate makes live copies.
// AssetBundle.LoadFromFile(dir) reads a folder in this same format; a missing one gives null.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using UnityEngine.Events;

namespace UnityEngine
{
	internal sealed class AssetLoader
	{
		const string GameAssembly = "Assembly-CSharp";
		enum Kind { Prefab, Asset, Text, Art }
		sealed class Entry
		{
			public string file, name;
			public Kind kind;
		}

		internal static readonly AssetLoader resources = new AssetLoader(Path.Combine(AppContext.BaseDirectory, "Resources"));
		static readonly Dictionary<string, Type> s_types = new Dictionary<string, Type>();
		static int s_assemblyCount;
		static Texture2D s_blank;

		readonly string _root;
		SortedDictionary<string, List<Entry>> _index;
		readonly Dictionary<string, Object> _cache = new Dictionary<string, Object>();

		internal AssetLoader(string root) => _root = root;

		internal IEnumerable<Object> Loaded() => _cache.Values.Where(o => o != null);

		#region Paths

		static string Key(string path) => path.Replace('\\', '/').TrimEnd('/').ToLowerInvariant();

		SortedDictionary<string, List<Entry>> Index()
		{
			if (_index != null)
				return _index;
			_index = new SortedDictionary<string, List<Entry>>(StringComparer.Ordinal);
			if (!Directory.Exists(_root))
				return _index;
			foreach (var file in Directory.EnumerateFiles(_root, "*", SearchOption.AllDirectories))
			{
				string rel = Path.GetRelativePath(_root, file).Replace('\\', '/'), lower = rel.ToLowerInvariant();
				var e = new Entry { file = file };
				if (lower.EndsWith(".prefab.json") || lower.EndsWith(".asset.json"))
				{
					e.kind = lower.EndsWith(".prefab.json") ? Kind.Prefab : Kind.Asset;
					rel = rel.Substring(0, rel.Length - (e.kind == Kind.Prefab ? 12 : 11));
				}
				else
				{
					string ext = Path.GetExtension(lower);
					e.kind = ext == ".json" || ext == ".txt" || ext == ".bytes" ? Kind.Text : Kind.Art;
					rel = rel.Substring(0, rel.Length - ext.Length);
				}
				e.name = rel.Substring(rel.LastIndexOf('/') + 1);
				if (!_index.TryGetValue(Key(rel), out var list))
					_index[Key(rel)] = list = new List<Entry>();
				list.Add(e);
				list.Sort((x, y) => x.kind.CompareTo(y.kind));
			}
			return _index;
		}

		#endregion

		#region Load

		internal Object Load(string path, Type type)
		{
			string key = Key(path);
			var found = Index().TryGetValue(key, out var entries) ? First(key, entries, type) : null;
			return found ?? (IsArt(type) ? Placeholder(key, path.TrimEnd('/').Substring(path.TrimEnd('/').LastIndexOf('/') + 1), type) : null);
		}

		internal List<Object> LoadAll(string folder, Type type)
		{
			string key = Key(folder);
			var found = new List<Object>();
			foreach (var pair in Index())
				if (key.Length == 0 || pair.Key == key || pair.Key.StartsWith(key + "/"))
				{
					var obj = First(pair.Key, pair.Value, type);
					if (obj != null)
						found.Add(obj);
				}
			return found;
		}

		Object First(string key, List<Entry> entries, Type type)
		{
			foreach (var e in entries)
			{
				Object obj = null;
				switch (e.kind)
				{
					case Kind.Prefab:
						if (type == typeof(Object) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
							obj = Cast(Cached(e.file, () => LoadPrefab(e)), type);
						break;
					case Kind.Asset:
						obj = Cached(e.file, () => LoadAsset(e));
						break;
					case Kind.Text:
						if (type.IsAssignableFrom(typeof(TextAsset)))
							obj = Cached(e.file, () => new TextAsset(File.ReadAllBytes(e.file)) { name = e.name });
						break;
					default:
						if (IsArt(type))
							obj = Placeholder(key, e.name, type);
						break;
				}
				if (obj != null && type.IsInstanceOfType(obj))
					return obj;
			}
			return null;
		}

		Object Cached(string key, Func<Object> load)
		{
			if (!_cache.TryGetValue(key, out var obj) || obj == null)
				obj = _cache[key] = load();
			return obj;
		}

		// Unity's and the plugins' asset types (not the game's own, nor scene objects or text) are art.
		static bool IsArt(Type type)
		{
			return typeof(Object).IsAssignableFrom(type) && type != typeof(Object) && type != typeof(GameObject) && type != typeof(TextAsset)
				&& !typeof(Component).IsAssignableFrom(type) && type.Assembly.GetName().Name != GameAssembly;
		}

		internal Object Placeholder(string key, string name, Type type)
		{
			return Cached("art:" + key + "|" + type.FullName, () =>
			{
				Object obj;
				if (type == typeof(Sprite))
					obj = Sprite.Create(s_blank ?? (s_blank = new Texture2D(256, 256) { name = "Placeholder" }), new Rect(0f, 0f, 256f, 256f), new Vector2(0.5f, 0.5f), 100f, 0, SpriteMeshType.Tight);
				else if (type.IsAssignableFrom(typeof(Texture2D)))
					obj = new Texture2D(256, 256);
				else if (type.IsAbstract)
					return null;
				else
				{
					obj = (Object)Serializer.New(type);
					Serializer.InitFields(obj);
				}
				obj.name = name;
				return obj;
			});
		}

		#endregion

		#region Prefabs and assets

		static JsonElement Parse(string file)
		{
			var options = new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip };
			return JsonDocument.Parse(File.ReadAllText(file), options).RootElement;
		}

		GameObject LoadPrefab(Entry e)
		{
			var root = Runtime.CreateAsset(e.name);
			_cache[e.file] = root;   // before the fields: prefabs may refer to each other
			var fill = new List<KeyValuePair<object, JsonElement>>();
			try
			{
				Build(root, Parse(e.file), fill);
				foreach (var pair in fill)
					Fill(pair.Key, pair.Value, root);
			}
			catch (Exception ex) when (!(ex is InvalidDataException))
			{
				_cache.Remove(e.file);
				throw new InvalidDataException(e.file + ": " + ex.Message, ex);
			}
			return root;
		}

		void Build(GameObject go, JsonElement node, List<KeyValuePair<object, JsonElement>> fill)
		{
			var claimed = new HashSet<Component>();
			foreach (var p in node.EnumerateObject())
				switch (p.Name)
				{
					case "name": go.name = p.Value.GetString(); break;
					case "active": go.SetActive(p.Value.GetBoolean()); break;
					case "tag": go.tag = p.Value.GetString(); break;
					case "layer": go.layer = p.Value.GetInt32(); break;
					case "position": go.transform._localPosition = (Vector3)Value(p.Value, typeof(Vector3), null, go); break;
					case "rotation": go.transform._localRotation = (Quaternion)Value(p.Value, typeof(Quaternion), null, go); break;
					case "scale": go.transform._localScale = (Vector3)Value(p.Value, typeof(Vector3), null, go); break;
					case "components":
						foreach (var c in p.Value.EnumerateArray())
						{
							string name = ClassName(c);
							var type = FindType(name);
							if (type == null || !typeof(Component).IsAssignableFrom(type))
								Debug.LogWarning("The referenced script (" + name + ") on this Behaviour is missing! (" + go.name + ")");
							else
								fill.Add(new KeyValuePair<object, JsonElement>(Add(go, type, claimed), c));
						}
						break;
					case "children":
						foreach (var c in p.Value.EnumerateArray())
						{
							var child = Runtime.CreateAsset("GameObject");
							child.transform.SetParent(go.transform, false);
							Build(child, c, fill);
						}
						break;
					default: Debug.LogWarning("Prefab " + go.name + ": unknown key " + p.Name); break;
				}
		}

		static Component Add(GameObject go, Type type, HashSet<Component> claimed)
		{
			if (type == typeof(Transform))
				return go.transform;
			if (type != typeof(RectTransform))
				foreach (var c in go._components)
					if (c.GetType() == type && claimed.Add(c))
						return c;
			var added = go.AddComponent(type);
			claimed.Add(added);
			return added;
		}

		Object LoadAsset(Entry e)
		{
			var json = Parse(e.file);
			string name = ClassName(json);
			var type = FindType(name);
			if (type == null || typeof(Component).IsAssignableFrom(type) || type == typeof(GameObject))
			{
				Debug.LogWarning(e.file + ": unknown asset type " + name);
				return null;
			}
			var obj = (Object)Serializer.New(type);
			Serializer.InitFields(obj);
			obj.name = e.name;
			_cache[e.file] = obj;
			try
			{
				Fill(obj, json, null);
			}
			catch (Exception ex) when (!(ex is InvalidDataException))
			{
				_cache.Remove(e.file);
				throw new InvalidDataException(e.file + ": " + ex.Message, ex);
			}
			return obj;
		}

		// The class an object names: its first "type" key.
		static string ClassName(JsonElement json) => json.EnumerateObject().First(p => p.Name == "type").Value.GetString();

		// Sets the members a JSON object names (in a component or asset the first "type" is the class, not a member).
		void Fill(object target, JsonElement json, GameObject prefab, bool named = true)
		{
			var type = target.GetType();
			bool classNamed = !named;
			foreach (var p in json.EnumerateObject())
			{
				if (p.Name == "type" && !classNamed)
				{
					classNamed = true;
					continue;
				}
				var field = Array.Find(Serializer.Fields(type), f => f.Name == p.Name);
				var property = field == null ? type.GetProperty(p.Name, BindingFlags.Instance | BindingFlags.Public) : null;
				if (field != null)
					field.SetValue(target, Value(p.Value, field.FieldType, field.GetValue(target), prefab));
				else if (property != null && property.CanWrite)
					property.SetValue(target, Value(p.Value, property.PropertyType, property.CanRead ? property.GetValue(target) : null, prefab));
				else
					Debug.LogWarning(type.Name + " has no serialized field or settable property " + p.Name);
			}
		}

		object Value(JsonElement v, Type t, object current, GameObject prefab)
		{
			if (v.ValueKind == JsonValueKind.Null)
				return t.IsValueType ? Activator.CreateInstance(t) : null;
			if (typeof(Object).IsAssignableFrom(t))
				return Reference(v.GetString(), t, prefab);
			if (typeof(UnityEventBase).IsAssignableFrom(t))
			{
				var e = (UnityEventBase)(current ?? Activator.CreateInstance(t));
				foreach (var l in v.EnumerateArray())
				{
					var target = Reference(l.GetProperty("target").GetString(), typeof(Object), prefab);
					var method = l.GetProperty("method").GetString();
					object value = null;
					if (l.TryGetProperty("argument", out var argument) && target != null)
						value = Value(argument, target.GetType().GetMethods().First(m => m.Name == method && m.GetParameters().Length == 1)
							.GetParameters()[0].ParameterType, null, prefab);
					e.AddPersistentListener(target, method, value);
				}
				return e;
			}
			if (t == typeof(string))
				return v.GetString();
			if (t == typeof(bool))
				return v.GetBoolean();
			if (t.IsEnum)
				return v.ValueKind == JsonValueKind.String ? Enum.Parse(t, v.GetString()) : Enum.ToObject(t, v.GetInt64());
			if (t.IsPrimitive)
				return Convert.ChangeType(v.GetDouble(), t, CultureInfo.InvariantCulture);
			var element = t.IsArray ? t.GetElementType() : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;
			if (element != null)
			{
				var items = v.EnumerateArray().Select(x => Value(x, element, null, prefab)).ToList();
				var list = t.IsArray ? Array.CreateInstance(element, items.Count) : (IList)Activator.CreateInstance(t);
				for (int i = 0; i < items.Count; i++)
					if (t.IsArray)
						list[i] = items[i];
					else
						list.Add(items[i]);
				return list;
			}
			if (v.ValueKind == JsonValueKind.Array)
			{
				var n = v.EnumerateArray().Select(x => x.GetSingle()).ToArray();
				if (t == typeof(Quaternion) && n.Length == 3)
					return Quaternion.Euler(n[0], n[1], n[2]);
				if (t == typeof(Rect))
					return new Rect(n[0], n[1], n[2], n[3]);
				var boxed = Activator.CreateInstance(t);
				var fields = t.GetFields(BindingFlags.Instance | BindingFlags.Public);
				for (int i = 0; i < n.Length && i < fields.Length; i++)
					fields[i].SetValue(boxed, n[i]);
				if (t == typeof(Color) && n.Length == 3)
					fields[3].SetValue(boxed, 1f);
				return boxed;
			}
			var obj = current ?? Serializer.New(t);
			if (current == null && !t.IsValueType)
				Serializer.InitFields(obj);
			Fill(obj, v, prefab, false);
			return obj;
		}

		Object Reference(string s, Type t, GameObject prefab)
		{
			// A bundle's asset may refer to the game's Resources, which Unity would have built into the bundle.
			if (s.StartsWith("res:"))
				return (this == resources || Index().ContainsKey(Key(s.Substring(4))) ? this : resources).Load(s.Substring(4), t);
			if (s.StartsWith("#") && prefab != null)
			{
				int colon = s.IndexOf(':');
				string path = colon < 0 ? s.Substring(1) : s.Substring(1, colon - 1);
				var go = path.Length == 0 ? prefab : prefab.transform.Find(path)?.gameObject;
				Object target = go;
				if (go != null && colon >= 0)
				{
					var type = FindType(s.Substring(colon + 1));
					target = type == null ? null : go.GetComponent(type);
				}
				if (target != null)
					return Cast(target, t);
			}
			Debug.LogWarning("Unresolved reference " + s + (prefab != null ? " in prefab " + prefab.name : ""));
			return null;
		}

		// An object as the given type: a GameObject or one of its components.
		static Object Cast(Object obj, Type t)
		{
			if (obj == null || t.IsInstanceOfType(obj))
				return obj;
			var go = obj as GameObject ?? (obj as Component)?.gameObject;
			if (go == null)
				return null;
			return t == typeof(GameObject) ? go : typeof(Component).IsAssignableFrom(t) ? go.GetComponent(t) : null;
		}

		// A UnityEngine.Object type by name or full name: the game's first, then the engine's and the plugins'.
		internal static Type FindType(string name)
		{
			if (s_types.TryGetValue(name, out var type) || AppDomain.CurrentDomain.GetAssemblies().Length == s_assemblyCount)
				return type;
			var game = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == GameAssembly);
			foreach (var reference in game?.GetReferencedAssemblies() ?? new AssemblyName[0])
				try
				{
					Assembly.Load(reference);
				}
				catch (Exception) { }
			var assemblies = AppDomain.CurrentDomain.GetAssemblies();
			s_assemblyCount = assemblies.Length;
			var engine = typeof(Object).Assembly;
			foreach (var a in assemblies.OrderBy(a => a == game ? 0 : 1))
			{
				if (a != engine && !a.GetReferencedAssemblies().Any(r => r.Name == engine.GetName().Name))
					continue;
				Type[] types;
				try
				{
					types = a.GetTypes();
				}
				catch (ReflectionTypeLoadException ex)
				{
					types = ex.Types.Where(x => x != null).ToArray();
				}
				foreach (var t in types)
					if (typeof(Object).IsAssignableFrom(t))
					{
						s_types.TryAdd(t.FullName, t);
						s_types.TryAdd(t.Name, t);
					}
			}
			s_types.TryGetValue(name, out type);
			return type;
		}

		#endregion
	}
}
