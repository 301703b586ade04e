// Stand-in for Unity's UnityEngine.SceneManagement.SceneManager. Scene assets are not part of the code: a loaded
// scene starts empty, and Engine.sceneLoading lets the host build its root objects (what the asset would hold).
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
	/// <summary>
	/// Tracks the loaded scenes and the active one; a load is queued with the current frame, and
	/// RunLoads carries it out in a later frame once its operation allows activation. A Single load
	/// unloads every scene and destroys their objects, then adds an empty scene that
	/// Engine.RaiseSceneLoading fills, makes it active and raises activeSceneChanged and
	/// sceneLoaded.
	/// </summary>
	public enum LoadSceneMode
	{
		Single,
	}

	public static class SceneManager
	{
		sealed class PendingLoad
		{
			internal string name;
			internal LoadSceneMode mode;
			internal AsyncOperation operation;
			internal int frame;
		}

		static readonly List<SceneData> s_loaded = new List<SceneData>();
		static readonly List<PendingLoad> s_pending = new List<PendingLoad>();
		static SceneData s_active, s_building;
		internal static readonly SceneData DontDestroyOnLoadScene = new SceneData { name = "DontDestroyOnLoad" };

		public static event UnityAction<Scene, Scene> activeSceneChanged;
		public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

		static SceneManager() => Reset();

		// Where new GameObjects go: the scene being built, else the active scene.
		internal static SceneData ActiveSceneData => s_building ?? s_active;

		// A fresh app (Engine.Reset): no scene, no pending load and no subscriber left from the last one.
		internal static void Reset()
		{
			activeSceneChanged = null;
			sceneLoaded = null;
			foreach (var s in s_loaded)
				s.loaded = false;
			s_loaded.Clear();
			s_pending.Clear();
			s_building = null;
			s_active = new SceneData { name = "Untitled" };
			s_loaded.Add(s_active);
		}

		public static Scene GetActiveScene() => new Scene(s_active);

		public static Scene GetSceneByName(string name)
		{
			foreach (var s in s_loaded)
				if (s.name == name)
					return new Scene(s);
			return default(Scene);
		}

		public static bool SetActiveScene(Scene scene)
		{
			if (!scene.isLoaded || scene._data == DontDestroyOnLoadScene)
				return false;
			var old = s_active;
			s_active = scene._data;
			if (old != s_active)
				activeSceneChanged?.Invoke(new Scene(old), scene);
			return true;
		}

		public static Scene CreateScene(string sceneName)
		{
			var data = new SceneData { name = sceneName };
			s_loaded.Add(data);
			return new Scene(data);
		}

		public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
		public static void LoadScene(string sceneName, LoadSceneMode mode) => Queue(sceneName, mode);
		public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) => Queue(sceneName, mode);

		static AsyncOperation Queue(string name, LoadSceneMode mode)
		{
			var op = new AsyncOperation();
			s_pending.Add(new PendingLoad { name = name, mode = mode, operation = op, frame = Time.frameCount });
			return op;
		}

		public static AsyncOperation UnloadSceneAsync(string sceneName)
		{
			var scene = GetSceneByName(sceneName)._data;
			if (scene == null || s_loaded.Count == 1)
			{
				Debug.LogError("Scene to unload is invalid or the last loaded scene: " + sceneName);
				return null;
			}
			Unload(scene);
			if (scene == s_active)
				SetActiveScene(new Scene(s_loaded[0]));
			var op = new AsyncOperation();
			// The unload finishes at once in this stub, where Unity's completes over later frames.
			op.Complete();
			return op;
		}

		static void Unload(SceneData scene)
		{
			Runtime.DestroyWhere(go => go._scene == scene);
			scene.loaded = false;
			s_loaded.Remove(scene);
		}

		// At the start of a frame: the loads asked for in an earlier frame whose activation is allowed.
		internal static void RunLoads()
		{
			foreach (var load in s_pending.ToArray())
			{
				if (load.frame >= Time.frameCount || !load.operation.allowSceneActivation)
					continue;
				s_pending.Remove(load);
				var old = s_active;
				if (load.mode == LoadSceneMode.Single)
					foreach (var s in s_loaded.ToArray())
						Unload(s);
				var scene = new SceneData { name = load.name };
				s_loaded.Add(scene);
				s_building = scene;
				try
				{
					Engine.RaiseSceneLoading(new Scene(scene));
				}
				finally
				{
					s_building = null;
				}
				if (load.mode == LoadSceneMode.Single)
				{
					s_active = scene;
					activeSceneChanged?.Invoke(new Scene(old), new Scene(scene));
				}
				sceneLoaded?.Invoke(new Scene(scene), load.mode);
				load.operation.Complete();
			}
		}
	}
}
