/*
 * An admin logs in on the RabbitManagerScene, finds no rabbits, creates one by clicking the queen
 * skin's skeleton graphic in the collection, and prices it through the edit menu before saving.
 * The saved rabbit is then fetched back through the scene's rabbitManager, and its sale fields are
 * checked against what was typed.
 */
using System.Linq;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.UI;

namespace KR2.Tests.Admin
{
	// An admin makes a rabbit of a skin that has none yet, then prices it in the edit menu.
	public class RabbitManagerTests : AdminSceneTests
	{
		protected override string FirstScene => "RabbitManagerScene";

		[Test]
		public void CreateRabbit_EditIt()
		{
			LogInAsAdmin();
			var rabbitScene = (RabbitManagerScene)scene;
			WaitForRequests();
			Assert.IsEmpty(rabbitScene.rabbitsCollectionView.rabbits);

			Click(rabbitScene.createRabbitButton);
			var skins = rabbitScene.rabbitsCollectionView.GetComponentsInChildren<RabbitSkeletonGraphic>();
			CollectionAssert.Contains(skins.Select(s => s.rabbit.skinName).ToList(), "queen");
			Click(skins.First(s => s.rabbit.skinName == "queen").gameObject);
			// The first wait covers the create request, and the frame lets the scene start any
			// follow-up requests, which the second wait covers.
			WaitForRequests();
			Frames(1);
			WaitForRequests();

			// The new rabbit is selected in the collection and opened in the edit menu.
			var editMenu = rabbitScene.editMenu;
			Assert.IsTrue(editMenu.gameObject.activeSelf);
			Assert.AreEqual("QUEEN-0", editMenu.skinNameText.text);
			Click(editMenu.transform.Find("SellableButton").gameObject);
			editMenu.priceField.text = "250";
			// The dropdown's index is the CurrencyType value cast to int, so this relies on the
			// options following the enum's order.
			editMenu.currencyTypeDropdown.value = (int)CurrencyType.Gold;
			editMenu.initialQuantityField.text = "10";
			Click(editMenu.transform.Find("SaveButton").gameObject);
			WaitForRequests();
			Assert.AreEqual("RABBIT SAVED!", rabbitScene.notificationPanel.text.text);

			Rabbit saved = null;
			// saved stays null until the callback hands back a rabbit, and RunUntil polls for
			// that.
			rabbitScene.rabbitManager.GetRabbit(rabbitScene.rabbitsCollectionView.selectedRabbit, rabbitScene, (rabbit, error, status) => saved = rabbit);
			RunUntil(() => saved != null, "the rabbit");
			Assert.IsTrue(saved.isSellable);
			Assert.AreEqual(250, saved.price);
			Assert.AreEqual(CurrencyType.Gold, saved.currencyType);
			Assert.AreEqual(10, saved.initialQuantity);
		}
	}
}
