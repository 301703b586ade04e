/*
 * Handles account requests: sign-up, login, resending confirmation, password reset and logout.
 * Every successful response passes through SucceedRequest, which copies a Set-Cookie header into
 * ServerContext. The credential of the signed-in user is kept in a static field and persisted to
 * an encrypted file in persistent data. Awake loads that file once, while the field is still null.
 * Sign-up and login first drop the old cookie, HTTP cache and cached credential, then save a new
 * credential on success. Logout rewrites it without a password.
 */
using BravoNo;
using BravoNo.Networking;
using System.IO;
using System.Net;
using Newtonsoft.Json;
using UnityEngine;

public class RemoteUserManager : RemoteObjectManager
{
    #region Classes

    public class EmailPasswordRequest
    {
        /// <summary>
        /// Null email or password is left out of the JSON, so a reset request carries only the
        /// email.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)] public string email;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)] public string password;
    }

    class CreateAccountRequest : EmailPasswordRequest
    {
        /// <summary>
        /// Has no null-skipping attribute, so username is always written, even when null.
        /// </summary>
        public string username;
    }

    class LoginRequest : EmailPasswordRequest
    {
        public UserDevice device;
    }

    public class LoginResponse
    {
        public User user;
    }

    #endregion

    #region Paths

    const string USERS_PATH = "/users";
    const string ASSIGN_ACCOUNT_PATH = USERS_PATH + "/assign";
    const string SIGN_IN_PATH = USERS_PATH + "/login";
    const string CREATE_ACCOUNT_PATH = USERS_PATH + "/signup";
    const string RESEND_CONFIRMATION_PATH = USERS_PATH + "/resendConfirmation";
    const string RESET_PASSWORD_PATH = USERS_PATH + "/forgotPassword";
    const string LOGOUT_PATH = USERS_PATH + "/logout";

    #endregion

    #region Events

    /// <summary>
    /// Static, so listeners are shared by every instance of this manager.
    /// </summary>
    public static UserEvent OnLogin = new UserEvent();
    public static UserEvent OnLogout = new UserEvent();

    #endregion

    #region Static

    /// <summary>
    /// Static, so it is shared across instances and outlives any one manager.
    /// </summary>
    static Credential _cachedCredential;
    public static Credential cachedCredential => _cachedCredential;
    static string CredentialFileName => "/user".AsPersistentDataPath();

    #endregion

    #region MonoBehaviour

    protected override void Awake()
    {
        base.Awake();

        // Only the first Awake with no cached credential reads the file; later instances reuse the
        // loaded value.
        if (cachedCredential == null)
        {
            _cachedCredential = LoadCredential();
        }
    }

    #endregion

    #region API Requests

    /// <summary>
    /// Takes the whole Set-Cookie header as the session cookie, but only when the header is present
    /// and not empty. A null response skips this. The base handling runs after the cookie is
    /// stored.
    /// </summary>
    public override void SucceedRequest<T>(RequestSuccessInfo<T> successInfo, HttpWebResponse response, string responseString)
    {
        if (response != null)
        {
            var setCookieHeader = response.Headers.Get("Set-Cookie");
            if (!setCookieHeader.IsEmpty())
            {
                ServerContext.Instance.cookie = setCookieHeader;
            }
        }
        base.SucceedRequest(successInfo, response, responseString);
    }

    public void CreateAccount(string email, string username, string password, MonoBehaviour requestingComponent, GenericCompletion<User> Completion)
    {
        // Drops the previous session's cookie and cached responses, and forgets the old
        // credential, before signing up.
        ClearCookie();
        _cachedCredential = null;

        var request = POSTRequest(CREATE_ACCOUNT_PATH);
        var accountRequest = new CreateAccountRequest();
        {
            accountRequest.username = username;
            accountRequest.email = email;
            accountRequest.password = password;
        }
        var sendData = accountRequest.ToJSON();
        SendRequest(request, requestingComponent, sendData, (string responseString) =>
        {
            this.Log($"Account created!");
            var user = GenericHelper.FromJSON<User>(responseString);
            // The credential pairs the user returned by the server with the password typed
            // locally, not a value from the response.
            _cachedCredential = SaveCredential(user, password);
            return user;

        }, Completion);
    }

    public void Login(string email, string password, MonoBehaviour requestingComponent, GenericCompletion<LoginResponse> Completion)
    {
        ClearCookie();
        _cachedCredential = null;

        var request = POSTRequest(SIGN_IN_PATH);
        var loginRequest = new LoginRequest();
        {
            loginRequest.email = email;
            loginRequest.password = password;
            loginRequest.device = AppInitializer.Instance.userDevice;
        }
        var sendData = loginRequest.ToJSON();
        SendRequest(request, requestingComponent, sendData, (string responseString) =>
        {
            var loginResponse = GenericHelper.FromJSON<LoginResponse>(responseString);
            // The credential is saved before OnLogin fires, so listeners already see the new
            // cachedCredential.
            _cachedCredential = SaveCredential(loginResponse.user, password);
            OnLogin.Invoke(loginResponse.user);
            return loginResponse;

        }, Completion);
    }

    public void ResendConfirmation(EmailPasswordRequest emailPasswordRequest, MonoBehaviour requestingComponent, GenericCompletion<bool> Completion)
    {
        var request = POSTRequest(RESEND_CONFIRMATION_PATH);
        var sendData = emailPasswordRequest.ToJSON();
        SendRequest(request, requestingComponent, sendData, (string responseString) =>
        {
            // The response body is ignored; any success maps to true.
            return true;

        }, Completion);
    }

    public void ResetPassword(string email, MonoBehaviour requestingComponent, GenericCompletion<bool> Completion)
    {
        this.Log("Requesting password reset...");

        // Clears the cookie and HTTP cache before the reset request, as login and sign-up do.
        ClearCookie();

        var request = POSTRequest(RESET_PASSWORD_PATH);
        var emailPasswordRequest = new EmailPasswordRequest();
        {
            emailPasswordRequest.email = email;
        }
        var sendData = emailPasswordRequest.ToJSON();
        SendRequest(request, requestingComponent, sendData, ResetPasswordRequestSuccess, Completion);
    }

    bool ResetPasswordRequestSuccess(string responseString)
    {
        // Runs as the success parser: it clears the cookie and HTTP cache again, then reports
        // true.
        ClearCookie();
        this.Log("Password reset email sent!");
        return true;
    }

    public void Logout(GenericCompletion<bool> Completion)
    {
        var request = GETRequest(LOGOUT_PATH);
        // A clone is taken before sending, so the callback works on a copy of the user as it was
        // at logout.
        var currentUser = User.Current.Clone();
        // The callback runs its cleanup without checking success, so a failed logout still clears
        // the local state.
        SendRequest(request, Completion: delegate(bool success, Error error, RequestStatus status)
        {
            DeleteCredential();
            // Deletes the file, then writes a new credential with a null password, which keeps
            // username, email and admin flag on disk without a password.
            _cachedCredential = SaveCredential(currentUser, null);
            OnLogout.Invoke(currentUser);
            // Completion is optional; the success, error and status values are forwarded unchanged
            // after OnLogout.
            Completion?.Invoke(success, error, status);
        });
    }

    #endregion

    #region Credentials

    static void DeleteCredential()
    {
        // Removes the credential file if present, and clears the cookie and HTTP cache either way.
        var filePath = CredentialFileName;
        if (File.Exists(filePath))
        {
            BravoNo.FileManager.DeleteFile(filePath);
        }
        ClearCookie();
    }

    static void ClearCookie()
    {
        // Clears both the cookie in ServerContext and the HTTP response cache.
        ServerContext.Instance.ClearCookie();
        HttpCache.Instance.ClearCache();
    }

    static Credential SaveCredential(User user, string password)
    {
        // Returns the new credential even if writing the file fails; only a successful save is
        // logged.
        var credential = new Credential(user.username, user.email, password, user.isAdmin);
        if (BravoNo.FileManager.SaveObjectToEncryptedFile(credential, CredentialFileName))
        {
            BravoNo.Logger.Log(typeof(RemoteUserManager), $"Saved credential to: {CredentialFileName.ShortenPersistentDataPath()}");
        }
        return credential;
    }

    static Credential LoadCredential()
    {
        // Returns null when no file exists; otherwise returns whatever the encrypted load
        // produced.
        var credentialExists = File.Exists(CredentialFileName);
        if (credentialExists)
        {
            Credential credential = null;
            BravoNo.FileManager.LoadObjectFromEncryptedFile(CredentialFileName, out credential);
            return credential;
        }
        return null;
    }

    #endregion
}
