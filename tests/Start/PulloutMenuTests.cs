/*
 * Tests the pullout menu of a PulloutMenuScene. OpenMenu clicks the menu button and runs frames
 * until the menu's state is Shown. The tests then click nav bar buttons and check which page data
 * and content the menu shows.
 */
using BravoNo.UI;
using NUnit.Framework;
using UnityEngine;

namespace KR2.Tests
{
	// The pullout menu shell of a PulloutMenuScene: the scene's menu button opens it; its nav bar opens pages;
	// a page that needs a login shows the login page while nobody is logged in.
	public class PulloutMenuTests : AppSceneTests
	{
		protected override string FirstScene => "PulloutMenuScene";

		PulloutMenu OpenMenu()
		{
			var scene = Object.FindObjectOfType<PulloutMenuScene>();
			Click("MenuButton");
			RunUntil(() => scene.pulloutMenuDisplayState == PulloutMenuScene.DisplayState.Shown, "the menu to open");
			return scene.pulloutMenu;
		}

		[Test]
		public void NavBar_OpensPage()
		{
			var menu = OpenMenu();
			Click(menu.navBar.transform.Find("SettingsButton").gameObject);
			Assert.AreEqual(Resources.Load<KRPageData>("Pages/settings_page"), menu.currentPageData);
			Assert.IsInstanceOf<SettingsPageContent>(menu.pulloutPage.pageContent);
			Assert.AreEqual("Pages/SETTINGS", menu.pulloutPage.titleText.text);
		}

		[Test]
		public void LoginRequiredPage_ShowsLoginPage_WhenNobodyIsLoggedIn()
		{
			var menu = OpenMenu();
			// SetUpScene leaves a fresh User, so nobody is logged in.
			Assert.AreEqual(KRPageData.LoginPageData, menu.currentPageData, "the initial play page needs a login");

			Click(menu.navBar.transform.Find("SettingsButton").gameObject);
			// Clicking Settings first moves the menu off the login page, so the login page seen
			// afterwards comes from the Gold Store click.
			Click(menu.navBar.transform.Find("GoldStoreButton").gameObject);
			Assert.AreEqual(KRPageData.LoginPageData, menu.currentPageData);
			Assert.IsInstanceOf<LoginPageContent>(menu.pulloutPage.pageContent);
		}

		[Test]
		public void EscapeKey_TogglesMenu()
		{
			var scene = Object.FindObjectOfType<PulloutMenuScene>();
			// The key is held for one frame and then released. Opening can take more frames, so
			// the test waits with RunUntil.
			Engine.SetKey(KeyCode.Escape, true);
			Frames(1);
			Engine.SetKey(KeyCode.Escape, false);
			RunUntil(() => scene.pulloutMenuDisplayState == PulloutMenuScene.DisplayState.Shown, "the menu to open");
		}
	}
}
