using BravoNo;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace KR2.Tests
{
	// The builder's editors that show their own UI over the level: many tiles selected and moved with a shift-drag,
	// a moving object's path and speed, and the chooser of the object to link where a tile holds several.
	public class BuilderEditorTests : BuilderSceneTests
	{
		/// <summary>
		/// A and B share the row y 4, three apart, so B can end a positional movement that starts
		/// at A.
		/// </summary>
		static readonly Coordinate A = new Coordinate(4, 4), B = new Coordinate(7, 4);

		/// <summary>
		/// Presses the option of type T in the tile editor's object menu, which a right click on
		/// the level opens. Two frames then pass before the next check.
		/// </summary>
		void ClickOption<T>() where T : TileObjectOption
		{
			Click(builderManager.tileEditor.tileEditorUI.tileObjectMenu.GetComponentInChildren<T>().GetComponentInChildren<Button>().gameObject);
			Frames(2);
		}

		[Test]
		public void ShiftDrag_SelectsTiles_WhichMoveByDrag()
		{
			// The template's column: the rabbit, the cage key and the cage on their grounds, at x 10, y 9 to 11.
			DragLevel(new Coordinate(10, 9), new Coordinate(10, 11), shift: true);
			// After a shift-drag the mover is still editing, but the selection is finished rather
			// than still being drawn.
			Assert.IsTrue(builderManager.tilesMover.IsEditing && !builderManager.tilesMover.IsSelecting, "selected");
			// A drag from the column's middle tile moves the whole selection two columns right, so
			// y 9 to 11 land at x 12.
			DragLevel(new Coordinate(10, 10), new Coordinate(12, 10));
			ClickLevel(new Coordinate(2, 2));

			Assert.IsFalse(builderManager.tilesMover.IsEditing);
			Assert.IsNull(definition.TileAtCoordinate(new Coordinate(10, 9)), "moved away");
			Assert.IsNotNull(ObjectAt(new Coordinate(12, 9), "rabbit"));
			Assert.IsNotNull(ObjectAt(new Coordinate(12, 11), "cage_lock_metal"));
			// The key must still be an entity in the environment after the move, not only an
			// object in the definition.
			Assert.IsNotNull(builderManager.environment.EntityWithObjectId(ObjectAt(new Coordinate(12, 10), "key_cage_lock_metal").id));
			Click(builderScene.undoButton.GetComponentInChildren<Button>().gameObject);
			Assert.IsNotNull(ObjectAt(new Coordinate(10, 9), "rabbit"), "one undo moves them back");
		}

		[Test]
		public void PositionalMovement_PathAndSpeedSetOnTheLevel()
		{
			Place("ground", A);
			var ground = ObjectAt(A, "ground");
			ClickLevel(A, PointerEventData.InputButton.Right);
			ClickOption<PositionalMovementOption>();
			Assert.IsTrue(builderManager.positionalMovementEditor.IsEditing);

			ClickLevel(B);   // on the ground's row: the path's end
			Assert.AreEqual(B, definition.PositionalMovement(ground).EndCoordinate(A));
			var speedDot = Object.FindObjectOfType<SpeedDot>();
			Assert.AreEqual(builderManager.environment.CenterForCoordinate(B), (Vector2)speedDot.transform.position, "the speed dot at the end");
			ClickLevel(B);   // the dot: its speed editor
			ClickSpeedButton(3);
			Assert.AreEqual(3, definition.PositionalMovement(ground).Speed);
			Assert.AreEqual("3", speedDot.text.text);

			// Esc is held for two frames, then released.
			Engine.SetKey(KeyCode.Escape, true);
			Frames(2);
			Engine.SetKey(KeyCode.Escape, false);
			Assert.IsFalse(builderManager.positionalMovementEditor.IsEditing, "Esc ends the editing");
			Click(builderScene.undoButton.GetComponentInChildren<Button>().gameObject);
			// One undo reverses only the last operation, the speed set to 3, so the speed goes
			// back to 1.
			Assert.AreEqual(1, definition.PositionalMovement(ground).Speed, "undo: the speed");
		}

		[Test]
		public void LinkingWhereATileHoldsTwo_ChoosesTheObject()
		{
			Place("lever_wood", A);
			Place("piston", B);
			var ground = ObjectAt(B, "ground");
			// A movement on the piston's ground gives tile B two objects that can be switched, the
			// ground and the piston, so linking to B opens the chooser.
			builderManager.undoManager.DoOperation(definition.SetPositionalMovementOperation(ground, new PositionalMovement(new Coordinate(0, 2)), null));
			var lever = ObjectAt(A, "lever_wood");
			ClickLevel(A, PointerEventData.InputButton.Right);
			ClickOption<LinkOption>();

			ClickLevel(B);   // the moving ground and its piston can both be switched
			var chooser = builderManager.linkedObjectsEditor.linkedObjectsSelectUI;
			Assert.IsNotNull(chooser, "the chooser shows");
			CollectionAssert.AreEquivalent(new[] { ground.id, ObjectAt(B, "piston").id }, chooser.tileObjectIds);
			// Toggles are matched to tileObjectIds by index, so the chooser's toggles must be in
			// the order of its id list.
			Click(chooser.GetComponentsInChildren<Toggle>()[chooser.tileObjectIds.IndexOf(ground.id)].gameObject);
			CollectionAssert.AreEqual(new[] { ground.id }, definition.LinkedTileObjectIds(lever), "the lever moves the ground");

			ClickLevel(new Coordinate(2, 2));
			Assert.IsFalse(builderManager.linkedObjectsEditor.IsEditingLink, "a click elsewhere closes the chooser");
		}
	}
}
