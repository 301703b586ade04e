/*
 * Shared fixture for the pullout page tests. Before each test it creates the pullout menu from a
 * prefab and loads the page chosen by the subclass, and after each test it destroys the menu.
 * Subclasses drive the page through PressActionButton.
 */
namespace KR2.Tests.Pullout {
    using System;
    using BravoNo.Networking;
    using BravoNo.UI;
    using NUnit.Framework;
    using UnityEngine;
    using UnityEngine.SceneManagement;
    using UnityEngine.TestTools;
    using UnityEngine.UI;

    public class PulloutPageTests {

        protected GameObject _pulloutMenuBase;
        protected PulloutMenu _pulloutMenu;
        protected PulloutPageContent _pageContent;

        /// <summary>
        /// Override me!
        /// </summary>
        protected virtual PulloutPageData pageData {
            get {
                throw new Exception("Define pageData to use");
            }
        }


        [SetUp]
        public void BeforeEach() {
            // Loads the prefab from Resources, creates an instance of it, and keeps the root so
            // teardown can destroy everything in it.
            _pulloutMenuBase = GameObject.Instantiate(Resources.Load<GameObject>("Prefabs/PulloutMenu/PulloutMenuBase"));
            _pulloutMenu = _pulloutMenuBase.GetComponentInChildren<PulloutMenu>();
            // The content returned by LoadPageData is kept for subclasses to downcast.
            _pageContent = _pulloutMenu.LoadPageData(pageData);
        }

        [TearDown]
        public void AfterEach() {
            // DestroyImmediate removes the menu right away, before the next test's setup runs.
            GameObject.DestroyImmediate(_pulloutMenuBase);
        }


        /// <summary>
        /// Calls the button's onClick listeners directly and in the same call, without any
        /// simulated pointer input, so tests can make assertions straight afterwards.
        /// </summary>
        protected void PressActionButton() {
            _pulloutMenu.pulloutPage.actionButton.GetComponent<Button>().onClick.Invoke();
        }
    }
}
