/*
 * The tests drive the builder's UI and the pullout menu with clicks and keys, then check names,
 * publish state and gold on the server. Gold() reads the player's gold through a
 * RemoteUserDataManager kept on the levelManager's object. WaitForRequest treats the UI canvas's
 * activity view as the sign that a request is still running. In the publishing test, gold priced
 * at 10 an item sets the level's price, validation comes from a real win, and publishing and then
 * unpublishing take that price and give it back.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using BravoNo;
using BravoNo.UI;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.UI;

namespace KR2.Tests
{
	// The level's name, its validation by a win with all the gold and its hint played back, publishing
	// and unpublishing it for gold, and the user's levels on the My Levels page.
	public class LevelPublishingTests : BuilderSceneTests
	{
		/// <summary>
		/// The key is held for two frames so that the game reads it, then released with one frame
		/// after.
		/// </summary>
		void PressKey(KeyCode key)
		{
			Engine.SetKey(key, true);
			Frames(2);
			Engine.SetKey(key, false);
			Frames(1);
		}

		// An arrow key, then the rabbit's move to its end.
		void Move(KeyCode arrow)
		{
			PressKey(arrow);
			// A null local rabbit also ends the wait, as does a rabbit that has stopped moving.
			RunUntil(() => RabbitComponent.localPlayerEntity == null || !RabbitComponent.localPlayerEntity.IsMoving(), "the move");
		}

		// The user's gold as the server keeps it.
		int Gold()
		{
			// Reuses the RemoteUserDataManager already on the object, or adds one the first time.
			var userDataManager = levelManager.GetComponent<RemoteUserDataManager>() ?? levelManager.gameObject.AddComponent<RemoteUserDataManager>();
			return Request<UserData>(done => userDataManager.GetUserData(userDataManager, done)).goldRemaining;
		}

		/// <summary>
		/// First throws if the level has no cell on screen.
		/// </summary>
		static LevelCell Cell(Level level) => Object.FindObjectsOfType<LevelCell>().First(c => c.level.id == level.id);

		// On the My Levels page: the level's cell expanded, then one of its options pressed.
		static void PressLevelOption(Level level, string option)
		{
			Click(Cell(level).levelButton.gameObject);
			Frames(1);
			Click(Cell(level).GetComponentInChildren<LevelOptions>().transform.Find(option).gameObject);
		}

		void WaitForRequest() => RunUntil(() => !UICamera.canvas.gameObject.IsActivityViewDisplayed(), "the server's answer");

		[Test]
		public void EditName_RenamesTheLevel()
		{
			Click(Object.FindObjectOfType<EditNameButton>().GetComponentInChildren<Button>().gameObject);
			// The spaces around the name are typed on purpose; the asserts expect the level to be
			// renamed to "Rafters" without them.
			builderScene.editNamePanel.GetComponentInChildren<InputField>().text = " Rafters ";
			PressKey(KeyCode.Return);
			WaitForRequest();

			Assert.AreEqual("Rafters", level.name);
			Assert.AreEqual("Rafters", ServerLevel().name);
		}

		[Test]
		public void WinWithAllGold_ValidatesThenPublishAndUnpublishForGold()
		{
			var admin = new ServerAccount(server, "admin");
			// The POST reply's id makes up the PUT path that prices gold at 10.
			admin.Send(HttpMethod.Put, "/builderItems/" + admin.Send(HttpMethod.Post, "/builderItems", new { name = "gold" })["id"], new { price = 10 });
			// Three gold below the rabbit; above it, the template's cage key and cage.
			for (int y = 8; y > 5; y--)
				Place("gold", new Coordinate(10, y));
			Click(builderScene.playButton.GetComponentInChildren<Button>().gameObject);
			ValidationScene scene = null;
			RunUntil(() => (scene = Object.FindObjectOfType<ValidationScene>())?.level != null && GameplayManager.IsEntitiesSpawnComplete, "the ValidationScene");
			Assert.IsFalse(scene.publishButton.GetComponentInChildren<Button>().interactable, "not beaten yet");

			// Three moves down pass over the gold, then five moves up carry the rabbit toward the
			// cage key and cage above its start.
			foreach (var arrow in new[] { KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.DownArrow })
				Move(arrow);
			for (int i = 0; i < 5; i++)
				Move(KeyCode.UpArrow);
			RunUntil(() => scene.Hint != null, "the win");
			Assert.IsTrue(scene.level.IsValidated);
			Assert.AreEqual(3, scene.Hint.goldFoundCount, "the winning replay is the hint");
			// The level's price is three gold at 10 each, which makes 30.
			Assert.AreEqual(30, scene.level.price);
			// The developer's hint activator plays the winning round back, once the level has started again.
			RunUntil(() => !scene.gameplayManager.gameState.HasEnded, "the level again");
			// The developer's hint button is pressed only after the level has started again.
			Click("ActivateHintButton");
			Assert.IsTrue(scene.gameplayManager.replayModule.IsPlaying, "the hint plays");
			RunUntil(() => scene.gameplayManager.gameState.HasFoundAllGoldThisRound(), "the hint's gold");

			Click(scene.publishButton.GetComponentInChildren<Button>().gameObject);
			var menu = scene.pulloutMenu;
			// The publish page shows the player's 100 gold before the price is paid.
			RunUntil(() => (menu.pulloutPage.pageContent as PublishPageContent)?.goldRemainingText.text == "100"
				&& !UICamera.canvas.gameObject.IsActivityViewDisplayed(), "the publish page with the price");
			Click(menu.pulloutPage.actionButton.gameObject);
			WaitForRequest();
			var published = ServerLevel();
			Assert.IsTrue(published.IsPublished && published.hasHint, "published, with the winning replay as its hint");
			// The balance is 100 less the price of 30.
			Assert.AreEqual(70, Gold(), "the price paid");

			// After publishing, the menu moves on to My Levels.
			RunUntil(() => menu.pulloutPage.pageContent is MyLevelsPageContent && Object.FindObjectsOfType<LevelCell>().Length > 0, "My Levels");
			PressLevelOption(level, "UnpublishButton");
			Click(menu.pulloutPage.actionSheet.actionButton.gameObject);
			RunUntil(() => !menu.gameObject.IsActivityViewDisplayed(), "the unpublishing");
			Assert.IsFalse(ServerLevel().IsPublished);
			// Unpublishing gives the 30 back, bringing the balance to 100 again.
			Assert.AreEqual(100, Gold(), "refunded");
		}

		[Test]
		public void MyLevels_ListsTheLevels_DeletesOneNotOpen()
		{
			var other = Request<Level>(done => levelManager.CreateLevel(LevelFactory.TemplateLevel(20), levelManager, done));
			Click("MenuButton");
			var menu = builderScene.pulloutMenu;
			RunUntil(() => Object.FindObjectsOfType<LevelCell>().Length == 2 && !menu.gameObject.IsActivityViewDisplayed(), "My Levels");
			CollectionAssert.AreEquivalent(new[] { level.name, other.name }, Object.FindObjectsOfType<LevelCell>().Select(c => c.levelNameInputField.text));

			PressLevelOption(level, "DeleteButton");
			// Deleting the level open in the builder is refused with a notification that contains
			// the DELETE_WHILE_EDITING text.
			StringAssert.Contains("DELETE_WHILE_EDITING", menu.pulloutPage.notificationPanel.text.text, "not the level open in the builder");
			PressLevelOption(other, "DeleteButton");
			Click(menu.pulloutPage.actionSheet.actionButton.gameObject);
			RunUntil(() => Object.FindObjectsOfType<LevelCell>().Length == 1 && !menu.gameObject.IsActivityViewDisplayed(), "the level list again");
			// On the server, only the open level is left.
			Assert.AreEqual(level.id, Request<List<Level>>(done => levelManager.GetUserLevels(levelManager, done)).Single().id);
		}

		[Test]
		public void MyLevels_RenamesALevelAsItsNameFieldEndsItsEdit()
		{
			Click("MenuButton");
			var menu = builderScene.pulloutMenu;
			RunUntil(() => Object.FindObjectsOfType<LevelCell>().Length == 1 && !menu.gameObject.IsActivityViewDisplayed(), "My Levels");
			PressLevelOption(level, "RenameButton");
			Frames(1);
			Cell(level).levelNameInputField.text = "Rafters";
			// Return ends the name field's edit, and the ending of that edit is what sends the
			// rename.
			PressKey(KeyCode.Return);
			RunUntil(() => !menu.gameObject.IsActivityViewDisplayed(), "the renaming");

			Assert.AreEqual("Rafters", ServerLevel().name);
		}
	}
}
