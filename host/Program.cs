// The start: does Unity's part for the game. It sets the data folder, builds the root objects that each scene
// asset would hold (scene assets are not part of the game's code: the host's own, host/Scenes/*.prefab.json), runs the
// frames, and prints the game's log (Debug.Log goes to stdout) with what the screen shows (the modal, the pullout
// page, the level in the builder).
//   dotnet run --project host -- [SceneClass] [frames] [--data DIR] [--env development|test]
// Without a frame count it runs in real time until Application.Quit. Each line on stdin is a user action: "x y" moves
// the pointer to that screen point; a key name (Escape, Alpha1, Return, Mouse0 for the pointer's button...) is pressed
// for a frame, "+Key" holds it down until "-Key"; any other name clicks the active object of that name as soon as there
// is one ("Name#N": the N-th of that name), "@Name" moves the pointer onto it, "Name=value" types into it (an input
// field, a slider, a dropdown's option) (echo CloseButton | dotnet run --project host -- 600).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using BravoNo;
using BravoNo.UI;
using Spine.Unity;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program
{
	public static Env.Type environment = Env.Type.Development;   // the AppInitializer's (its inspector value)
	static readonly ConcurrentQueue<string> _actions = new ConcurrentQueue<string>();
	static string _shownModal, _shownPage, _shownLevel, _shownRabbits;
	static List<string> _shownTexts = new List<string>();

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
		// The builder opened on its own has no level: as a developer does, click its New Level button (the template level).
		if (firstScene == "BuilderScene")
			_actions.Enqueue("NewLevelButton");
		new Thread(() => { string line; while ((line = Console.ReadLine()) != null) if (line.Trim() != "") _actions.Enqueue(line.Trim()); }) { IsBackground = true }.Start();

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

	static AssetBundle _sceneAssets;

	// The root objects of a scene, from the host's scene assets (host/Scenes/*.prefab.json): the app's (once), every
	// scene's cameras and UI canvas, then the scene's own, Scenes/<name>, or else the scene's object alone. A
	// PulloutMenuScene whose asset has no nav bar gets the menu button's, and Esc for the menu. (The tests use it too.)
	public static void BuildScene(string sceneName)
	{
		var sceneType = Type.GetType(sceneName + ", Assembly-CSharp");
		if (sceneType != null && !typeof(MonoBehaviour).IsAssignableFrom(sceneType))
			sceneType = null;
		if (sceneType == null)
			Debug.LogWarning("[Host] No scene class " + sceneName + ": the scene stays empty");
		if (AppInitializer.Instance == null)
		{
			var app = SceneAsset("App");
			app.GetComponentInChildren<AppInitializer>(true).environment = environment;
			Wake(app, null);
		}
		var cameras = SceneAsset("Cameras");
		var canvas = (RectTransform)cameras.Find("UICamera/Canvas");
		canvas.sizeDelta = new Vector2(Screen.width, Screen.height);
		Wake(cameras, null);
		if (sceneType == null)
			return;

		var holder = SceneAsset(sceneName) ?? new GameObject("Scene").transform;
		holder.gameObject.SetActive(false);
		var sceneObject = holder.Find(sceneName)?.gameObject ?? new GameObject(sceneName);
		sceneObject.transform.SetParent(holder, false);
		var scene = (MonoBehaviour)(sceneObject.GetComponent(sceneType) ?? sceneObject.AddComponent(sceneType));
		if (scene is PulloutMenuScene pulloutMenuScene && holder.GetComponentInChildren<PulloutSceneNavBar>(true) == null)
		{
			var navBar = UIObject("NavBar", canvas);
			var menuButton = UIObject("MenuButton", navBar.transform);
			menuButton.tag = "PulloutMenuButton";
			menuButton.AddComponent<Image>().raycastTarget = false;   // the host's: clicked by its name, the pointer goes through
			menuButton.AddComponent<Button>();
			navBar.AddComponent<PulloutSceneNavBar>();
			var entry = new OnKeyDownActions.Entry { keyCodes = new[] { KeyCode.Escape }, onKeyDown = new OnKeyDownActions.Entry.Event() };
			entry.onKeyDown.AddListener(key => pulloutMenuScene.EscPressed());
			sceneObject.AddComponent<OnKeyDownActions>().keyDownActionEntries.Add(entry);
		}
		if (scene is MasterLevelScene masterLevelScene)
		{
			masterLevelScene.tutorialGraphic = UIObject("TutorialGraphic", canvas).AddComponent<SkeletonGraphic>();
			masterLevelScene.tutorialGraphic.raycastTarget = false;   // an animation over the screen: the pointer goes through
		}
		Wake(holder, canvas);
	}

	// A copy of the scene asset: an inactive holder of the scene's root objects, in the order they wake (null if none).
	static Transform SceneAsset(string name)
	{
		_sceneAssets = _sceneAssets ?? AssetBundle.LoadFromFile(Path.Combine(AppContext.BaseDirectory, "SceneAssets"));
		var asset = (GameObject)_sceneAssets.LoadAsset("Scenes/" + name, typeof(GameObject));
		return asset == null ? null : UnityEngine.Object.Instantiate(asset).transform;
	}

	// Moves the holder's roots into the scene in their order, which wakes them; the children of one named "Canvas" go
	// on the UI canvas.
	static void Wake(Transform holder, Transform canvas)
	{
		while (holder.childCount > 0)
		{
			var root = holder.GetChild(0);
			if (root.name != "Canvas" || canvas == null)
			{
				root.SetParent(null, false);
				continue;
			}
			while (root.childCount > 0)
				root.GetChild(0).SetParent(canvas, false);
			UnityEngine.Object.DestroyImmediate(root.gameObject);
		}
		UnityEngine.Object.DestroyImmediate(holder.gameObject);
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

	// Presses the next key (returned: released after the frame), holds or releases one ("+Key", "-Key"), moves the
	// pointer ("x y", or "@Name" onto that object), sets a control ("Name=value") or clicks an object ("Name"), the
	// last three once the object is there. "Name#N" is the N-th active object of that name in hierarchy order.
	static KeyCode? DoUserAction()
	{
		if (!_actions.TryPeek(out var action))
			return null;
		var point = action.Split(' ');
		if (point.Length == 2 && float.TryParse(point[0], out var x) && float.TryParse(point[1], out var y))
		{
			_actions.TryDequeue(out _);
			Engine.mousePosition = new Vector3(x, y, 0f);   // the pointer moves there (Mouse0 then presses it)
			return null;
		}
		if (Enum.TryParse(action, out KeyCode key))
		{
			_actions.TryDequeue(out _);
			Engine.SetKey(key, true);
			return key;
		}
		if ((action[0] == '+' || action[0] == '-') && Enum.TryParse(action.Substring(1), out KeyCode heldKey))
		{
			_actions.TryDequeue(out _);
			Engine.SetKey(heldKey, action[0] == '+');
			return null;
		}
		int equals = action.IndexOf('=');
		string name = (equals < 0 ? action : action.Substring(0, equals)).TrimStart('@');
		var target = Find(name);
		if (target == null || !_actions.TryDequeue(out _))
			return null;
		if (action[0] == '@')
			Engine.mousePosition = ScreenCentre(target);
		else if (equals >= 0)
		{
			try { SetControl(target, action.Substring(equals + 1)); }
			catch (Exception e) { Debug.LogException(e); }   // as Unity logs an exception in a callback (the control's events), and goes on
		}
		else
		{
			Debug.Log("[Host] Click " + action);
			ExecuteEvents.Execute(target, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
		}
		return null;
	}

	// "Name" (or a path, as GameObject.Find takes it), or "Name#N": the N-th active object of that name, from 1.
	static GameObject Find(string name)
	{
		int hash = name.LastIndexOf('#');
		if (hash < 0 || !int.TryParse(name.Substring(hash + 1), out var n))
			return GameObject.Find(name);
		name = name.Substring(0, hash);
		var found = new List<GameObject>();
		void Walk(Transform t)
		{
			if (t.name == name)
				found.Add(t.gameObject);
			foreach (Transform child in t)
				if (child.gameObject.activeInHierarchy)
					Walk(child);
		}
		foreach (var root in UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.parent == null))
			Walk(root);
		return n >= 1 && n <= found.Count ? found[n - 1] : null;
	}

	// Where the object's centre shows on screen: through its canvas's camera (none: an overlay canvas, a pixel a unit;
	// a world space one without its own: the main camera), or the main camera for an object of the world.
	static Vector3 ScreenCentre(GameObject target)
	{
		var rectTransform = target.transform as RectTransform;
		var world = rectTransform != null ? rectTransform.TransformPoint(rectTransform.rect.center) : target.transform.position;
		var canvas = target.GetComponentInParent<Canvas>();
		var camera = canvas == null || canvas.renderMode == RenderMode.WorldSpace && canvas.worldCamera == null ? Camera.main
			: canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : canvas.worldCamera;
		return camera != null ? camera.WorldToScreenPoint(world) : new Vector3(world.x, world.y, 0f);
	}

	// Typing into an input field (a click on it selects it first), a slider's value, a dropdown's option by its text.
	static void SetControl(GameObject target, string value)
	{
		Debug.Log("[Host] Set " + target.name + " to " + value);
		if (target.GetComponent<InputField>() is InputField inputField)
		{
			EventSystem.current.SetSelectedGameObject(target);
			inputField.text = value;
		}
		else if (target.GetComponent<Slider>() is Slider slider)
			slider.value = float.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
		else if (target.GetComponent<Dropdown>() is Dropdown dropdown)
			dropdown.value = dropdown.options.FindIndex(option => option.text == value);
		else
			Debug.LogWarning("[Host] " + target.name + " is no input field, slider or dropdown");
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
		var builder = UnityEngine.Object.FindObjectOfType<BuilderScene>();
		var definition = builder?.level == null ? null : builder.builderManager.levelDefinition;
		// Each object at its tile, with its turn, the end of its path and the objects it switches, if it has them.
		string Place(TileObject o) => o.name + "@" + o.startCoordinate.x + "," + o.startCoordinate.y;
		string Describe(TileObject o) => Place(o) + (o.StartRotation != 0f ? "(turned " + o.StartRotation + ")" : "")
			+ (definition.HasPositionalMovement(o) ? "(moving to " + definition.PositionalMovement(o).EndCoordinate(o.startCoordinate).Description + ")" : "")
			+ (definition.HasLinkedObjects(o) ? "(switching " + string.Join(" ", definition.LinkedTileObjectIds(o).Select(id => Place(definition.TileObjectWithId(id)))) + ")" : "");
		string shownLevel = definition == null ? null : builder.level.name + ", " + definition.gridSize.x + "x" + definition.gridSize.y
			+ ", " + string.Join(" ", definition.TileObjectEnumerator().Select(Describe));
		if (shownLevel != _shownLevel && (_shownLevel = shownLevel) != null)
			Debug.Log("[Host] Level in the builder: " + shownLevel);
		string shownRabbits = string.Join(", ", UnityEngine.Object.FindObjectsOfType<RabbitComponent>().Where(r => r.isPlayerRabbit && r.entity.environment != null)
			.Select(r => (r.entity == RabbitComponent.localPlayerEntity ? "yours" : "player " + r.entity.connectionId) + " at " + r.entity.WorldCenter().LevelEnvironmentCoordinate().Description));
		if (shownRabbits != _shownRabbits && (_shownRabbits = shownRabbits) != "")
			Debug.Log("[Host] Rabbits: " + shownRabbits);
		// The texts shown: a notification while it is slid in, a status or error text while it is active.
		var shownTexts = UnityEngine.Object.FindObjectsOfType<NotificationPanel>().Where(p => p.rectTransform.anchoredPosition != p.startPosition).Select(p => p.text.text)
			.Concat(UnityEngine.Object.FindObjectsOfType<LocalizedStatusText>().Select(t => t.text.text)).ToList();
		foreach (var text in shownTexts.Except(_shownTexts))
			Debug.Log("[Host] Text shown: " + text);
		_shownTexts = shownTexts;
	}

	#endregion
}
