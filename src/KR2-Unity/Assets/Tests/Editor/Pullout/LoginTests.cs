/*
 * Edit-mode tests for the login pullout page, built on PulloutPageTests. Validation tests fill
 * both fields, clear or corrupt one of them, press the action button and expect the error text to
 * show. The request tests swap in a mock user manager and count how often one listener fires when
 * it is attached to three completion events: two static events and one instance event. A success
 * should fire all three and leave no error. A precondition failure should fire none and move to
 * the confirm-email page, and any other failure should fire none and show the error.
 */
namespace KR2.Tests.Pullout {
    using System.Collections;
    using System.Net;
    using BravoNo.Networking;
    using BravoNo.UI;
    using UnityEngine.Events;
    using NUnit.Framework;
    using UnityEngine.TestTools;

    public class LoginTests : PulloutPageTests {

        /// <summary>
        /// Selects the login page for the base setup to load.
        /// </summary>
        protected override PulloutPageData pageData {
            get {
                return KRPageData.LoginPageData;
            }
        }

        /// <summary>
        /// Null if the loaded content is not a LoginPageContent.
        /// </summary>
        private LoginPageContent PageContent {
            get {
                return _pageContent as LoginPageContent;
            }
        }



        /// <summary>
        /// Both values are valid, so a test that changes one field can fail only on that field.
        /// </summary>
        void PopulateAllFields() {

            PageContent.emailInput.text = "derp@mail.example";
            PageContent.passwordInput.text = "password";

        }

        /////////////////////////////////////////////////
        //  Login
        /////////////////////////////////////////////////

        [UnityTest]
        public IEnumerator LoginPressed_NothingFilled() {
            // Lets one frame pass before the page is touched.
            yield return null;

            PressActionButton();

            Assert.IsTrue(PageContent.errorText.gameObject.activeSelf);
        }

        [UnityTest]
        public IEnumerator LoginPressed_EmailMissing() {
            yield return null;

            PopulateAllFields();
            PageContent.emailInput.text = string.Empty;

            PressActionButton();

            Assert.IsTrue(PageContent.errorText.gameObject.activeSelf);
        }

        [UnityTest]
        public IEnumerator LoginPressed_InvalidEmail() {
            yield return null;

            PopulateAllFields();
            // There is no at sign, so the email format check is what the test exercises.
            PageContent.emailInput.text = "derp.com";

            PressActionButton();

            Assert.IsTrue(PageContent.errorText.gameObject.activeSelf);
        }

        [UnityTest]
        public IEnumerator LoginPressed_PasswordMissing() {
            yield return null;

            PopulateAllFields();
            PageContent.passwordInput.text = string.Empty;

            PressActionButton();

            Assert.IsTrue(PageContent.errorText.gameObject.activeSelf);
        }


        [UnityTest]
        public IEnumerator LoginPressed_Success() {
            yield return null;

            // The mocked reply carries a user object, so the page can finish a login.
            var mockUserManager = PageContent.userManager.MockSuccess(new RemoteUserManager.LoginResponse{
                user = new User()
            });

            var callbackCount = 0;
            // A single delegate is attached to all three events, so the final count of 3 shows
            // that each event fired exactly once.
            UnityAction<RemoteUserManager.LoginResponse> delegateMethod = delegate { callbackCount++; };

            // OnLoginWillComplete and OnLoginDidComplete are reached through the type, while
            // onLoginComplete belongs to this page instance.
            LoginPageContent.OnLoginWillComplete.AddListener(delegateMethod);
            PageContent.onLoginComplete.AddListener(delegateMethod);
            LoginPageContent.OnLoginDidComplete.AddListener(delegateMethod);

            PopulateAllFields();

            PressActionButton();

            Assert.AreEqual(3, callbackCount);
            Assert.IsTrue(mockUserManager.wasCalled);
            Assert.IsFalse(PageContent.errorText.gameObject.activeSelf);

            // The static events outlive the page, which teardown destroys, so their listeners are
            // removed here to keep them from adding to the counts of later tests.
            LoginPageContent.OnLoginWillComplete.RemoveListener(delegateMethod);
            LoginPageContent.OnLoginDidComplete.RemoveListener(delegateMethod);
        }

        [UnityTest]
        public IEnumerator LoginPressed_PreconditionFailed() {
            yield return null;

            // PreconditionFailed is given both as the HTTP status and as the request status.
            var mockUserManager = PageContent.userManager.MockFailure("derp", HttpStatusCode.PreconditionFailed, RequestStatus.PreconditionFailed);

            var callbackCount = 0;
            UnityAction<RemoteUserManager.LoginResponse> delegateMethod = delegate { callbackCount++; };

            LoginPageContent.OnLoginWillComplete.AddListener(delegateMethod);
            PageContent.onLoginComplete.AddListener(delegateMethod);
            LoginPageContent.OnLoginDidComplete.AddListener(delegateMethod);

            PopulateAllFields();

            PressActionButton();

            // A count of zero means none of the three completion events fire when the server
            // rejects the precondition.
            Assert.AreEqual(0, callbackCount);
            Assert.IsTrue(mockUserManager.wasCalled);
            // Instead of an error, this failure sends the user to the confirm-email page.
            Assert.AreSame(KRPageData.ConfirmEmailPageData, _pulloutMenu.currentPageData);

            LoginPageContent.OnLoginWillComplete.RemoveListener(delegateMethod);
            LoginPageContent.OnLoginDidComplete.RemoveListener(delegateMethod);

        }

        [UnityTest]
        public IEnumerator LoginPressed_Fail() {
            yield return null;

            var mockUserManager = PageContent.userManager.MockFailure("derp", HttpStatusCode.InternalServerError, RequestStatus.NoInternet);

            var callbackCount = 0;
            UnityAction<RemoteUserManager.LoginResponse> delegateMethod = delegate { callbackCount++; };

            LoginPageContent.OnLoginWillComplete.AddListener(delegateMethod);
            PageContent.onLoginComplete.AddListener(delegateMethod);
            LoginPageContent.OnLoginDidComplete.AddListener(delegateMethod);

            PopulateAllFields();

            PressActionButton();

            // No completion event fires on a general failure either.
            Assert.AreEqual(0, callbackCount);
            Assert.IsTrue(mockUserManager.wasCalled);

            Assert.IsTrue(PageContent.errorText.gameObject.activeSelf);

            LoginPageContent.OnLoginWillComplete.RemoveListener(delegateMethod);
            LoginPageContent.OnLoginDidComplete.RemoveListener(delegateMethod);
        }
    }
}
