/*
 * A confirmed user who is not an admin logs in on CampaignManagerScene's login page; the test
 * expects the refusal notice, expects the login page and the shown menu to stay, and expects the
 * campaign panel to stay hidden.
 */
using NUnit.Framework;

namespace KR2.Tests.Admin
{
	// An admin scene lets only admins past its login page.
	public class AdminGateTests : AdminSceneTests
	{
		protected override string FirstScene => "CampaignManagerScene";

		[Test]
		public void NonAdmin_IsRefused()
		{
			string email = NewConfirmedUser();
			LogInOnThePage(email, "password123");

			var page = scene.pulloutMenu.pulloutPage;
			Assert.AreEqual("MUST BE AN ADMIN", page.notificationPanel.text.text);
			Assert.IsInstanceOf<LoginPageContent>(page.pageContent, "the login page stays");
			Assert.AreEqual(PulloutMenuScene.DisplayState.Shown, scene.pulloutMenuDisplayState);
			Assert.IsFalse(((CampaignManagerScene)scene).campaignManagerPanel.gameObject.activeSelf);
		}
	}
}
