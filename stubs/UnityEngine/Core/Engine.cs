// The stand-in's own control surface (not Unity API), for host/ and the [UnityTest] runner.
//   Engine.Frame()             runs one frame: due scene loads; Start of new behaviours; the fixed steps due
//                              (FixedUpdate, then WaitForFixedUpdate routines); Update; routines waiting on
//                              null/WaitForSeconds/AsyncOperation/...; LateUpdate; WaitForEndOfFrame routines;
//                              due Destroys. A frame is 1/60 s of unscaled time (times Time.timeScale for Time.time).
//   Engine.Reset()             destroys every object (DontDestroyOnLoad too), starts a fresh empty scene
//                              "Untitled", resets time, input, quit request and opened URLs.
//   Engine.persistentDataPath, dataPath, streamingAssetsPath   what Application reports (settable).
//   Engine.quitRequested       set by Application.Quit(). Engine.openedURLs: every Application.OpenURL.
//   Engine.SetKey / mousePosition: input state; GetKeyDown/GetMouseButtonDown are true
//                              during the next frame only.
//   Engine.sceneLoading        raised when a loaded scene starts (empty), before activeSceneChanged and
//                              sceneLoaded; new GameObjects made in it go into that scene. The host builds
//                              there the root objects that the scene asset would hold.
//   Engine.earlyUpdate (internal): raised at the start of each frame, before scene loads and Start.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Engine
	{
		public static void Frame() => Runtime.Frame();

		public static void Reset()
		{
			Runtime.Reset();
			SceneManagement.SceneManager.Reset();
			Time.Reset();
			Input.Reset();
			Random.Reset();
			quitRequested = false;
			openedURLs.Clear();
		}

		public static string persistentDataPath { get; set; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "KR2", "persistent");
		public static string dataPath { get; set; } = AppContext.BaseDirectory;
		public static string streamingAssetsPath { get; set; } = System.IO.Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
		public static bool quitRequested { get; internal set; }
		public static List<string> openedURLs { get; } = new List<string>();

		public static void SetKey(KeyCode key, bool down) => Input.Set(key, down);
		public static Vector3 mousePosition { get => Input.mousePosition; set => Input.s_mousePosition = value; }

		public static event Action<SceneManagement.Scene> sceneLoading;
		internal static void RaiseSceneLoading(SceneManagement.Scene scene) => Runtime.Raise(sceneLoading, scene);

		internal static event Action earlyUpdate;
		internal static void RaiseEarlyUpdate() => Runtime.Raise(earlyUpdate);
	}
}
