/*
 * Tests that drive the store, rabbit collection, settings and create-account pages through the
 * menu, each starting from a newly signed-up and logged-in account made in SetUpScene. Buy clicks
 * a product cell's button and waits out the requests it starts. DisplayedModal reads the name of
 * the modal on screen. ServerUserData reads the user's data back from the server, so a test can
 * check that what the page shows was also saved. SellRabbit has an admin put a rabbit on sale
 * before the rabbit store is opened.
 */
using System;
using System.Net.Http;
using BravoNo;
using BravoNo.UI;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace KR2.Tests
{
	// The stores, the rabbit collection, the settings and the links, through their pullout pages, for a confirmed user
	// logged in to the game server stand-in (new accounts have 100 gold; the hint store sells 1 hint free, 5 for 50
	// gold and 12 for 100 gold; the gold store sells gold for real money).
	public class StoreTests : MenuPageTests
	{
		public override void SetUpScene()
		{
			base.SetUpScene();
			// "N" format gives 32 hex digits with no hyphens, so the name is like shopper3f2a9c1b;
			// every test gets its own fresh account with the starting gold and no hints.
			var name = "shopper" + Guid.NewGuid().ToString("N").Substring(0, 8);
			SignUp(name + "@mail.example", name, "password123");
			LogIn(name + "@mail.example", "password123");
		}

		#region Helpers

		void Buy(StorePageContent store, int productIndex)
		{
			// Cells are taken in hierarchy order, so productIndex follows the order the scroller
			// lays them out; an index past the last cell throws.
			Click(store.scroller.GetComponentsInChildren<StoreProductCell>()[productIndex].GetComponentInChildren<Button>().gameObject);
			WaitForRequest();
			// One frame lets a request started in response to the first one begin, so the second
			// wait covers it too.
			Frames(1);
			WaitForRequest();
		}

		/// <summary>
		/// Returns null when nothing is shown, so comparing it to a modal name fails an assertion
		/// instead of throwing.
		/// </summary>
		static string DisplayedModal() => ModalDisplayer.SceneInstance.IsDisplayingModal ? ModalDisplayer.SceneInstance.displayedModal.name : null;

		static UserData ServerUserData()
		{
			UserData userData = null;
			new GameObject().AddComponent<RemoteUserDataManager>().GetUserData(null, (data, error, status) => userData = data);
			// Waits for the callback to deliver non-null data; userData stays null until then.
			RunUntil(() => userData != null, "the user data");
			return userData;
		}

		// The admin puts a rabbit on sale, as the rabbit manager scene does.
		void SellRabbit(string skinName, int price)
		{
			var admin = new ServerAccount(server, "admin");
			// The anonymous object's property name, skinName, becomes the request body's field
			// name, and the new rabbit's id is read back from the response.
			var id = (string)admin.Send(HttpMethod.Post, "/rabbits", new { skinName })["id"];
			// The currency goes over as the enum's integer value.
			admin.Send(HttpMethod.Put, "/rabbits/" + id, new { isSellable = true, price, currencyType = (int)CurrencyType.Gold });
		}

		#endregion

		[Test]
		public void GoldPricedHints_RaiseTheHintBalance_TooLittleGoldIsRefused()
		{
			var store = LoadPage<HintStorePageContent>(KRPageData.HintStorePageData);
			Assert.AreEqual(3, store.storeProducts.Count);
			Assert.AreEqual("0", store.inventoryCountText.text);

			// Product 2 is 12 hints for 100 gold, which spends all 100 starting gold.
			Buy(store, 2);
			Assert.AreEqual("PurchaseSuccessfulModal", DisplayedModal());
			Assert.AreEqual("12", store.inventoryCountText.text);

			// Product 1 costs 50 gold with 0 left, so it is refused and the count stays at 12.
			Buy(store, 1);
			StringAssert.AreEqualIgnoringCase("Errors/PURCHASE_FAILED", menu.pulloutPage.notificationPanel.text.text);
			Assert.AreEqual("12", store.inventoryCountText.text);
			Assert.AreEqual(0, ServerUserData().goldRemaining);
		}

		[Test]
		public void RealMoneyPurchase_IsNeverPaid()
		{
			var store = LoadPage<GoldStorePageContent>(KRPageData.GoldStorePageData);
			// On this page the count shows gold, which is the starting 100.
			Assert.AreEqual("100", store.inventoryCountText.text);
			Assert.AreEqual(CurrencyType.Fiat, store.storeProducts[0].currencyType);
			Buy(store, 0);
			Assert.AreEqual("SteamUnavailableModal", DisplayedModal(), "no Steam client: the Steam purchase stops here");

			// The PayPal path (no caller picks it): the confirmation page opens, but PlayFab never confirms a payment.
			store.purchaseCoordinator.Purchase(new PayPalPurchaser(), store.storeProducts[0], "Test", store.canvas);
			RunUntil(() => DisplayedModal() == "PayPalConfirmModal", "the PayPal confirmation");
			StringAssert.StartsWith("http", Engine.openedURLs.Last());
			Click(ModalDisplayer.SceneInstance.displayedModal.actionButton.gameObject);
			RunUntil(() => DisplayedModal() == "PurchaseFailedModal", "the failed confirmation");
			// No gold was added by either attempt.
			Assert.AreEqual(100, ServerUserData().goldRemaining);
		}

		[Test]
		public void FreeHint_IsRedeemedOnce()
		{
			var store = LoadPage<HintStorePageContent>(KRPageData.HintStorePageData);
			Assert.AreEqual("FREE", store.storeProducts[0].displayPrice);
			Buy(store, 0);
			Assert.AreEqual("ITEM_REDEEMED", menu.pulloutPage.notificationPanel.text.text);
			Assert.AreEqual("1", store.inventoryCountText.text);

			// The free hint can be taken only once, so the second try fails and the server still
			// holds 1.
			Buy(store, 0);
			StringAssert.AreEqualIgnoringCase("Errors/PURCHASE_FAILED", menu.pulloutPage.notificationPanel.text.text);
			Assert.AreEqual(1, ServerUserData().inventory.hintsRemaining);
		}

		[Test]
		public void EquippingARabbit_SavesIt()
		{
			// The nav bar's rabbits: the collection, and the rabbit store on its other tab.
			SellRabbit("queen", 0);
			Click(menu.navBar.transform.Find("RabbitsButton").gameObject);
			ShownPage<RabbitCollectionPageContent>();
			Assert.AreEqual(Resources.Load<KRPageData>("Pages/rabbit_collection_page"), menu.currentPageData);
			Click(menu.pulloutPage.GetComponentInChildren<TogglePageNav>().toggle2.gameObject);
			var store = ShownPage<RabbitStorePageContent>();
			Assert.AreEqual(Resources.Load<KRPageData>("Pages/rabbit_store_page"), menu.currentPageData);
			Buy(store, 0);
			Assert.AreEqual("ITEM_REDEEMED", menu.pulloutPage.notificationPanel.text.text);

			Click(menu.pulloutPage.GetComponentInChildren<TogglePageNav>().toggle1.gameObject);
			var collection = ShownPage<RabbitCollectionPageContent>();
			var toggles = collection.rabbitsCollectionView.GetComponentsInChildren<Toggle>();
			// Only the one rabbit bought above is owned, so the collection shows exactly one
			// toggle.
			Assert.AreEqual(1, toggles.Length);
			Assert.AreEqual("queen", toggles[0].GetComponent<RabbitSkeletonGraphic>().skeletonGraphic.Skeleton.Skin.Name, "the rabbit in its skin");
			Click(toggles[0].gameObject);
			WaitForRequest();
			Assert.AreEqual("queen", User.Current.userData.equippedRabbit.skinName);
			Assert.AreEqual("queen", ServerUserData().equippedRabbit.skinName);
		}

		[Test]
		public void SettingsToggle_IsSaved()
		{
			var settings = LoadPage<SettingsPageContent>(Resources.Load<KRPageData>("Pages/settings_page"));
			Assert.IsTrue(settings.bloodToggleGroup.toggles[1].isOn);
			Click(settings.bloodToggleGroup.toggles[0].gameObject);
			Click(settings.resolutionToggleGroup.toggles[0].gameObject);
			Assert.AreEqual(480, Screen.height);
			settings.musicSlider.value = 0.5f;
			float musicVolume;
			Assert.IsTrue(AudioHelper.MasterMixer.GetFloat("musicVolume", out musicVolume));
			// Mathf.Log is the natural log, so 0.5 gives 20 × ln 0.5 ≈ −13.86 in the mixer.
			Assert.AreEqual(20 * Mathf.Log(0.5f), musicVolume, 0.01f);
			Click(menu.pulloutPage.actionButton.gameObject);
			Assert.IsTrue(Engine.quitRequested, "the action button quits");

			Object.FindObjectOfType<PulloutMenuScene>().DismissPulloutMenu();
			// Dismissing the menu triggers the save, so the server is polled until it reports
			// blood off.
			RunUntil(() => !ServerUserData().bloodEnabled, "the saved setting");
			Assert.AreEqual(UserDevice.Settings.ScreenResolution.P480, UserDevice.LoadUserDevice().settings.screenResolution, "the device file");
		}

		[Test]
		public void TermsOfServiceLink_OpensInTheBrowser()
		{
			var page = LoadPage<CreateAccountPageContent>(KRPageData.CreateAccountPageData);
			Click(page.transform.Find("TOSButton").gameObject);
			Assert.AreEqual("https://www.bravono.com/tos", Engine.openedURLs.Last());
		}
	}
}
