/*
 * After an admin login, the campaign has no packs. A pack is added, expanded and opened for
 * editing, and a level is added to it; each step waits for requests and a frame. The test then
 * gives the ground builder item a price through the server's API as the admin account and plays
 * the level, expecting the ValidationScene to price it from its objects.
 */
using System.Linq;
using System.Net.Http;
using BravoNo;
using NUnit.Framework;
using UnityEngine;

namespace KR2.Tests.Admin
{
	// An admin adds a level pack to the campaign, opens it, adds a level to it and plays that level.
	public class CampaignManagerTests : AdminSceneTests
	{
		protected override string FirstScene => "CampaignManagerScene";

		[Test]
		public void CreatePack_AddLevel()
		{
			LogInAsAdmin();
			var panel = ((CampaignManagerScene)scene).campaignManagerPanel;
			Assert.IsTrue(panel.gameObject.activeSelf);
			WaitForRequests();
			var campaignPage = panel.GetComponentInChildren<CampaignPageContent>();
			Assert.AreEqual(0, panel.GetComponentsInChildren<LevelPackCell>().Length, "a new campaign has no packs");

			Click(campaignPage.transform.Find("AddPackButton").gameObject);
			WaitForRequests();
			Frames(1);
			// Single fails unless the add made exactly one pack cell.
			var cell = panel.GetComponentsInChildren<LevelPackCell>().Single();
			Click(cell.levelPackButton.gameObject);
			RunUntil(() => cell.isExpanded, "the pack's options");
			Click(cell.levelPackOptionsPanel.transform.Find("EditButton").gameObject);
			Frames(1);
			WaitForRequests();

			var packPage = panel.GetComponentInChildren<LevelPackPageContent>();
			Assert.AreEqual(cell.levelPack.id, packPage.levelPackId);
			Assert.AreEqual("0", packPage.countText.text);
			Click(packPage.transform.Find("AddLevelButton").gameObject);
			WaitForRequests();
			Frames(1);
			WaitForRequests();

			Assert.AreEqual("1", packPage.countText.text);
			var levelCell = panel.GetComponentsInChildren<LevelCell>().Single();
			Assert.AreEqual(new BravoNo.Coordinate(20, 20), levelCell.level.gridSize);
			Assert.AreEqual(cell.levelPack.id, CampaignManagerScene.lastOpenedLevelPackId, "the pack is remembered");

			// Played in the ValidationScene, the new level is priced by its objects: the template's three grounds.
			var admin = new ServerAccount(server, "admin");
			// The POST's answer carries the new item's id, and the PUT then prices that item at 1.
			admin.Send(HttpMethod.Put, "/builderItems/" + admin.Send(HttpMethod.Post, "/builderItems", new { name = "ground" })["id"], new { price = 1 });
			Click(levelCell.levelButton.gameObject);
			Frames(1);
			Click(levelCell.GetComponentInChildren<LevelOptions>().transform.Find("PlayButton").gameObject);
			ValidationScene validation = null;
			// validation is reassigned on each check, and ?. keeps the test waiting while no
			// ValidationScene exists yet.
			RunUntil(() => (validation = Object.FindObjectOfType<ValidationScene>())?.level != null && GameplayManager.IsEntitiesSpawnComplete
				&& !UICamera.canvas.gameObject.IsActivityViewDisplayed(), "the level in the ValidationScene");
			Assert.AreEqual(3, validation.level.price);
		}
	}
}
