/*
 * Gates a scene behind an admin login, built on the pullout-menu scene base. On Start, cached
 * admin credentials trigger a background login while an activity view covers the canvas;
 * otherwise, or if that fails, the pullout menu is shown. The menu's login page is set to require
 * an admin. A successful admin login closes the menu and calls OnAdminLoginComplete, which
 * subclasses override. A logout reloads the scene.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using BravoNo;
using BravoNo.Networking;
using BravoNo.UI;

public class AdminManagerScene: PulloutMenuScene, IPulloutMenuDelegate {

	public Canvas canvas;

	private RemoteUserManager _userManager;
	public RemoteUserManager userManager {
		get {
			// Looked up on first access and then cached.
			if (_userManager == null) {
				_userManager = GetComponent<RemoteUserManager>();
			}
			return _userManager;
		}
	}
	private string _sceneName;

	protected override void Start() {
		base.Start();

		// Saved so ResetScene can reload this same scene.
		_sceneName = SceneManager.GetActiveScene().name;
		// OnLogout is static and outlives this object, so the listener is removed again in
		// OnDestroy.
		RemoteUserManager.OnLogout.AddListener(HandleLogout);
		pulloutMenu.onPageContentLoaded.AddListener(OnPageContentLoaded);
		pulloutMenu.Delegate = this;

		var credential = RemoteUserManager.cachedCredential;
		// Only a cached admin credential with a non-empty password starts the automatic login.
		if (credential != null && !credential.password.IsEmpty() && credential.isAdmin) {
			canvas.DisplayActivityView();
			userManager.Login(credential.email, credential.password, this, LoginCompletion);
		} else {
			DisplayPulloutMenu();
		}
	}

	void OnDisable() {
		pulloutMenu.onPageContentLoaded.RemoveListener(OnPageContentLoaded);
	}

	void OnDestroy() {
		RemoteUserManager.OnLogout.RemoveListener(HandleLogout);
	}

	private void HandleLogout(User user) {
		ResetScene();
	}

	protected override void OnPageContentLoaded(PulloutPageContent pageContent) {
		if (pageContent is LoginPageContent) {
			LoginPageContent loginPageContent = pageContent as LoginPageContent;
			loginPageContent.requireAdmin = true;
			loginPageContent.onLoginComplete.AddListener(OnLoginComplete);
		}
	}

	void ResetScene() {
		SceneTransitioner.TransitionToScene(_sceneName);
	}

	void LoginCompletion(RemoteUserManager.LoginResponse response, RemoteObjectManager.Error error, RequestStatus status) {
		// The activity view shown in Start is dismissed whatever the outcome.
		canvas.DismissActivityView();

		if (status == RequestStatus.Success) {
			OnLoginComplete(response);
		} else {
			DisplayPulloutMenu();
		}
	}

	void OnLoginComplete(RemoteUserManager.LoginResponse response) {
		// Both login paths end here; a non-admin user gets an error on the pullout page and the
		// menu stays open.
		if (response.user.isAdmin) {
			DismissPulloutMenu();
			OnAdminLoginComplete(response.user);
		} else {
			pulloutMenu.pulloutPage.DisplayErrorText("Must be an admin", RequestStatus.PreconditionFailed, 3f);
		}
	}

	protected virtual void OnAdminLoginComplete(User user) {

	}

	#region IPulloutMenuDelegate

	void IPulloutMenuDelegate.PageSelected(int pageIndex, PulloutPageData pageData) {

	}

	PulloutPageData IPulloutMenuDelegate.ReplacementPageData(PulloutPageData originalPageData) {
		// Every page is swapped for the login page until the current user is both confirmed and an
		// admin.
		if (!User.Current.IsConfirmed || !User.Current.isAdmin) {
			return KRPageData.LoginPageData;
		} else {
			return originalPageData;
		}
	}

	bool IPulloutMenuDelegate.ShouldLoadPageData(PulloutMenu pulloutMenu, PulloutPageData pageData) {
		return true;
	}

	#endregion
}
