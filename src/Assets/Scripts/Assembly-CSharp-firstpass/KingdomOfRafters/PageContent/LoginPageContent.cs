/*
 * Sign-in page. On start it skips to the menu's default page if the user already qualifies;
 * otherwise it prefills cached credentials or focuses the email field. Submission validates email
 * and password locally, then sends a login request with an activity view on the enclosing canvas.
 * A successful reply is broadcast through three events in order. A PreconditionFailed reply opens
 * the confirm email page with the entered credentials, and other errors are shown inline.
 */
using BravoNo;
using BravoNo.Networking;
using BravoNo.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

public class LoginPageContent : PulloutPageContent, IPulloutPageActionHandler {

	public class LoginEvent : UnityEvent<RemoteUserManager.LoginResponse> {}
	/// <summary>
	/// These static events are shared by every login page. OnLoginWillComplete fires before the
	/// instance's onLoginComplete and OnLoginDidComplete fires after it, so global listeners can
	/// act on either side of the page-specific handling.
	/// </summary>
	public static LoginEvent OnLoginWillComplete = new LoginEvent();
	public static LoginEvent OnLoginDidComplete = new LoginEvent();

    private RemoteUserManager _userManager;
    public RemoteUserManager userManager {
        get {
			if (_userManager == null) { _userManager = GetComponent<RemoteUserManager>(); }
			return _userManager;
        }
    }

    private Canvas _canvas;
    public Canvas canvas {
        get {
            if (_canvas == null) { _canvas = GetComponentInParent<Canvas>(); }
            return _canvas;
        }
    }

    public PulloutPageData forgotPasswordPageData;
	public PulloutPageData createAccountPageData;
	public PulloutPageData confirmEmailPageData;
    public InputField emailInput;
	public InputField passwordInput;
	public LocalizedStatusText errorText;
	
	public bool requireAdmin;
    public LoginEvent onLoginComplete = new LoginEvent();

    private void Start() {
        if (ShouldDisplayDefaultPage()) {
            DisplayDefaultPage();
        } else {
            var cachedCredential = RemoteUserManager.cachedCredential;
            if (cachedCredential == null) {
                emailInput.ActivateInputField();
            } else {
                emailInput.text = cachedCredential.email;
                passwordInput.text = cachedCredential.password;
            }
        }
    }

    private bool ShouldDisplayDefaultPage() {
        // With requireAdmin set, only an admin user counts as already signed in, so a confirmed
        // non-admin still sees the form.
        return requireAdmin ? User.Current.isAdmin : User.Current.IsConfirmed;
    }

    private void DisplayDefaultPage(RemoteUserManager.LoginResponse response = null) {
        pulloutMenu.DisplayDefaultPage();
    }

    public void OnEnterPressed(KeyCode keyCode) {
		var currentSelection = EventSystem.current.currentSelectedGameObject;
		// Enter submits only from the password field or with nothing selected, so Enter in the
		// email field does not submit.
		if (currentSelection == null || currentSelection == passwordInput.gameObject) {
			ValidateAndLogin();;
		}
	}

	public void OnForgotPasswordClick() {
		pulloutMenu.LoadPageData(forgotPasswordPageData);
	}

	public void OnCreateAccountLinkClick() {
        pulloutMenu.LoadPageData(createAccountPageData);
    }

    #region IPulloutPageActionHandler
    void IPulloutPageActionHandler.DidClickActionButton() {
		ValidateAndLogin();
	}
    #endregion

    private void ValidateAndLogin() {
		ValidationError validationError = CurrentValidationError();
		if (validationError.errorKey != null) {
			// Every error this page's validation returns names an InputField, so the unchecked
			// cast below holds.
			errorText.DisplayErrorMessageKey(validationError.errorKey);
			(validationError.errorComponent as InputField).ActivateInputField();
		} else {
			Login(emailInput.text, passwordInput.text);
		}
	}

	private ValidationError CurrentValidationError() {
		// Email is trimmed and written back; the password is checked and sent exactly as typed.
		emailInput.text = emailInput.text.Trim();
		if (emailInput.text.IsEmpty()) {
			return new ValidationError("Errors/MISSING_EMAIL", emailInput);
		} else if (!emailInput.text.IsValidEmail()) {
			return new ValidationError("Errors/INVALID_EMAIL", emailInput);
		} else if (passwordInput.text.IsEmpty()) {
			return new ValidationError("Errors/MISSING_PASSWORD", passwordInput);
		}
		return new ValidationError();
	}

	private void Login(string email, string password) {
		errorText.Hide();
        canvas.DisplayActivityView();
		userManager.Login(email, password, this, LoginCompletion);
	}

	private void LoginCompletion(RemoteUserManager.LoginResponse response, RemoteObjectManager.Error error, RequestStatus status) {
        canvas.DismissActivityView();
        if (status == RequestStatus.Success) {
            OnLoginWillComplete.Invoke(response);
            onLoginComplete.Invoke(response);
            OnLoginDidComplete.Invoke(response);
        } else if (status == RequestStatus.PreconditionFailed) {
			DisplayConfirmEmail();
		} else if (error != null) {
			emailInput.ActivateInputField();
			errorText.DisplayErrorMessage(error.message);
		}
	}

	private void DisplayConfirmEmail() {
		var confirmEmailPageContent = pulloutMenu.LoadPageData(confirmEmailPageData) as ConfirmEmailPageContent;
		confirmEmailPageContent.emailPasswordRequest = new RemoteUserManager.EmailPasswordRequest {
			email = emailInput.text,
			password = passwordInput.text
		};
	}
}
