/*
 * Signup form that checks its input locally, field by field, and sends an account request only
 * when every check passes, with an activity view shown until the reply. Success replaces the page
 * with the confirm email page and hands it the entered email and password. A server error shows
 * its message and refocuses the email field. The Enter key and the page's action button both route
 * into the same validation path.
 */
using I2.Loc;
using BravoNo;
using BravoNo.Networking;
using BravoNo.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CreateAccountPageContent : PulloutPageContent, IPulloutPageActionHandler {
	/// <summary>
	/// These limits drive both validation and the parameters Awake places into the localized error
	/// text.
	/// </summary>
	public const int USERNAME_MAX_LENGTH = 32;
	public const int PASSWORD_MIN_LENGTH = 8;
	public const int PASSWORD_MAX_LENGTH = 64;

	private RemoteUserManager _userManager;
    public RemoteUserManager userManager {
        get {
			if (_userManager == null) { _userManager = GetComponent<RemoteUserManager>(); }
			return _userManager;
        }
    }

    public InputField emailInput;
	public InputField usernameInput;
	public InputField passwordInput;
	public InputField passwordConfirmInput;
	public Toggle tosToggle;
	public LocalizedStatusText errorText;

	private void Awake() {
		// Fills the placeholders of the localized error messages with the limits, so a length
		// error shows 32, 8 or 64 taken from these constants.
		LocalizationParamsManager paramsManager = errorText.LocalizeParamsComponent();
		paramsManager.SetParameterValue("USER_LENGTH_MAX", USERNAME_MAX_LENGTH.ToString());
		paramsManager.SetParameterValue("PW_LENGTH_MIN", PASSWORD_MIN_LENGTH.ToString());
		paramsManager.SetParameterValue("PW_LENGTH_MAX", PASSWORD_MAX_LENGTH.ToString());
	}

	private void Start() {
		emailInput.ActivateInputField();
	}

    public void OnEnterPressed(KeyCode keyCode) {
        var currentSelection = EventSystem.current.currentSelectedGameObject;
        // Submits when nothing is focused, or when focus is on the confirm field or the terms
        // toggle with terms already accepted. From the confirm field with terms not accepted, it
        // moves focus to the toggle instead. Enter on any other field does nothing.
        if (currentSelection == null ||
            (currentSelection == passwordConfirmInput.gameObject && tosToggle.isOn) ||
            (currentSelection == tosToggle.gameObject && tosToggle.isOn)) {
            ValidateAndCreateAccount();
        } else if (currentSelection == passwordConfirmInput.gameObject && !tosToggle.isOn) {
            tosToggle.Select();
        }
    }

	public void OnTOSClick() {
		Application.OpenURL("https://www.bravono.com/tos");
	}

	public void OnLoginLinkClick() {
		pulloutMenu.LoadPageData(KRPageData.LoginPageData);
	}

    #region IPulloutPageActionHandler
    void IPulloutPageActionHandler.DidClickActionButton() {
        ValidateAndCreateAccount();
    }
    #endregion

    private void ValidateAndCreateAccount() {
		ValidationError validationError = CurrentValidationError();
		if (validationError.errorKey != null) {
			errorText.DisplayErrorMessageKey(validationError.errorKey);
			// The terms error points at a Toggle rather than an InputField, so only input fields
			// get refocused.
			if (validationError.errorComponent.GetType() == typeof(InputField)) {
				(validationError.errorComponent as InputField).ActivateInputField();
			}
		} else {
			CreateAccount(emailInput.text, usernameInput.text, passwordInput.text);
		}
	}

	private ValidationError CurrentValidationError() {
		// Trimmed values are written back into the fields, so later checks and the request use
		// exactly what the user now sees.
		emailInput.text = emailInput.text.Trim();
		usernameInput.text = usernameInput.text.Trim();
		usernameInput.text = usernameInput.text.TrimEmojis();
		if (emailInput.text.IsEmpty()) {
			return new ValidationError("Errors/MISSING_EMAIL", emailInput);
		} else if (!emailInput.text.IsValidEmail()) {
			return new ValidationError("Errors/INVALID_EMAIL", emailInput);
		} else if (usernameInput.text.IsEmpty()) {
			return new ValidationError("Errors/MISSING_USERNAME", usernameInput);
		} else if (usernameInput.text.Length > USERNAME_MAX_LENGTH) {
			return new ValidationError("Errors/LENGTH_USERNAME", usernameInput);
		} else if (passwordInput.text.IsEmpty()) {
			return new ValidationError("Errors/MISSING_PASSWORD", passwordInput);
		} else if (passwordInput.text.Length < PASSWORD_MIN_LENGTH) {
			return new ValidationError("Errors/LENGTH_PASSWORD_MIN", passwordInput);
		} else if (passwordInput.text.Length > PASSWORD_MAX_LENGTH) {
			return new ValidationError("Errors/LENGTH_PASSWORD_MAX", passwordInput);
		} else if (passwordConfirmInput.text.IsEmpty()) {
			return new ValidationError("Errors/CONFIRM_PASSWORD", passwordConfirmInput);
		} else if (!passwordConfirmInput.text.Equals(passwordInput.text)) {
			return new ValidationError("Errors/CONFIRM_PW_MISMATCH", passwordConfirmInput);
		} else if (!tosToggle.isOn) {
			return new ValidationError("Errors/AGREE_TOS", tosToggle);
		}
		// Callers treat a null errorKey as meaning there is no error.
		return new ValidationError();
	}

	private void CreateAccount(string email, string username, string password) {
		errorText.Hide();
		pulloutMenu.DisplayActivityView();
		userManager.CreateAccount(email, username, password, this, CreateAccountCompletion);
	}

	private void CreateAccountCompletion(User user, RemoteObjectManager.Error error, RequestStatus status) {
		pulloutMenu.DismissActivityView();
		if (status == RequestStatus.Success) {
			// Show confirmation email page
			DisplayConfirmEmail();
		} else if (error != null) {
			// Reached only when the request failed with an error object. A failure with a null
			// error just dismisses the activity view.
			emailInput.ActivateInputField();
			errorText.DisplayErrorMessage(error.message);
		}
	}

	private void DisplayConfirmEmail() {
		var confirmEmailPageContent = pulloutMenu.LoadPageData(KRPageData.ConfirmEmailPageData) as ConfirmEmailPageContent;
		confirmEmailPageContent.emailPasswordRequest = new RemoteUserManager.EmailPasswordRequest {
			email = emailInput.text,
			password = passwordInput.text
		};
	}
}
