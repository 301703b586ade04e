/*
 * Each test starts from the template level that BuilderSceneTests opens in the BuilderScene, and
 * drives the builder either through the helpers' pointer events or through the EventSystem reading
 * Engine's mouse and keys. It then checks the result on the LevelDefinition, the environment's
 * entities and the entity placer's counts. Objects() snapshots every object as a sorted string, so
 * a comparison ignores order but catches a changed id or position. ClickNavBarButton clicks a nav
 * bar item's child Button, which undo, redo and play are reached through.
 */
using System.Collections.Generic;
using System.Linq;
using BravoNo;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace KR2.Tests
{
	// Editing the template level: the toolbox's entity placed, moved and erased with the pointer, undo and redo from the
	// nav bar, a tile's options, and links.
	public class BuilderEditingTests : BuilderSceneTests
	{
		/// <summary>
		/// A and B share row 4 and are two tiles apart, clear of the template's column at x 10.
		/// </summary>
		static readonly Coordinate A = new Coordinate(4, 4), B = new Coordinate(6, 4);

		// Every object of the level, as name@x,y:id.
		List<string> Objects() => definition.TileObjectEnumerator()
			.Select(o => o.name + "@" + o.startCoordinate.x + "," + o.startCoordinate.y + ":" + o.id).OrderBy(s => s).ToList();

		void ClickNavBarButton(Component button) => Click(button.GetComponentInChildren<Button>().gameObject);

		[Test]
		public void TemplateLevel_IsShownInTheEnvironment()
		{
			// TemplateLevel(20), made in SetUpScene, gives this 20 by 20 grid with one rabbit at
			// (10, 9).
			Assert.AreEqual(new Coordinate(20, 20), definition.gridSize);
			Assert.IsNotNull(ObjectAt(new Coordinate(10, 9), "rabbit"));
			foreach (var tileObject in definition.TileObjectEnumerator())
				Assert.IsNotNull(builderManager.environment.EntityWithObjectId(tileObject.id), tileObject.Description);
			Assert.AreEqual(1, builderManager.entityPlacer.EntityCount("rabbit"));
			// A freshly opened level reports no unsaved changes, and later tests rely on that
			// starting point.
			Assert.IsFalse(builderScene.HasChanges());
		}

		// Through the EventSystem as the user's pointer: the main toolbox's card dragged onto a tile; a card of a family
		// clicked, which shows the family, one of them picked in that popup and put on a tile with a click.
		[Test]
		public void ToolboxCards_DraggedOrPickedOntoTiles_PlaceTheirEntities()
		{
			Coordinate C = new Coordinate(7, 9), D = new Coordinate(13, 9);
			var mainToolbox = builderManager.mainToolbox;
			// Turns the toolbox item's world position into the screen point that the EventSystem's
			// pointer must press.
			Vector2 Card(EntityToolbox toolbox, string entityName) => ScreenPoint(toolbox.ToolboxItem(entityName).transform.position);

			PointerDrag(Card(mainToolbox.entityToolbox, "gold"), ScreenPoint(C));
			Assert.IsNotNull(ObjectAt(C, "gold"), "dragged onto the tile");

			// A drag that starts and ends on the same card is a click, and on a family's card that
			// opens the family popup instead of placing anything.
			PointerDrag(Card(mainToolbox.entityToolbox, "saw_metal"), Card(mainToolbox.entityToolbox, "saw_metal"));
			Assert.IsTrue(mainToolbox.IsFamilyPopupDisplayed, "the saws' family");
			// The drag from the popup only begins the move. The second press and release at D is
			// the click that drops the saw, which also closes the popup.
			PointerDrag(Card(mainToolbox.entityFamilyToolboxPopup.entityToolbox, "saw_wood"), ScreenPoint(D));
			PointerDrag(ScreenPoint(D), ScreenPoint(D));
			Assert.IsNotNull(ObjectAt(D, "saw_wood"), "picked in the family and put on the tile");
			Assert.IsFalse(mainToolbox.IsFamilyPopupDisplayed);
		}

		// A right-drag pans the view: a card then dragged lands on a tile that was off screen.
		[Test]
		public void RightDrag_PansTheView()
		{
			var far = new Coordinate(11, 17);
			// With the camera as it opens, row 17 lies above the top of the screen, so a drag
			// there could not reach it.
			Assert.Greater(ScreenPoint(far).y, Screen.height, "off screen at first");
			// The right button is held while the pointer goes from y 700 down to y 160, a
			// 540-pixel move. The Frames(2) after each step let the EventSystem read the pointer's
			// new state.
			Engine.mousePosition = new Vector2(960, 700);
			Engine.SetKey(KeyCode.Mouse1, true);
			Frames(2);
			foreach (var y in new[] { 680, 160 })   // the drag begins past the EventSystem's threshold, then pans
			{
				Engine.mousePosition = new Vector2(960, y);
				Frames(2);
			}
			Engine.SetKey(KeyCode.Mouse1, false);
			Frames(2);

			// ScreenPoint is computed from the camera as it is now, so after the pan the far tile
			// maps onto the screen.
			PointerDrag(ScreenPoint(builderManager.mainToolbox.entityToolbox.ToolboxItem("gold").transform.position), ScreenPoint(far));
			Assert.IsNotNull(ObjectAt(far, "gold"));
		}

		[Test]
		public void PlaceMoveAndErase_UpdateTheDefinition()
		{
			Place("gold", A);
			var gold = ObjectAt(A, "gold");
			Assert.IsNotNull(gold, "placed");
			// Placing the gold on an empty tile also adds a ground object there.
			Assert.IsNotNull(ObjectAt(A, "ground"), "the gold brings its ground");
			Assert.IsNotNull(builderManager.environment.EntityWithObjectId(gold.id));
			Assert.AreEqual(1, builderManager.entityPlacer.EntityCount("gold"));
			Assert.IsTrue(builderScene.HasChanges());

			// The first click on A picks up the top object, the gold over its ground. The second
			// click drops it on B with the same id, leaving the ground at A.
			ClickLevel(A);
			Assert.IsTrue(builderManager.entityMover.IsMoving, "a click picks the top object up");
			ClickLevel(B);
			Assert.IsFalse(builderManager.entityMover.IsMoving);
			Assert.IsNull(ObjectAt(A, "gold"));
			Assert.AreEqual(gold.id, ObjectAt(B, "gold")?.id, "moved");

			// LeftAlt is held only for that one click, so later clicks move again.
			Engine.SetKey(KeyCode.LeftAlt, true);
			ClickLevel(B);
			Engine.SetKey(KeyCode.LeftAlt, false);
			Assert.IsNull(ObjectAt(B, "gold"), "alt-click erases");
			Assert.IsNull(builderManager.environment.EntityWithObjectId(gold.id));
			Assert.AreEqual(0, builderManager.entityPlacer.EntityCount("gold"));
		}

		[Test]
		public void UndoAndRedo_RestoreTheDefinition()
		{
			// These snapshots record the definition after each step so that undo and redo can be
			// checked against the exact states, ids included.
			var template = Objects();
			Place("gold", A);
			var placed = Objects();
			ClickLevel(A);
			ClickLevel(B);
			var moved = Objects();

			ClickNavBarButton(builderScene.undoButton);
			Assert.AreEqual(placed, Objects(), "undo move");
			// Undo works back in reverse order, and after the second undo the history is empty, so
			// the undo button is no longer interactable.
			ClickNavBarButton(builderScene.undoButton);
			Assert.AreEqual(template, Objects(), "undo place");
			Assert.IsFalse(builderScene.undoButton.GetComponentInChildren<Button>().interactable);
			Assert.AreEqual(0, builderManager.entityPlacer.EntityCount("gold"));

			ClickNavBarButton(builderScene.redoButton);
			ClickNavBarButton(builderScene.redoButton);
			Assert.AreEqual(moved, Objects(), "redo both");
			Assert.IsFalse(builderScene.redoButton.GetComponentInChildren<Button>().interactable);
			var gold = ObjectAt(B, "gold");
			Assert.IsNotNull(builderManager.environment.EntityWithObjectId(gold.id));
		}

		[Test]
		public void TileOptions_ChangeTheTileObject()
		{
			Place("saw_rotating_metal", A);
			var saw = ObjectAt(A, "saw_rotating_metal");
			// A saw without rotationalMovement counts as clockwise, so the toggle below must yield
			// counter-clockwise in either case.
			bool clockwise = saw.rotationalMovement == null || saw.rotationalMovement.IsClockwise;
			float rotation = saw.StartRotation;

			ClickLevel(A, PointerEventData.InputButton.Right);
			Assert.IsTrue(builderManager.tileEditor.IsEditing, "a right click edits the tile");
			var menu = builderManager.tileEditor.tileEditorUI.tileObjectMenu;
			Assert.AreEqual(saw.id, menu.tileObject.id, "the top object is selected");

			// Each option is found in the menu by its component type, and its child Button is
			// clicked. The two frames let the change reach the definition.
			Click(menu.GetComponentInChildren<RotationDirectionOption>().GetComponentInChildren<Button>().gameObject);
			Frames(2);
			Assert.AreEqual(!clockwise, ObjectAt(A, "saw_rotating_metal").rotationalMovement.IsClockwise);

			Click(menu.GetComponentInChildren<RotateOption>().GetComponentInChildren<Button>().gameObject);
			Frames(2);
			// Only a change of start rotation is checked, not its amount.
			Assert.AreNotEqual(rotation, ObjectAt(A, "saw_rotating_metal").StartRotation);

			// The speed option opens the SpeedEditor, and ClickSpeedButton presses the button
			// whose label reads "3".
			Click(menu.GetComponentInChildren<RotationSpeedOption>().GetComponentInChildren<Button>().gameObject);
			Frames(2);
			ClickSpeedButton(3);
			Assert.AreEqual(3, ObjectAt(A, "saw_rotating_metal").rotationalMovement.Speed, "the speed editor's 3");

			Click(menu.GetComponentInChildren<DeleteOption>().GetComponentInChildren<Button>().gameObject);
			Frames(2);
			Assert.IsNull(ObjectAt(A, "saw_rotating_metal"), "deleted");
		}

		[Test]
		public void LinkingASwitch_LinksBothWays()
		{
			// These locals hide the class's A and B for this test only.
			Coordinate A = new Coordinate(7, 9), B = new Coordinate(13, 9);   // on screen, where the erase mode takes the pointer
			Place("lever_wood", A);
			Place("piston", B);
			var lever = ObjectAt(A, "lever_wood");
			var piston = ObjectAt(B, "piston");

			ClickLevel(A, PointerEventData.InputButton.Right);
			var menu = builderManager.tileEditor.tileEditorUI.tileObjectMenu;
			Click(menu.GetComponentInChildren<LinkOption>().GetComponentInChildren<Button>().gameObject);
			Frames(2);
			Assert.IsTrue(builderManager.linkedObjectsEditor.IsEditing, "the link option starts linking");
			// While linking, a left click on another tile links the lever to the piston there.
			ClickLevel(B);

			// The link is checked from both sides: the switch's list of linked ids and the
			// target's own IsLinkedToSwitch.
			CollectionAssert.AreEqual(new[] { piston.id }, definition.LinkedTileObjectIds(lever), "the switch toggles the piston");
			Assert.IsTrue(definition.IsLinkedToSwitch(piston.id), "the piston is switched by it");

			// The same click on an already linked target toggles the link off, and that unlink is
			// itself an undoable step.
			ClickLevel(B);
			Assert.IsFalse(definition.HasLinkedObjects(lever), "a second click unlinks");
			Assert.IsFalse(definition.IsLinkedToSwitch(piston.id));
			ClickNavBarButton(builderScene.undoButton);
			Assert.IsTrue(definition.IsLinkedToSwitch(piston.id), "undo relinks");

			// In erase mode a plain left click erases the tile's object instead of picking it up.
			Click(Object.FindObjectOfType<EraseToggle>().toggle.gameObject);
			Frames(2);
			ClickLevel(B);
			Assert.IsNull(ObjectAt(B, "piston"), "the erase mode erases the tile");
			// Erasing the target also drops the link record, and undoing the erase brings both
			// back.
			Assert.IsFalse(definition.IsLinkedToSwitch(piston.id), "erasing the piston unlinks it");
			ClickNavBarButton(builderScene.undoButton);
			Assert.IsTrue(definition.IsLinkedToSwitch(piston.id), "undoing the erase relinks it");
		}

		[Test]
		public void PlayThenBuild_KeepsTheUndoHistory()
		{
			Place("gold", A);
			Click(builderScene.playButton.GetComponentInChildren<Button>().gameObject);
			RunUntil(() => Object.FindObjectOfType<ValidationScene>()?.level != null, "the ValidationScene");
			// The ValidationScene gets the edited definition before it is saved, so the two JSON
			// strings must match.
			Assert.AreEqual(level.jsonDefinition, Object.FindObjectOfType<ValidationScene>().level.jsonDefinition, "the edited level is played");

			Object.FindObjectOfType<BuildButton>().BeginBuildMode();
			// The BuilderScene is loaded again, so the field is reassigned, and builderManager and
			// definition, which read through it, follow the new scene.
			RunUntil(() => (builderScene = Object.FindObjectOfType<BuilderScene>()) != null && builderScene.level != null
				&& ((ISceneReadyProvider)builderScene).IsSceneReady(), "the BuilderScene again");
			Assert.IsNotNull(ObjectAt(A, "gold"));
			Assert.IsTrue(builderScene.HasChanges(), "still unsaved");
			// The undo history survives the trip to the ValidationScene and back, so the gold
			// placed before playing can still be undone.
			ClickNavBarButton(builderScene.undoButton);
			Assert.IsNull(ObjectAt(A, "gold"), "the placing is undone");
		}
	}
}
