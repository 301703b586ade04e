// The start: does Unity's part for the game. It sets the data folder, builds the root objects that each scene
// asset would hold (scene assets are not part of the code), runs the frames, and prints the game's log (Debug.Log
// goes to stdout) with what the screen shows (the modal, the pullout page).
//   dotnet run --project host -- [SceneClass] [frames] [--data DIR] [--env development|test]
// Without a frame count it runs in real time until Application.Quit. Each line on stdin is a user action: a key
// name (Escape, Alpha1, Return...) is pressed for a frame; any other name clicks the active object of that name as
// soon as there is one (echo CloseButton | dotnet run --project host -- 600).
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using BravoNo;
using BravoNo.UI;
using Newtonsoft.Json;
using Spine.Unity;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program
{
	public static Env.Type environment = Env.Type.Development;   // the AppInitializer's (its inspector value)
	static readonly ConcurrentQueue<string> _actions = new ConcurrentQueue<string>();
	static string _shownModal, _shownPage;

	static void Main(string[] args)
	{
		string firstScene = "SplashScene", data = Path.Combine(Path.GetTempPath(), "KR2", "data");
		int frames = 0;
		for (int i = 0; i < args.Length; i++)
		{
			if (args[i] == "--data") data = args[++i];
			else if (args[i] == "--env") environment = Env.FromString(args[++i]);
			else if (!int.TryParse(args[i], out frames)) firstScene = args[i];
		}
		Directory.CreateDirectory(data);
		Engine.persistentDataPath = data;
		// Newtonsoft-for-Unity's converters package sets the default settings at startup; AppInitializer amends them.
		var jsonSettings = new JsonSerializerSettings();
		JsonConvert.DefaultSettings = JsonConvert.DefaultSettings ?? (() => jsonSettings);
		new Thread(() => { string line; while ((line = Console.ReadLine()) != null) _actions.Enqueue(line.Trim()); }) { IsBackground = true }.Start();

		Engine.sceneLoading += scene => BuildScene(scene.name);
		SceneManager.LoadScene(firstScene);
		for (int frame = 0; !Engine.quitRequested && (frames <= 0 || frame < frames); frame++)
		{
			var pressedKey = DoUserAction();
			Engine.Frame();
			if (pressedKey != null) Engine.SetKey(pressedKey.Value, false);
			PrintScreen();
			if (frames <= 0) Thread.Sleep(16);
		}
	}

	#region Scenes

	// The root objects of a scene: the app singletons (once), the cameras, the UI canvas and the scene's object.
	// (The tests build their scenes with it too.)
	public static void BuildScene(string sceneName)
	{
		var sceneType = Type.GetType(sceneName + ", Assembly-CSharp");
		if (sceneType == null || !typeof(MonoBehaviour).IsAssignableFrom(sceneType))
			Debug.LogWarning("[Host] No scene class " + sceneName + ": the scene stays empty");
		if (AppInitializer.Instance == null)
		{
			var app = Inactive("AppInitializer", null);
			var initializer = app.AddComponent<AppInitializer>();
			initializer.environment = environment;
			initializer.targetFrameRate = 60;
			initializer.colorPalette = app.AddComponent<ColorPalette>();
			initializer.colorPalette.errorColor = new Color(0.9f, 0.2f, 0.2f);
			app.SetActive(true);
		}
		if (AudioHelper.Instance == null)
		{
			var audio = Inactive("AudioHelper", null);
			var helper = audio.AddComponent<AudioHelper>();
			helper.backgroundAudioSource = audio.AddComponent<AudioSource>();
			helper.masterMixer = Resources.Load<AudioMixer>("Audio/MasterMixer");
			audio.SetActive(true);
		}

		var mainCamera = new GameObject("Main Camera") { tag = "MainCamera" };
		mainCamera.AddComponent<Camera>();
		mainCamera.AddComponent<KRCamera>();
		var uiCamera = new GameObject("UICamera") { tag = "UICamera" };
		uiCamera.AddComponent<Camera>();
		uiCamera.AddComponent<UICamera>();
		var canvas = UIObject("Canvas", uiCamera.transform);
		canvas.AddComponent<Canvas>();
		canvas.AddComponent<GraphicRaycaster>();
		var canvasTransform = (RectTransform)canvas.transform;
		canvasTransform.sizeDelta = new Vector2(Screen.width, Screen.height);
		canvasTransform.position = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
		var modals = Inactive("ModalDisplayer", canvas.transform);
		var dimmer = UIObject("Dimmer", modals.transform);
		dimmer.AddComponent<Image>().color = new Color(0f, 0f, 0f, 0.5f);
		dimmer.SetActive(false);
		modals.AddComponent<ModalDisplayer>().dimmer = dimmer;
		modals.SetActive(true);
		var eventSystem = new GameObject("EventSystem");
		eventSystem.transform.SetParent(uiCamera.transform);
		eventSystem.AddComponent<EventSystem>();
		if (sceneType == null)
			return;

		var sceneObject = SceneAssetObjects(sceneName, canvas.transform) ?? Inactive(sceneName, null);
		var scene = (MonoBehaviour)(sceneObject.GetComponent(sceneType) ?? sceneObject.AddComponent(sceneType));
		if (scene is PulloutMenuScene pulloutMenuScene)
		{
			// The scene's nav bar with its menu button, and Esc for the menu (or the modal).
			var navBar = UIObject("NavBar", canvas.transform);
			var menuButton = UIObject("MenuButton", navBar.transform);
			menuButton.tag = "PulloutMenuButton";
			menuButton.AddComponent<Image>();
			menuButton.AddComponent<Button>();
			navBar.AddComponent<PulloutSceneNavBar>();
			var entry = new OnKeyDownActions.Entry { keyCodes = new[] { KeyCode.Escape }, onKeyDown = new OnKeyDownActions.Entry.Event() };
			entry.onKeyDown.AddListener(key => pulloutMenuScene.EscPressed());
			sceneObject.AddComponent<OnKeyDownActions>().keyDownActionEntries.Add(entry);
		}
		if (scene is MasterLevelScene masterLevelScene)
			masterLevelScene.tutorialGraphic = UIObject("TutorialGraphic", canvas.transform).AddComponent<SkeletonGraphic>();
		sceneObject.SetActive(true);
	}

	// The objects of a scene whose inspector values matter (its panels, its network manager) come from the prefab
	// Scenes/<name>: an inactive holder of the scene's root objects, which wake as they move to the scene's root (those
	// of its "Canvas" go on the UI canvas). Returns the scene's own object (named after the scene), still inactive.
	static GameObject SceneAssetObjects(string sceneName, Transform canvas)
	{
		var asset = Resources.Load<GameObject>("Scenes/" + sceneName);
		if (asset == null)
			return null;
		var holder = UnityEngine.Object.Instantiate(asset).transform;
		GameObject sceneObject = null;
		while (holder.childCount > 0)
		{
			var root = holder.GetChild(0);
			if (root.name == "Canvas")
			{
				while (root.childCount > 0)
					root.GetChild(0).SetParent(canvas, false);
				UnityEngine.Object.DestroyImmediate(root.gameObject);
				continue;
			}
			root.SetParent(null, false);
			if (root.name == sceneName)
				sceneObject = root.gameObject;
		}
		UnityEngine.Object.DestroyImmediate(holder.gameObject);
		return sceneObject;
	}

	// Inactive until its inspector values are set, as a scene asset's object is when it wakes.
	static GameObject Inactive(string name, Transform parent)
	{
		var go = parent == null ? new GameObject(name) : UIObject(name, parent);
		go.SetActive(false);
		return go;
	}

	static GameObject UIObject(string name, Transform parent)
	{
		var go = new GameObject(name, typeof(RectTransform));
		go.transform.SetParent(parent, false);
		var rectTransform = (RectTransform)go.transform;
		rectTransform.anchorMin = Vector2.zero;
		rectTransform.anchorMax = Vector2.one;
		rectTransform.sizeDelta = Vector2.zero;
		return go;
	}

	#endregion

	#region The user and the screen

	// Presses the next key (returned: released after the frame) or clicks the next object once it is there.
	static KeyCode? DoUserAction()
	{
		if (!_actions.TryPeek(out var action))
			return null;
		if (Enum.TryParse(action, out KeyCode key))
		{
			_actions.TryDequeue(out _);
			Engine.SetKey(key, true);
			return key;
		}
		var target = GameObject.Find(action);
		if (target != null && _actions.TryDequeue(out _))
		{
			Debug.Log("[Host] Click " + action);
			ExecuteEvents.Execute(target, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
		}
		return null;
	}

	static void PrintScreen()
	{
		var modal = ModalDisplayer.SceneInstance?.displayedModal;
		string shownModal = modal == null ? null : modal.name + ": " + modal.headerText?.text + " / " + modal.descriptionText?.text;
		if (shownModal != _shownModal && (_shownModal = shownModal) != null)
			Debug.Log("[Host] Modal shown: " + shownModal);
		var pulloutMenu = UnityEngine.Object.FindObjectOfType<PulloutMenu>();
		string shownPage = pulloutMenu?.currentPageData == null ? null : pulloutMenu.pulloutPage.titleText.text;
		if (shownPage != _shownPage && (_shownPage = shownPage) != null)
			Debug.Log("[Host] Pullout page shown: " + shownPage);
	}

	#endregion
}
