/*
 * Page shown after signup, or after a login refused for an unconfirmed email. The page that loads
 * it fills emailPasswordRequest so the resend call can reuse those credentials, and the action
 * button returns to the login page.
 */
using I2.Loc;
using BravoNo.Networking;
using BravoNo.UI;
using UnityEngine;
using UnityEngine.UI;

public class ConfirmEmailPageContent : PulloutPageContent, IPulloutPageActionHandler {

	public LocalizedStatusText statusText;
	public Button resendEmailButton;

    private RemoteUserManager _userManager;
	public RemoteUserManager userManager {
		get {
			if (_userManager == null) { _userManager = GetComponent<RemoteUserManager>(); }
			return _userManager;
		}
	}

	public RemoteUserManager.EmailPasswordRequest emailPasswordRequest;

	#region IPulloutPageActionHandler
	void IPulloutPageActionHandler.DidClickActionButton() {
		pulloutMenu.LoadPageData(KRPageData.LoginPageData);
	}
	#endregion

	public void ResendEmailButtonClicked() {
		statusText.Hide();
		pulloutMenu.DisplayActivityView();
		userManager.ResendConfirmation(emailPasswordRequest, this, (success, error, status) => {
			pulloutMenu.DismissActivityView();
			if (success) {
				// Disabling the button after a successful resend stops repeated confirmation
				// emails from being sent from this page.
				resendEmailButton.interactable = false;
				statusText.DisplaySuccessMessageKey("EMAIL_SUCCESS");
			} else {
				statusText.DisplayErrorMessage(error.message);
			}
		});
	}
}
