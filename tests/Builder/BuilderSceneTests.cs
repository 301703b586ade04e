using System;
using System.Collections.Generic;
using System.Linq;
using BravoNo;
using BravoNo.Networking;
using BravoNo.UI;
using I2.Loc;
using KR2.Stubs;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace KR2.Tests
{
	// A logged-in player's template level opened in the BuilderScene as the game opens it (SceneTransitioner), with
	// the game server stand-in in process. The BuilderScene's objects that its scene asset holds besides those host/
	// builds (the BuilderManager, whose editors come with it, the toolbox, the nav bar buttons, the panels and the
	// input listeners) are built here around them.
	public abstract class BuilderSceneTests : AppSceneTests
	{
		protected const string EMAIL = "builder@kr2.example", PASSWORD = "builder-password";

		protected GameServer server;
		protected Level level;
		protected BuilderScene builderScene;
		protected BuilderManager builderManager;

		protected override string FirstScene => "PulloutMenuScene";
		protected LevelDefinition definition => builderManager.levelDefinition;

		[SetUp]
		public override void SetUpScene()
		{
			server = new GameServer();
			server.Start(0);
			Engine.sceneLoading += BuildBeforeSceneObject;
			base.SetUpScene();
			Engine.sceneLoading += BuildAroundSceneObject;
			ServerContext.Instance.url = server.Url;

			var userManager = AppInitializer.Instance.GetComponent<RemoteUserManager>();
			Request<User>(done => userManager.CreateAccount(EMAIL, "builder", PASSWORD, userManager, done));
			server.ConfirmEmail(EMAIL);
			Request<RemoteUserManager.LoginResponse>(done => userManager.Login(EMAIL, PASSWORD, userManager, done));
			var levelManager = userManager.gameObject.AddComponent<RemoteLevelManager>();
			level = Request<Level>(done => levelManager.CreateLevel(LevelFactory.TemplateLevel(20), levelManager, done));

			SceneTransitioner.TransitionToBuilderScene(level);
			RunUntil(() => (builderScene = Object.FindObjectOfType<BuilderScene>()) != null && builderScene.level != null
				&& ((ISceneReadyProvider)builderScene).IsSceneReady(), "the builder");
			// The tutorial opens once per account; close it.
			Click(ModalDisplayer.SceneInstance.displayedModal.GetComponent<BuilderHelpModal>().modal.closeButton.gameObject);
			Frames(20);
		}

		[TearDown]
		public override void TearDownScene()
		{
			Engine.sceneLoading -= BuildBeforeSceneObject;
			Engine.sceneLoading -= BuildAroundSceneObject;
			base.TearDownScene();
			server.Stop();
		}

		#region The scene

		// What BuilderScene.Awake reaches: the BuilderManager and the toolbox.
		void BuildBeforeSceneObject(Scene scene)
		{
			if (scene.name != "BuilderScene")
				return;
			var managerObject = new GameObject("BuilderManager");
			managerObject.SetActive(false);
			builderManager = managerObject.AddComponent<BuilderManager>();
			builderManager.requiredEntities = new[] { Resources.Load<GameObject>("Prefabs/Entities/rabbit").GetComponent<LevelEntity>() };
			managerObject.SetActive(true);

			var toolboxObject = new GameObject("MainToolbox", typeof(RectTransform));
			toolboxObject.SetActive(false);
			((RectTransform)toolboxObject.transform).sizeDelta = new Vector2(704, 80);
			toolboxObject.AddComponent<GridLayoutGroup>().cellSize = new Vector2(64, 64);
			var toolbox = toolboxObject.AddComponent<EntityToolbox>();
			toolbox.entityGroup = ScriptableObject.CreateInstance<EntityGroup>();
			toolbox.entityGroup.entityNames = new List<string> { "ground", "gold", "rabbit" };
			toolbox.itemPrefab = Resources.Load<GameObject>("Prefabs/Builder/EntityToolboxItem");
			toolboxObject.AddComponent<MainToolbox>().entityFamilyToolboxPopupPrefab = Resources.Load<GameObject>("Prefabs/Builder/EntityFamilyToolboxPopup");
			toolboxObject.SetActive(true);
		}

		// The UI on the canvas that host/ built with the scene object (the ValidationScene shares the panels).
		void BuildAroundSceneObject(Scene scene)
		{
			if (scene.name != "BuilderScene" && scene.name != "ValidationScene")
				return;
			var canvas = UICamera.canvas.transform;
			var navBar = Object.FindObjectOfType<PulloutSceneNavBar>().transform;
			Panel("NotificationPanel", canvas);
			Panel("MessagePanel", canvas);
			var editName = Inactive("EditNamePanel", canvas);
			UI("NameField", editName.transform).AddComponent<InputField>();
			editName.AddComponent<RemoteLevelManager>();
			editName.AddComponent<EditNamePanel>();
			editName.SetActive(true);
			if (scene.name == "ValidationScene")
			{
				var publishText = UI("Text", NavBarButton<PublishButton>(navBar).GetComponentInChildren<Button>().transform);
				publishText.AddComponent<Text>();
				publishText.AddComponent<Localize>();
				NavBarButton<BuildButton>(navBar);
				return;
			}

			var builderSceneObject = Object.FindObjectOfType<BuilderScene>();
			builderSceneObject.validatesLevel = true;
			builderSceneObject.gameObject.AddComponent<LocalizationParamsManager>();   // the missing object's name
			GameObject.Find("MainToolbox").transform.SetParent(canvas, false);
			UI("LevelPriceText", canvas).AddComponent<Text>();

			// The environment's input: one full-screen listener per mode, each with the camera pan.
			InputListener<MoveAndEditInputListener>(canvas, true);
			InputListener<LinkedObjectsInputListener>(canvas, false);
			InputListener<PositionalMovementInputListener>(canvas, false);
			InputListener<EraseModeInputListener>(canvas, false);

			NavBarButton<UndoButton>(navBar);
			NavBarButton<RedoButton>(navBar);
			NavBarButton<SaveButton>(navBar);
			NavBarButton<HelpButton>(navBar);
			var play = NavBarButton<PlayButton>(navBar).GetComponentInChildren<Button>();
			play.gameObject.AddComponent<OnInteractableColor>();
			UI("ButtonIcon", play.transform).AddComponent<Image>();
			var erase = Inactive("EraseToggle", navBar);
			UI("Toggle", erase.transform).AddComponent<Toggle>();
			erase.AddComponent<EraseToggle>();
			erase.SetActive(true);
		}

		static void InputListener<T>(Transform canvas, bool enabled) where T : EnvironmentInputListener
		{
			var listener = UI(typeof(T).Name, canvas);
			listener.AddComponent<Image>();
			listener.AddComponent<CameraPanInputListener>();
			listener.AddComponent<T>().enabled = enabled;
		}

		static void Panel(string name, Transform canvas)
		{
			var panel = UI(name, canvas).AddComponent<NotificationPanel>();
			panel.text = UI("Text", panel.transform).AddComponent<Text>();
			panel.text.gameObject.AddComponent<Localize>();
			panel.text.gameObject.AddComponent<LocalizationParamsManager>();
		}

		static GameObject NavBarButton<T>(Transform navBar) where T : MonoBehaviour
		{
			var button = Inactive(typeof(T).Name, navBar);
			var child = UI("Button", button.transform);
			child.AddComponent<Image>();
			child.AddComponent<Button>();
			button.AddComponent<T>();
			button.SetActive(true);
			return button;
		}

		static GameObject Inactive(string name, Transform parent)
		{
			var go = UI(name, parent);
			go.SetActive(false);
			return go;
		}

		static GameObject UI(string name, Transform parent)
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

		#region Helpers

		// Sends a request through a game manager and runs frames until it is answered; it must succeed.
		protected static T Request<T>(Action<GenericCompletion<T>> send)
		{
			var answer = Answer(send);
			Assert.AreEqual(RequestStatus.Success, answer.status, answer.error?.message);
			return answer.result;
		}

		protected static (T result, RemoteObjectManager.Error error, RequestStatus status) Answer<T>(Action<GenericCompletion<T>> send)
		{
			(T, RemoteObjectManager.Error, RequestStatus)? answer = null;
			send((result, error, status) => answer = (result, error, status));
			RunUntil(() => answer != null, "the server's answer");
			return answer.Value;
		}

		// The screen point over the centre of a level coordinate.
		protected Vector2 ScreenPoint(Coordinate coordinate)
		{
			var camera = Camera.main;
			float pixelsPerUnit = Screen.height / (2f * camera.orthographicSize);
			Vector2 offset = builderManager.environment.CenterForCoordinate(coordinate) - (Vector2)camera.transform.position;
			return offset * pixelsPerUnit + new Vector2(Screen.width / 2f, Screen.height / 2f);
		}

		// A click on the level, as the EventSystem hands it to the listening input listener.
		protected void ClickLevel(Coordinate coordinate, PointerEventData.InputButton button = PointerEventData.InputButton.Left)
		{
			var listener = Object.FindObjectsOfType<EnvironmentInputListener>().First(l => l.IsListening && !(l is CameraPanInputListener));
			var data = new PointerEventData(EventSystem.current) { position = ScreenPoint(coordinate), button = button };
			Engine.mousePosition = data.position;
			ExecuteEvents.Execute(listener.gameObject, data, ExecuteEvents.pointerClickHandler);
			Frames(2);
		}

		protected TileObject ObjectAt(Coordinate coordinate, string name)
		{
			var tile = definition.TileAtCoordinate(coordinate);
			return tile?.objects.FirstOrDefault(o => o.name == name);
		}

		#endregion
	}
}
