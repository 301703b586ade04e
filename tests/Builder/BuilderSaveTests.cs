/*
 * The tests save through the nav bar's save button and check the result on the server's copy of
 * the level, fetched with ServerLevel. A missing rabbit keeps the save from happening. The publish
 * test prices gold through admin requests, refreshes the client's builder items, saves, and then
 * sends the publish request directly.
 */
using BravoNo;
using KR2.Stubs;
using NUnit.Framework;
using UnityEngine.UI;

namespace KR2.Tests
{
	// Saving the level to the server stand-in (not while a required entity is missing) and publishing it.
	public class BuilderSaveTests : BuilderSceneTests
	{
		static readonly Coordinate A = new Coordinate(4, 4);

		/// <summary>
		/// Clicks the save button's child Button and gives the click one frame. The wait for the
		/// server's answer is left to each test.
		/// </summary>
		void Save()
		{
			Click(builderScene.saveButton.GetComponentInChildren<Button>().gameObject);
			Frames(1);
		}

		[Test]
		public void Save_SendsTheDefinitionToTheServer()
		{
			Place("gold", A);
			Assert.IsTrue(builderScene.saveButton.GetComponentInChildren<Button>().interactable);
			Save();
			// A save is complete once HasChanges turns false.
			RunUntil(() => !builderScene.HasChanges(), "the level to be saved");

			var saved = ServerLevel();
			Assert.AreEqual(definition.ToJSON(), saved.jsonDefinition);
			Assert.IsNotNull(saved.LoadLevelDefinition().TileAtCoordinate(A).objects.Find(o => o.name == "gold"));
			// The server counts objects by name, and one gold was placed.
			Assert.AreEqual(1, saved.objectCountByName["gold"]);
			Assert.IsFalse(builderScene.saveButton.GetComponentInChildren<Button>().interactable);
		}

		[Test]
		public void Save_WithoutTheRabbit_IsStopped()
		{
			var rabbit = ObjectAt(new Coordinate(10, 9), "rabbit");
			// The rabbit is erased through the undo manager directly, with no pointer involved.
			builderManager.undoManager.DoOperation(new EraseOperation(rabbit));
			Save();
			// Thirty frames give any request time to happen, and the level must still have unsaved
			// changes afterwards.
			Frames(30);

			Assert.IsTrue(builderScene.HasChanges(), "not saved");
			Assert.IsNotEmpty(builderScene.notificationPanel.text.text, "the missing object is named");
			Assert.IsNotNull(ServerLevel().LoadLevelDefinition().TileAtCoordinate(new Coordinate(10, 9)).objects.Find(o => o.name == "rabbit"),
				"the server keeps the level as it was");
		}

		[Test]
		public void Publish_WithTooLittleGold_IsRefused()
		{
			// An admin prices gold above the 100 gold a new account starts with.
			var itemManager = builderScene.builderItemManager;
			// Admin requests create the gold builder item and set its price to 150. The player
			// then logs back in and loads the new prices into BuilderContext.
			LogIn(GameServer.ADMIN_EMAIL, GameServer.ADMIN_PASSWORD);
			var id = Request<string>(done => itemManager.CreateNewBuilderItem("gold", itemManager, done));
			Request<bool>(done => itemManager.UpdateBuilderItem(new BuilderItem { id = id, name = "gold", price = 150 }, itemManager, done));
			LogIn(EMAIL, PASSWORD);
			BuilderContext.Instance.UpdateBuilderItems(Request<System.Collections.Generic.List<BuilderItem>>(done => itemManager.GetBuilderItems(itemManager, done)));

			Place("gold", A);
			Assert.AreEqual(150, level.price, "the level's price follows the toolbox's prices");
			Save();
			RunUntil(() => !builderScene.HasChanges(), "the level to be saved");
			// As a win in the ValidationScene with all the gold validates it.
			level.validatedGroundIds = new System.Collections.Generic.List<string> { ObjectAt(A, "ground").id };

			var answer = Answer<RemoteLevelManager.UpdateLevelResponse>(done => builderScene.levelManager.PublishLevel(
				new RemoteLevelManager.PublishLevelRequest { level = level }, builderScene, done));
			Assert.AreNotEqual(BravoNo.Networking.RequestStatus.Success, answer.status);
			// The publish answer is a failure whose error code is -2.
			Assert.AreEqual(-2, answer.error.code);
			Assert.IsFalse(ServerLevel().IsPublished);
			// The player's gold stays at its starting 100, so nothing is charged for the refused
			// publish.
			Assert.AreEqual(100, Request<UserData>(done => builderScene.userDataManager.GetUserData(builderScene, done)).goldRemaining);
		}
	}
}
