using System.Linq;
using BravoNo;
using BravoNo.UI;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.EventSystems;
using Object = UnityEngine.Object;

namespace KR2.Tests
{
	// A logged-in player's template level opened in the BuilderScene as the game opens it (SceneTransitioner), whose
	// objects host/ builds, with the game server stand-in in process.
	public abstract class BuilderSceneTests : ServerSceneTests
	{
		protected const string EMAIL = "builder@kr2.example", PASSWORD = "builder-password";

		protected Level level;
		protected RemoteLevelManager levelManager;   // the app's (it outlives the scenes)
		protected BuilderScene builderScene;

		protected override string FirstScene => "PulloutMenuScene";
		protected BuilderManager builderManager => builderScene.builderManager;
		protected LevelDefinition definition => builderManager.levelDefinition;

		public override void SetUpScene()
		{
			base.SetUpScene();
			SignUp(EMAIL, "builder", PASSWORD);
			LogIn(EMAIL, PASSWORD);
			// Added to the app's user manager, so it survives the transition to the BuilderScene
			// below.
			levelManager = AppInitializer.Instance.userManager.gameObject.AddComponent<RemoteLevelManager>();
			level = Request<Level>(done => levelManager.CreateLevel(LevelFactory.TemplateLevel(20), levelManager, done));

			SceneTransitioner.TransitionToBuilderScene(level);
			// FindObjectOfType returns null until the BuilderScene has loaded. The wait also needs
			// the scene's level and its readiness.
			RunUntil(() => (builderScene = Object.FindObjectOfType<BuilderScene>()) != null && builderScene.level != null
				&& ((ISceneReadyProvider)builderScene).IsSceneReady(), "the builder");
			// The tutorial opens once per account; close it.
			Click(ModalDisplayer.SceneInstance.displayedModal.GetComponent<BuilderHelpModal>().modal.closeButton.gameObject);
			// Twenty frames pass after the close before any test begins.
			Frames(20);
		}

		#region Helpers

		// The level as the server keeps it.
		protected Level ServerLevel() => Request<Level>(done => levelManager.GetLevel(level.id, levelManager, done));

		// The screen point over the centre of a level coordinate.
		protected Vector2 ScreenPoint(Coordinate coordinate) => ScreenPoint(builderManager.environment.CenterForCoordinate(coordinate));

		// The screen point over a world position (of the level, or of the UI, whose camera follows the level's).
		protected static Vector2 ScreenPoint(Vector2 worldPosition)
		{
			var camera = Camera.main;
			// An orthographic camera shows 2 × orthographicSize world units over the screen's
			// height. For example, a height of 600 pixels with size 5 gives 60 pixels per unit, so
			// a point 1 unit right of the camera on an 800-wide screen maps to (460, 300). Camera
			// rotation is not taken into account.
			float pixelsPerUnit = Screen.height / (2f * camera.orthographicSize);
			return (worldPosition - (Vector2)camera.transform.position) * pixelsPerUnit + new Vector2(Screen.width / 2f, Screen.height / 2f);
		}

		// Places an entity as the toolbox does: it starts the move on pointer down, and the click on the level drops it.
		protected void Place(string entityName, Coordinate coordinate)
		{
			// One frame lets the mover take the entity before the click drops it.
			builderManager.entityMover.BeginMove(LevelEntityFactory.Instance.EntityPrefab(entityName), null, true);
			Frames(1);
			ClickLevel(coordinate);
		}

		// A click on the level, as the EventSystem hands it to the listening input listener.
		protected void ClickLevel(Coordinate coordinate, PointerEventData.InputButton button = PointerEventData.InputButton.Left)
		{
			// Only the listener that is listening gets the click, and the camera pan listener is
			// left out. First throws if no such listener exists.
			var listener = Object.FindObjectsOfType<EnvironmentInputListener>().First(l => l.IsListening && !(l is CameraPanInputListener));
			var data = new PointerEventData(EventSystem.current) { position = ScreenPoint(coordinate), button = button };
			// The engine's pointer is moved too, so that code reading it sees the same point as
			// the event.
			Engine.mousePosition = data.position;
			ExecuteEvents.Execute(listener.gameObject, data, ExecuteEvents.pointerClickHandler);
			Frames(2);
		}

		// The pointer's button pressed at one screen point and released at another (a click if the same), as the
		// EventSystem reads the pointer.
		protected static void PointerDrag(Vector2 from, Vector2 to)
		{
			Engine.mousePosition = from;
			Engine.SetKey(KeyCode.Mouse0, true);
			// Each step gets frames of its own so that the EventSystem reads the press, the move
			// and the release separately.
			Frames(2);
			Engine.mousePosition = to;
			Frames(2);
			Engine.SetKey(KeyCode.Mouse0, false);
			Frames(2);
		}

		// A left drag on the level (with shift held if asked) as the EventSystem hands it to the level's input: pointer
		// down, the drag's begin, the pointer moving to the other coordinate, then on release the click and the drag's end.
		protected void DragLevel(Coordinate from, Coordinate to, bool shift = false)
		{
			var input = Object.FindObjectOfType<MoveAndEditInputListener>().gameObject;
			var data = new PointerEventData(EventSystem.current) { position = ScreenPoint(from), button = PointerEventData.InputButton.Left };
			Engine.mousePosition = data.position;
			// Shift is held before pointer down so the listener sees it as the drag begins. It is
			// released once the drag ends.
			Engine.SetKey(KeyCode.LeftShift, shift);
			ExecuteEvents.Execute(input, data, ExecuteEvents.pointerDownHandler);
			ExecuteEvents.Execute(input, data, ExecuteEvents.beginDragHandler);
			Frames(2);
			// The same event data carries the new position into the drag, the click and the drag's
			// end.
			Engine.mousePosition = data.position = ScreenPoint(to);
			ExecuteEvents.Execute(input, data, ExecuteEvents.dragHandler);
			Frames(2);
			ExecuteEvents.Execute(input, data, ExecuteEvents.pointerClickHandler);
			ExecuteEvents.Execute(input, data, ExecuteEvents.endDragHandler);
			Engine.SetKey(KeyCode.LeftShift, false);
			Frames(1);
		}

		// The speed editor's button of that speed, as the user presses it.
		protected static void ClickSpeedButton(int speed)
		{
			Click(Object.FindObjectOfType<SpeedEditor>().GetComponentsInChildren<UnityEngine.UI.Button>()
				.Single(button => button.GetComponentInChildren<UnityEngine.UI.Text>().text == speed.ToString()).gameObject);
			Frames(2);
		}

		protected TileObject ObjectAt(Coordinate coordinate, string name)
		{
			var tile = definition.TileAtCoordinate(coordinate);
			// Null when there is no tile at the coordinate or no object of that name on it.
			return tile?.objects.FirstOrDefault(o => o.name == name);
		}

		#endregion
	}
}
