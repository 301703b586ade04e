/*
 * Edit-mode tests for the create-account pullout page. Most tests fill every field with valid
 * values, break exactly one of them, press the action button and expect the error text to show, so
 * each failure points at a single validation rule. The last two tests swap the page's user manager
 * for a mock that succeeds or fails, then check whether the menu moves on to the confirm-email
 * page or stays put with an error. Setup, teardown and the button press come from
 * PulloutPageTests.
 */
namespace KR2.Tests.Pullout {
    using System.Collections;
    using System.Net;
    using BravoNo.Networking;
    using BravoNo.UI;
    using NUnit.Framework;
    using UnityEngine.TestTools;

    public class CreateAccountTests : PulloutPageTests {

        /// <summary>
        /// Tells the base setup which page to load into the pullout menu before each test.
        /// </summary>
        protected override PulloutPageData pageData {
            get {
                return KRPageData.CreateAccountPageData;
            }
        }

        /// <summary>
        /// Downcasts the content the base setup loaded; it is null if the loaded content is not a
        /// CreateAccountPageContent.
        /// </summary>
        private CreateAccountPageContent PageContent {
            get {
                return _pageContent as CreateAccountPageContent;
            }
        }




        /// <summary>
        /// Fills every field with values the tests treat as valid. Each negative test calls this
        /// first and then breaks one field, so only that field can cause the error. The confirm
        /// field copies the password field so the two always match.
        /// </summary>
        private void PopulateAllFields() {
            PageContent.emailInput.text = "derp@mail.example";
            PageContent.usernameInput.text = "derp";
            PageContent.passwordInput.text = "password";
            PageContent.passwordConfirmInput.text = PageContent.passwordInput.text;

            PageContent.tosToggle.isOn = true;
        }

        /////////////////////////////////////////////////
        //  CreateAccount
        /////////////////////////////////////////////////

        [UnityTest]
        public IEnumerator CreatePressed_NothingFilled() {
            // Lets one frame pass before the page is touched.
            yield return null;

            // No fields are filled here, so the error comes from the page's initial empty state.
            PressActionButton();

            Assert.IsTrue(PageContent.errorText.gameObject.activeSelf);
        }


        [UnityTest]
        public IEnumerator CreatePressed_EmailMissing() {
            yield return null;

            PopulateAllFields();
            PageContent.emailInput.text = string.Empty;

            PressActionButton();

            Assert.IsTrue(PageContent.errorText.gameObject.activeSelf);
        }

        [UnityTest]
        public IEnumerator CreatePressed_InvalidEmail() {
            yield return null;

            PopulateAllFields();
            // This address has no at sign, so only the email format can fail.
            PageContent.emailInput.text = "justderp.com";

            PressActionButton();

            Assert.IsTrue(PageContent.errorText.gameObject.activeSelf);
        }

        [UnityTest]
        public IEnumerator CreatePressed_UsernameMissing() {
            yield return null;

            PopulateAllFields();
            PageContent.usernameInput.text = string.Empty;

            PressActionButton();

            Assert.IsTrue(PageContent.errorText.gameObject.activeSelf);
        }

        [UnityTest]
        public IEnumerator CreatePressed_UsernameTooLong() {
            yield return null;

            PopulateAllFields();
            // Clears the valid name first so the loop's appends build the string from nothing.
            PageContent.usernameInput.text = string.Empty;
            // Appending 33 times gives a 33-character name, which the test expects to be rejected
            // as too long.
            for(int i = 0; i < 33; i++) {
                PageContent.usernameInput.text += "a";
            }

            PressActionButton();

            Assert.IsTrue(PageContent.errorText.gameObject.activeSelf);
        }


        [UnityTest]
        public IEnumerator CreatePressed_PasswordMissing() {
            yield return null;

            PopulateAllFields();
            PageContent.passwordInput.text = string.Empty;

            PressActionButton();

            Assert.IsTrue(PageContent.errorText.gameObject.activeSelf);
        }

        [UnityTest]
        public IEnumerator CreatePressed_PasswordTooShort() {
            yield return null;

            PopulateAllFields();
            PageContent.passwordInput.text = string.Empty;
            // Seven appends give a 7-character password.
            for(int i = 0; i < 7; i++) {
                PageContent.passwordInput.text += "a";
            }
            // Copies the short password into the confirm field so a mismatch cannot be what
            // triggers the error.
            PageContent.passwordConfirmInput.text = PageContent.passwordInput.text;

            PressActionButton();

            Assert.IsTrue(PageContent.errorText.gameObject.activeSelf);
        }

        [UnityTest]
        public IEnumerator CreatePressed_PasswordTooLong() {
            yield return null;

            PopulateAllFields();
            PageContent.passwordInput.text = string.Empty;
            // 65 appends give a 65-character password; the confirm field is then copied again for
            // the same reason as in the short-password test.
            for(int i = 0; i < 65; i++) {
                PageContent.passwordInput.text += "a";
            }
            PageContent.passwordConfirmInput.text = PageContent.passwordInput.text;

            PressActionButton();

            Assert.IsTrue(PageContent.errorText.gameObject.activeSelf);
        }

        [UnityTest]
        public IEnumerator CreatePressed_ConfirmPasswordMissing() {
            yield return null;

            PopulateAllFields();
            PageContent.passwordConfirmInput.text = string.Empty;

            PressActionButton();

            Assert.IsTrue(PageContent.errorText.gameObject.activeSelf);
        }

        [UnityTest]
        public IEnumerator CreatePressed_ConfirmPasswordDifferent() {
            yield return null;

            PopulateAllFields();
            // The password field still holds its valid value, so the two fields now differ.
            PageContent.passwordConfirmInput.text = "asdfsfsfwef";

            PressActionButton();

            Assert.IsTrue(PageContent.errorText.gameObject.activeSelf);
        }

        [UnityTest]
        public IEnumerator CreatePressed_TOSNotToggled() {
            yield return null;

            PopulateAllFields();
            PageContent.tosToggle.isOn = false;

            PressActionButton();

            Assert.IsTrue(PageContent.errorText.gameObject.activeSelf);
        }


        [UnityTest]
        public IEnumerator CreateAccount_Success() {
            yield return null;

            // The mock is installed before the button press so that the page's create request
            // reaches it and not the network.
            var mockUserManager = PageContent.userManager.MockSuccess(new User());

            PopulateAllFields();

            PressActionButton();

            // The asserts come straight after the click with no yield, so this test only passes if
            // the mocked reply is handled within the click call.
            Assert.IsTrue(mockUserManager.wasCalled);
            Assert.AreSame(KRPageData.ConfirmEmailPageData, _pulloutMenu.currentPageData);
        }

        [UnityTest]
        public IEnumerator CreateAccount_Fail() {
            yield return null;

            // The failure combines a server error status with a no-internet request status, and
            // only the reaction on the page is checked.
            var mockUserManager = PageContent.userManager.MockFailure("There was derped", HttpStatusCode.InternalServerError, RequestStatus.NoInternet);

            PopulateAllFields();

            PressActionButton();

            Assert.IsTrue(mockUserManager.wasCalled);
            Assert.IsTrue(PageContent.errorText.gameObject.activeSelf);
            // The menu must still show the create-account page, which means a failed request does
            // not navigate anywhere.
            Assert.AreSame(KRPageData.CreateAccountPageData, _pulloutMenu.currentPageData);
        }
    }
}
