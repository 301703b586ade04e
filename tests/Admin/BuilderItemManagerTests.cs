/*
 * After an admin login, the item list must be empty. The create button lists toolbox entities, and
 * a click on gold creates its item and opens the edit menu, where a price of 30 is saved. The item
 * is then fetched again through builderItemManager to check that the server kept both its name and
 * its price.
 */
using System.Linq;
using NUnit.Framework;

namespace KR2.Tests.Admin
{
	// An admin prices a toolbox entity that has no builder item yet (a family's members are listed one by one).
	public class BuilderItemManagerTests : AdminSceneTests
	{
		protected override string FirstScene => "BuilderItemManagerScene";

		[Test]
		public void CreateBuilderItem_PriceIt()
		{
			LogInAsAdmin();
			var itemScene = (BuilderItemManagerScene)scene;
			WaitForRequests();
			Assert.IsEmpty(itemScene.builderItemsCollectionView.builderItems);

			Click(itemScene.createBuilderItemButton);
			var buttons = itemScene.builderItemsCollectionView.GetComponentsInChildren<BuilderItemToggleButton>();
			CollectionAssert.IsSupersetOf(buttons.Select(b => b.builderItem.name).ToList(), new[] { "gold", "saw_wood", "saw_rotating_metal" });
			Click(buttons.First(b => b.builderItem.name == "gold").gameObject);
			// The click's request is awaited, then one frame and any request it starts, before the
			// edit menu is checked.
			WaitForRequests();
			Frames(1);
			WaitForRequests();

			var editMenu = itemScene.editMenu;
			Assert.IsTrue(editMenu.gameObject.activeSelf, "the new item is opened");
			Assert.AreEqual("GOLD", editMenu.nameText.text);
			editMenu.priceField.text = "30";
			Click(editMenu.transform.Find("SaveButton").gameObject);
			WaitForRequests();
			Assert.AreEqual("BUILDERITEM SAVED!", itemScene.notificationPanel.text.text);

			BuilderItem saved = null;
			itemScene.builderItemManager.GetBuilderItem(itemScene.builderItemsCollectionView.selectedBuilderItem, itemScene, (item, error, status) => saved = item);
			RunUntil(() => saved != null, "the builder item");
			Assert.AreEqual("gold", saved.name);
			Assert.AreEqual(30, saved.price);
		}
	}
}
