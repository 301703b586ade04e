using BravoNo.UI;
using NUnit.Framework;
using UnityEngine;

namespace KR2.Tests
{
	// The pullout menu of a PulloutMenuScene, shown, with the game server stand-in: the pages it loads.
	public abstract class MenuPageTests : ServerSceneTests
	{
		protected PulloutMenu menu;

		protected override string FirstScene => "PulloutMenuScene";

		public override void SetUpScene()
		{
			base.SetUpScene();
			var scene = Object.FindObjectOfType<PulloutMenuScene>();
			// The menu is shown directly, without the menu button's opening.
			scene.DisplayPulloutMenu();
			menu = scene.pulloutMenu;
		}

		protected T LoadPage<T>(PulloutPageData pageData) where T : PulloutPageContent
		{
			menu.LoadPageData(pageData);
			return ShownPage<T>();
		}

		// The page's content, once it has started and its requests are answered.
		protected T ShownPage<T>() where T : PulloutPageContent
		{
			// One frame lets the page start and send its requests before waiting on them.
			Frames(1);
			WaitForRequest();
			var content = menu.pulloutPage.pageContent as T;
			Assert.IsNotNull(content, typeof(T).Name + " shown");
			return content;
		}

		/// <summary>
		/// An activity view on the menu or on the UI canvas means a request is pending, so both
		/// must be gone.
		/// </summary>
		protected void WaitForRequest() => RunUntil(() => !menu.gameObject.IsActivityViewDisplayed() && !UICamera.canvas.gameObject.IsActivityViewDisplayed(), "the server's answer");
	}
}
