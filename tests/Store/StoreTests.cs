using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using BravoNo;
using BravoNo.Networking;
using BravoNo.UI;
using KR2.Stubs;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace KR2.Tests
{
	// The stores, the rabbit collection, the settings and the links, through their pullout pages, for a confirmed user
	// logged in to the game server stand-in (new accounts have 100 gold; the hint store sells 1 hint free, 5 for 50
	// gold and 12 for 100 gold; the gold store sells gold for real money).
	public class StoreTests : AppSceneTests
	{
		const string PASSWORD = "password123";

		GameServer _server;
		PulloutMenu _menu;
		string _email;

		protected override string FirstScene => "PulloutMenuScene";

		[OneTimeSetUp]
		public void StartServer()
		{
			_server = new GameServer();
			_server.Start(0);
		}

		[OneTimeTearDown]
		public void StopServer() => _server.Stop();

		public override void SetUpScene()
		{
			base.SetUpScene();
			AppInitializer.Instance.LoadConfig(Env.Type.Test);
			ServerContext.Instance.url = _server.Url;
			var scene = Object.FindObjectOfType<PulloutMenuScene>();
			scene.DisplayPulloutMenu();
			_menu = scene.pulloutMenu;

			var name = "shopper" + Guid.NewGuid().ToString("N").Substring(0, 8);
			_email = name + "@mail.example";
			var users = AppInitializer.Instance.userManager;
			bool signedUp = false;
			users.CreateAccount(_email, name, PASSWORD, null, (user, error, status) => signedUp = true);
			RunUntil(() => signedUp, "the sign-up");
			_server.ConfirmEmail(_email);
			users.Login(_email, PASSWORD, null, null);
			RunUntil(() => User.Current.IsConfirmed, "the login");
		}

		#region Helpers

		T LoadPage<T>(PulloutPageData pageData) where T : PulloutPageContent
		{
			var content = _menu.LoadPageData(pageData) as T;
			Assert.IsNotNull(content);
			Frames(1);
			WaitForRequest();
			return content;
		}

		// The rabbit pages have no page asset: their page data as the inspector would set it.
		static KRPageData PageData(string pageContentName)
		{
			var pageData = ScriptableObject.CreateInstance<KRPageData>();
			pageData.pageContentPrefab = Resources.Load<GameObject>("Prefabs/PulloutMenu/Pages/" + pageContentName);
			return pageData;
		}

		void WaitForRequest() => RunUntil(() => !_menu.gameObject.IsActivityViewDisplayed() && !UICamera.canvas.gameObject.IsActivityViewDisplayed(), "the server's answer");

		void Buy(StorePageContent store, int productIndex)
		{
			Click(store.scroller.GetComponentsInChildren<StoreProductCell>()[productIndex].GetComponentInChildren<Button>().gameObject);
			WaitForRequest();
			Frames(1);
			WaitForRequest();
		}

		static string DisplayedModal() => ModalDisplayer.SceneInstance.IsDisplayingModal ? ModalDisplayer.SceneInstance.displayedModal.name : null;

		static UserData ServerUserData()
		{
			UserData userData = null;
			new GameObject().AddComponent<RemoteUserDataManager>().GetUserData(null, (data, error, status) => userData = data);
			RunUntil(() => userData != null, "the user data");
			return userData;
		}

		// The admin puts a rabbit on sale, as the rabbit manager scene does.
		void SellRabbit(string skinName, int price)
		{
			var http = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() }) { BaseAddress = new Uri(_server.Url) };
			Func<HttpMethod, string, object, JObject> send = (method, path, body) =>
			{
				var request = new HttpRequestMessage(method, path) { Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json") };
				var response = http.SendAsync(request).Result;
				Assert.IsTrue(response.IsSuccessStatusCode, path);
				return JObject.Parse(response.Content.ReadAsStringAsync().Result);
			};
			send(HttpMethod.Post, "/users/login", new { email = GameServer.ADMIN_EMAIL, password = GameServer.ADMIN_PASSWORD });
			var id = (string)send(HttpMethod.Post, "/rabbits", new { skinName })["id"];
			send(HttpMethod.Put, "/rabbits/" + id, new { isSellable = true, price, currencyType = (int)CurrencyType.Gold });
		}

		#endregion

		[Test]
		public void GoldPricedHints_RaiseTheHintBalance_TooLittleGoldIsRefused()
		{
			var store = LoadPage<HintStorePageContent>(KRPageData.HintStorePageData);
			Assert.AreEqual(3, store.storeProducts.Count);
			Assert.AreEqual("0", store.inventoryCountText.text);

			Buy(store, 2);
			Assert.AreEqual("PurchaseSuccessfulModal", DisplayedModal());
			Assert.AreEqual("12", store.inventoryCountText.text);

			Buy(store, 1);
			StringAssert.AreEqualIgnoringCase("Errors/PURCHASE_FAILED", _menu.pulloutPage.notificationPanel.text.text);
			Assert.AreEqual("12", store.inventoryCountText.text);
			Assert.AreEqual(0, ServerUserData().goldRemaining);
		}

		[Test]
		public void RealMoneyPurchase_IsNeverPaid()
		{
			var store = LoadPage<GoldStorePageContent>(KRPageData.GoldStorePageData);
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
			Assert.AreEqual(100, ServerUserData().goldRemaining);
		}

		[Test]
		public void FreeHint_IsRedeemedOnce()
		{
			var store = LoadPage<HintStorePageContent>(KRPageData.HintStorePageData);
			Assert.AreEqual("FREE", store.storeProducts[0].displayPrice);
			Buy(store, 0);
			Assert.AreEqual("ITEM_REDEEMED", _menu.pulloutPage.notificationPanel.text.text);
			Assert.AreEqual("1", store.inventoryCountText.text);

			Buy(store, 0);
			StringAssert.AreEqualIgnoringCase("Errors/PURCHASE_FAILED", _menu.pulloutPage.notificationPanel.text.text);
			Assert.AreEqual(1, ServerUserData().inventory.hintsRemaining);
		}

		[Test]
		public void EquippingARabbit_SavesIt()
		{
			SellRabbit("queen", 0);
			var store = LoadPage<RabbitStorePageContent>(PageData("RabbitStorePageContent"));
			Buy(store, 0);
			Assert.AreEqual("ITEM_REDEEMED", _menu.pulloutPage.notificationPanel.text.text);

			var collection = LoadPage<RabbitCollectionPageContent>(PageData("RabbitCollectionPageContent"));
			var toggles = collection.rabbitsCollectionView.GetComponentsInChildren<Toggle>();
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
			Assert.AreEqual(20 * Mathf.Log(0.5f), musicVolume, 0.01f);
			Click(_menu.pulloutPage.actionButton.gameObject);
			Assert.IsTrue(Engine.quitRequested, "the action button quits");

			Object.FindObjectOfType<PulloutMenuScene>().DismissPulloutMenu();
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
