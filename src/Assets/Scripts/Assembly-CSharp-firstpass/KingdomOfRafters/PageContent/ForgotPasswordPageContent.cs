/*
 * Password reset page with a two-stage action button. First it validates the email and requests a
 * reset, with an activity view shown during the request. After a successful request, the same
 * button opens the login page with the email copied into it. Enter on the email field, or with
 * nothing focused, behaves like the action button.
 */
using BravoNo;
using BravoNo.Networking;
using BravoNo.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ForgotPasswordPageContent : PulloutPageContent, IPulloutPageActionHandler {

	private RemoteUserManager _userManager;
    public RemoteUserManager userManager {
        get {
            if (_userManager == null) { _userManager = GetComponent<RemoteUserManager>(); }
			return _userManager;
        }
    }

	/// <summary>
	/// Set only by a successful reset request; it switches ActionButtonPressed from sending a
	/// request to navigating to login.
	/// </summary>
	private bool _passwordResetSent;

    public InputField emailInput;
    public LocalizedStatusText statusText;

	private void Start() {
		emailInput.ActivateInputField();
	}

	public void OnEnterPressed(KeyCode keyCode) {
		var currentSelection = EventSystem.current.currentSelectedGameObject;
		if (currentSelection == null || currentSelection == emailInput.gameObject) {
			ActionButtonPressed();;
		}
	}

    #region IPulloutPageActionHandler
	void IPulloutPageActionHandler.DidClickActionButton() {
		ActionButtonPressed();
	}
    #endregion

	private void ActionButtonPressed() {
		if (_passwordResetSent) {
			LoginPageContent loginPageContent = pulloutMenu.LoadPageData(KRPageData.LoginPageData) as LoginPageContent;
			loginPageContent.emailInput.text = emailInput.text;
		} else {
			string validationMessageKey = ValidationErrorMessageKey();
			if (validationMessageKey != null) {
				emailInput.ActivateInputField();
				statusText.DisplayErrorMessageKey(validationMessageKey);
			} else {
				statusText.Hide();
				pulloutMenu.DisplayActivityView();
				userManager.ResetPassword(emailInput.text, this, PasswordResetCompletion);
			}
		}
	}

	private string ValidationErrorMessageKey() {
		emailInput.text = emailInput.text.Trim();
		if (emailInput.text.IsEmpty()) {
			return "Errors/MISSING_EMAIL";
		} else if (!emailInput.text.IsValidEmail()) {
			return "Errors/INVALID_EMAIL";
		}
		return null;
	}

	private void PasswordResetCompletion(bool success, RemoteObjectManager.Error error, RequestStatus status) {
		pulloutMenu.DismissActivityView();
		if (status == RequestStatus.Success) {
			_passwordResetSent = true;
			// Locking the field keeps the address copied to the login page equal to the one the
			// reset was sent to. The action button text changes to match its new behavior.
			emailInput.interactable = false;
			statusText.DisplaySuccessMessageKey("EMAIL_SUCCESS");
			pulloutPage.actionButtonTextKey = "DONE";
		} else {
			emailInput.ActivateInputField();
			statusText.DisplayErrorMessage(error.message);
		}
	}
}
