/*
 * Decides how the pullout menu reacts to page selection and page loads. Page index 0 acts as a
 * home or close button: outside MasterLevelScene it transitions there, and inside it dismisses the
 * menu. Pages flagged requiresLogin are swapped for the login page until the current user is
 * confirmed, and no page loads while an activity view covers the menu.
 */
using BravoNo.UI;
using UnityEngine;
using UnityEngine.SceneManagement;

public class KRPulloutMenuDelegate : IPulloutMenuDelegate {

	void IPulloutMenuDelegate.PageSelected(int pageIndex, PulloutPageData pageData) {
		if (pageIndex == 0) {
			// home/close page button pressed
			if (SceneManager.GetActiveScene().name != "MasterLevelScene") {
				SceneTransitioner.TransitionToMasterLevelScene();
			} else {
				PulloutMenuScene pulloutScene = Object.FindObjectOfType<PulloutMenuScene>();
				if (pulloutScene != null) {
					pulloutScene.DismissPulloutMenu();
				}
			}
		}
	}

	PulloutPageData IPulloutMenuDelegate.ReplacementPageData(PulloutPageData originalPageData) {
		var krPageData = originalPageData as KRPageData;
		if (krPageData.requiresLogin && !User.Current.IsConfirmed) {
			return KRPageData.LoginPageData;
		}
		return originalPageData;
	}

	bool IPulloutMenuDelegate.ShouldLoadPageData(PulloutMenu pulloutMenu, PulloutPageData pageData) {
		return !pulloutMenu.gameObject.IsActivityViewDisplayed();
	}
}
