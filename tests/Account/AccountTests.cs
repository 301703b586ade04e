using System;
using System.IO;
using BravoNo;
using BravoNo.UI;
using NUnit.Framework;
using UnityEngine;

namespace KR2.Tests
{
	// The account jobs through their pullout pages, against the game server stand-in on a free 127.0.0.1 port.
	public class AccountTests : MenuPageTests
	{
		const string PASSWORD = "password123";

		string _email, _username;

		public override void SetUpScene()
		{
			base.SetUpScene();
			_username = "rabbit-" + Guid.NewGuid().ToString("N").Substring(0, 8);
			_email = _username + "@mail.example";
		}

		#region Helpers

		void PressActionButton() => Click(menu.pulloutPage.actionButton.gameObject);

		/// <summary>
		/// Signs up the test's own account and passes confirm through; only the unconfirmed-account
		/// test sets it to false.
		/// </summary>
		void SignUp(bool confirm = true) => SignUp(_email, _username, PASSWORD, confirm);

		/// <summary>
		/// Returns the login page so a caller can read its errorText after a refused login; the
		/// wait lets the server's answer arrive before any check.
		/// </summary>
		LoginPageContent LogIn(string password)
		{
			var login = LoadPage<LoginPageContent>(KRPageData.LoginPageData);
			login.emailInput.text = _email;
			login.passwordInput.text = password;
			PressActionButton();
			WaitForRequest();
			return login;
		}

		/// <summary>
		/// Asserting that the text is shown first stops a key left in a hidden status text from
		/// passing; the text read is the key itself, such as "Errors/MISSING_EMAIL".
		/// </summary>
		static string ShownKey(LocalizedStatusText statusText)
		{
			Assert.IsTrue(statusText.gameObject.activeSelf, "the status text is shown");
			return statusText.text.text;
		}

		#endregion

		[Test]
		public void CreateAccount_ShowsConfirmEmailPage()
		{
			var page = LoadPage<CreateAccountPageContent>(KRPageData.CreateAccountPageData);
			page.emailInput.text = _email;
			page.usernameInput.text = _username;
			page.passwordInput.text = PASSWORD;
			page.passwordConfirmInput.text = PASSWORD;
			// Setting isOn directly raises the toggle's onValueChanged as a click would, without
			// any pointer event.
			page.tosToggle.isOn = true;
			PressActionButton();
			WaitForRequest();

			Assert.AreEqual(KRPageData.ConfirmEmailPageData, menu.currentPageData);
			CollectionAssert.Contains(server.SentMail(_email), "confirmation");
			Assert.AreEqual(_email, RemoteUserManager.cachedCredential.email);
		}

		[Test]
		public void CreateAccount_InvalidEmail_ShowsError()
		{
			var page = LoadPage<CreateAccountPageContent>(KRPageData.CreateAccountPageData);
			page.emailInput.text = "derp.com";
			// The check runs straight after the press, so the error must be shown without waiting
			// for any server answer.
			PressActionButton();
			Assert.AreEqual("Errors/INVALID_EMAIL", ShownKey(page.errorText));
		}

		[Test]
		public void Login_LogsIn()
		{
			SignUp();
			LogIn(PASSWORD);

			Assert.AreEqual(_email, User.Current.email);
			Assert.IsTrue(User.Current.IsConfirmed);
			Assert.IsTrue(ServerContext.Instance.HasCookie);
			Assert.IsTrue(File.Exists(Path.Combine(dataPath, "user")));
		}

		[Test]
		public void Login_EmptyField_ShowsError()
		{
			var login = LoadPage<LoginPageContent>(KRPageData.LoginPageData);
			login.emailInput.text = "";
			PressActionButton();
			Assert.AreEqual("Errors/MISSING_EMAIL", ShownKey(login.errorText));
		}

		[Test]
		public void Login_InvalidEmail_ShowsError()
		{
			var login = LoadPage<LoginPageContent>(KRPageData.LoginPageData);
			login.emailInput.text = "derp.com";
			login.passwordInput.text = PASSWORD;
			PressActionButton();
			Assert.AreEqual("Errors/INVALID_EMAIL", ShownKey(login.errorText));
		}

		[Test]
		public void Login_WrongPassword_ShowsServerError()
		{
			SignUp();
			var login = LogIn("wrong-password");

			// Any non-empty key passes, so the check does not depend on which error the server
			// sends back.
			Assert.IsFalse(string.IsNullOrEmpty(ShownKey(login.errorText)));
			Assert.IsFalse(User.Current.IsConfirmed);
			Assert.AreEqual(KRPageData.LoginPageData, menu.currentPageData);
		}

		[Test]
		public void Login_UnconfirmedAccount_ShowsConfirmEmailPage_WhichResendsTheMail()
		{
			SignUp(confirm: false);
			LogIn(PASSWORD);
			Assert.AreEqual(KRPageData.ConfirmEmailPageData, menu.currentPageData);
			Assert.IsFalse(User.Current.IsConfirmed);

			var page = (ConfirmEmailPageContent)menu.pulloutPage.pageContent;
			Click(page.resendEmailButton.gameObject);
			WaitForRequest();
			Assert.AreEqual("EMAIL_SUCCESS", ShownKey(page.statusText));
			Assert.IsFalse(page.resendEmailButton.interactable);
			// FindAll keeps only the "confirmation" entries, so other mail to the address does not
			// change the count of two.
			Assert.AreEqual(2, server.SentMail(_email).FindAll(mail => mail == "confirmation").Count);
		}

		[Test]
		public void ResetPassword_SendsMail_ThenBackToLogin()
		{
			SignUp();
			var page = LoadPage<ForgotPasswordPageContent>(Resources.Load<KRPageData>("Pages/forgot_password_page"));
			page.emailInput.text = _email;
			PressActionButton();
			WaitForRequest();
			Assert.AreEqual("EMAIL_SUCCESS", ShownKey(page.statusText));
			CollectionAssert.Contains(server.SentMail(_email), "passwordReset");

			PressActionButton();
			Assert.AreEqual(KRPageData.LoginPageData, menu.currentPageData);
			Assert.AreEqual(_email, ((LoginPageContent)menu.pulloutPage.pageContent).emailInput.text);
		}

		[Test]
		public void ResetPassword_EmptyEmail_ShowsError()
		{
			var page = LoadPage<ForgotPasswordPageContent>(Resources.Load<KRPageData>("Pages/forgot_password_page"));
			PressActionButton();
			Assert.AreEqual("Errors/MISSING_EMAIL", ShownKey(page.statusText));
		}

		[Test]
		public void Logout_ForgetsTheUser_AndGoesHome()
		{
			SignUp();
			LogIn(PASSWORD);
			var settings = LoadPage<SettingsPageContent>(Resources.Load<KRPageData>("Pages/settings_page"));
			Click(settings.logoutButton.gameObject);
			// The user losing confirmation marks the logout as done, and only then are the cookie
			// and the cached credential checked.
			RunUntil(() => !User.Current.IsConfirmed, "the logout");

			Assert.IsFalse(ServerContext.Instance.HasCookie);
			Assert.AreEqual(_email, RemoteUserManager.cachedCredential.email);
			Assert.IsNull(RemoteUserManager.cachedCredential.password);
			RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "MasterLevelScene", "the way home");
		}
	}
}
