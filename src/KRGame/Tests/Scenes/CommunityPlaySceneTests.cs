/*
 * Exercises the community play scene's buttons, hint, skip, win-modal and menu flows against a
 * live instance of the scene. After each scene load, OnSceneLoaded caches the scene's
 * CommunityPlayScene component. BeforeEach then rebuilds a one-tile level with hasHint set, empty
 * user level data and a one-input replay. Most tests call LoadLevel, yield a frame, install mocks
 * on the scene's remote managers, press a named button and yield again so the handlers run. They
 * then assert on the gameplay manager's state, the displayed modal, the pullout menu or the mocks'
 * recorded calls. Mocks are always installed after LoadLevel and before the press they are meant
 * to answer.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.TestTools;
using UnityEngine.UI;
using NUnit.Framework;
using BravoNo;
using BravoNo.UI;
using BravoNo.Networking;

namespace KR2.Tests.Scenes {
    /// <summary>
    /// Each test assumes gameplayScene points at the scene loaded for that test; the [Test] methods
    /// run without yielding and use it straight away.
    /// </summary>
    public class CommunityPlaySceneTests : ReloadingSceneTests {
    
        /// <summary>
        /// Reassigned on every scene load, so no test holds a component from a scene that an
        /// earlier test used.
        /// </summary>
        CommunityPlayScene gameplayScene;
        /// <summary>
        /// The level, userLevelData and replay fixtures are rebuilt in BeforeEach, so edits such as
        /// goldFoundMask or hintUsedAt in one test never reach another.
        /// </summary>
        Level level;
        UserLevelData userLevelData;
        Replay replay;

        protected override string sceneName => "CommunityPlayScene";

        protected override void OnSceneLoaded(Scene oldScene, Scene newScene) {
            base.OnSceneLoaded(oldScene, newScene);
            // FindObjectOfType returns null when the scene has no CommunityPlayScene, and every
            // test would then fail with a null reference.
            gameplayScene = UnityEngine.Object.FindObjectOfType<CommunityPlayScene>();
        }

        public override void BeforeEach() {
            base.BeforeEach();
        
            Tile tile = StubTileConstructor.RabbitTile(new Coordinate(0, 0));
            level = StubLevelConstructor.LevelWithTile(tile);
            // The hint tests depend on this flag; without it, the hint criteria and button paths
            // would not be reached with a hint-enabled level.
            level.hasHint = true;
            userLevelData = new UserLevelData();
            replay = DefaultReplay();
        }

        /// <summary>
        /// A single input is enough to give the hint tests a non-empty replay whose ToJSON output
        /// can be compared after a round trip.
        /// </summary>
        Replay DefaultReplay() =>
            new Replay { inputs = new List<Replay.Input> { new Replay.Input(Direction.East, 10, 0) } };

        [UnityTest]
        public IEnumerator PressRestart() {
            // Yielding one frame first lets the freshly loaded scene finish its own startup before
            // LoadLevel runs.
            yield return null;
            gameplayScene.LoadLevel(level, userLevelData);
            // Keeps the reference so AreNotSame can prove that restart installs a new GameState
            // object rather than resetting the old one in place.
            GameState originalGameState = gameplayScene.gameplayManager.gameState;
            yield return null;
            PressButton("RestartButton");
            yield return null;
            // Waits for a physics step as well as a frame, so restart work tied to fixed updates
            // has run before the asserts.
            yield return new WaitForFixedUpdate();
            Assert.AreNotSame(originalGameState, gameplayScene.gameplayManager.gameState);
            // After a restart, the replay module must be recording again.
            Assert.IsTrue(gameplayScene.gameplayManager.replayModule.IsRecording);
        }

        [UnityTest]
        public IEnumerator ESC_ButtonHookedUp() {
            yield return null;
            OnKeyDownActions actions = gameplayScene.GetComponent<OnKeyDownActions>();

            bool found = false;
            // Every entry is checked, so each Escape binding must point at EscPressed, and found
            // only requires that at least one Escape entry exists.
            foreach(OnKeyDownActions.Entry entry in actions.keyDownActionEntries) {
                if(entry.keyCodes.ToList().Contains(KeyCode.Escape)) {
                    found = true;
                    // GetPersistentTarget and GetPersistentMethodName only see listeners
                    // serialized on the UnityEvent, so a listener added at runtime with
                    // AddListener would not satisfy this check.
                    Assert.AreEqual(gameplayScene, entry.onKeyDown.GetPersistentTarget(0));
                    Assert.AreEqual("EscPressed", entry.onKeyDown.GetPersistentMethodName(0));
                }
            }
            Assert.IsTrue(found);
        }

        [Test]
        public void ShouldDisplayHintNotification_PlayingHint() {
            gameplayScene.LoadLevel(level, userLevelData);
            // Even an empty replay counts as playing, and that alone suppresses the hint
            // notification.
            gameplayScene.gameplayManager.replayModule.BeginPlaying(new Replay());
            Assert.IsFalse(gameplayScene.ShouldDisplayHintNotification());
        }

        [Test]
        public void ShouldDisplayHintNotification_HasFound3Gold() {
            // 0x7 sets the mask's three lowest bits, which is enough to suppress the notification.
            userLevelData.goldFoundMask = 0x7;
            gameplayScene.LoadLevel(level, userLevelData);
            Assert.IsFalse(gameplayScene.ShouldDisplayHintNotification());
        }

        [Test]
        public void ShouldDisplayHintNotification_HintAlreadyUsed() {
            userLevelData.hintUsedAt = DateTime.UtcNow;
            gameplayScene.LoadLevel(level, userLevelData);
            Assert.IsFalse(gameplayScene.ShouldDisplayHintNotification());
        }

        [Test]
        public void ShouldDisplayHintNotification_NotEnoughAttempts() {
            gameplayScene.LoadLevel(level, userLevelData);
            // Taken together with the CriteriaMet test, 1 attempt is too few and 5 is enough, so
            // the required count lies somewhere from 2 to 5.
            gameplayScene.gameplayManager.gameState.roundResult.attempt = 1;
            Assert.IsFalse(gameplayScene.ShouldDisplayHintNotification());
        }

        [Test]
        public void ShouldDisplayHintNotification_CriteriaMet() {
            gameplayScene.LoadLevel(level, userLevelData);
            gameplayScene.gameplayManager.gameState.roundResult.attempt = 5;
            Assert.IsTrue(gameplayScene.ShouldDisplayHintNotification());
        }

        [UnityTest]
        public IEnumerator PressHint_HintsAvailable_DisplaysUseHintModal() {
            gameplayScene.LoadLevel(level, userLevelData);
            yield return null;
            // The mock answers the inventory request that the hint button triggers, so it must be
            // in place before PressButton.
            gameplayScene.inventoryManager.MockSuccess(new Inventory { hintsRemaining = 1 });
            PressButton("HintButton");
            yield return null;
            // hintsRemaining stays at 1, which shows that opening the use-hint modal does not
            // spend a hint.
            Assert.AreEqual(1, User.Current.userData.inventory.hintsRemaining);
            Assert.IsTrue(ModalDisplayer.SceneInstance.IsDisplayingModal);
            Assert.AreEqual("UseHintModal", ModalDisplayer.SceneInstance.displayedModal.name);
        }

        [UnityTest]
        public IEnumerator PressHint_NoHintsAvailable_DisplaysPullout() {
            gameplayScene.LoadLevel(level, userLevelData);
            yield return null;
            gameplayScene.inventoryManager.MockSuccess(new Inventory { hintsRemaining = 0 });
            PressButton("HintButton");
            yield return null;
            Assert.IsTrue(gameplayScene.pulloutMenu.enabled);
            // With no hints left, the pullout opens on the hint store page instead of showing a
            // modal.
            Assert.AreEqual(KRPageData.HintStorePageData, gameplayScene.pulloutMenu.initialPageData);
        }

        [UnityTest]
        public IEnumerator PressHint_InventoryRequestFailure_DisplaysError() {
            gameplayScene.LoadLevel(level, userLevelData);
            yield return null;
            string errorMessage = "Mock failure";
            gameplayScene.inventoryManager.MockFailure(errorMessage);
            PressButton("HintButton");
            yield return null;
            // The comparison ignores case, so only the message text has to match the mocked error.
            Assert.AreEqual(errorMessage.ToLower(), gameplayScene.notificationPanel.text.text.ToLower());
        }

        [UnityTest]
        public IEnumerator PressHint_AlreadyUsedHint_RequestsHintImmediately() {
            // The inventory is set directly because, once a hint has been used, the press goes
            // straight to the hint request; the mock below supplies the hint's replay instead of
            // an inventory.
            User.Current.userData.inventory = new Inventory { hintsRemaining = 1 };
            userLevelData.hintUsedAt = DateTime.UtcNow;
            gameplayScene.LoadLevel(level, userLevelData);
            yield return null;
            UserLevelReplay returnedReplay = new UserLevelReplay { jsonReplay = replay.ToJSON() };
            gameplayScene.inventoryManager.MockSuccess(returnedReplay);
            PressButton("HintButton");
            yield return null;
            Assert.AreEqual(1, User.Current.userData.inventory.hintsRemaining);
            // The replay loaded into the replay module must serialize back to exactly the JSON
            // that the mocked request returned.
            Assert.AreEqual(returnedReplay.jsonReplay, gameplayScene.gameplayManager.replayModule.replay.ToJSON());
            Assert.IsTrue(gameplayScene.gameplayManager.gameState.roundResult.hintUsed);
        }

        [UnityTest]
        public IEnumerator PressHint_AlreadyUsedHint_HintRequestFailure() {
            User.Current.userData.inventory = new Inventory { hintsRemaining = 1 };
            userLevelData.hintUsedAt = DateTime.UtcNow;
            gameplayScene.LoadLevel(level, userLevelData);
            yield return null;
            string errorMessage = "Mock Failure";
            gameplayScene.inventoryManager.MockFailure(errorMessage);
            PressButton("HintButton");
            yield return null;
            Assert.AreEqual(1, User.Current.userData.inventory.hintsRemaining);
            // On a failed hint request the game is left unpaused, the round is not marked as
            // hint-used, and the error text is shown.
            Assert.IsFalse(gameplayScene.gameplayManager.isPaused);
            Assert.IsFalse(gameplayScene.gameplayManager.gameState.roundResult.hintUsed);
            Assert.AreEqual(errorMessage.ToLower(), gameplayScene.notificationPanel.text.text.ToLower());
        }

        [UnityTest]
        public IEnumerator PressHint_PreviouslyFetchedHint_UsesHintImmediately() {
            User.Current.userData.inventory = new Inventory { hintsRemaining = 1 };
            // A hint fetched earlier is set before LoadLevel and no mock is installed, so the
            // press must use the hint without any remote request and without spending inventory.
            gameplayScene.fetchedHint = new UserLevelReplay(replay, RoundResult.EndResult.Win, 3);
            gameplayScene.LoadLevel(level, userLevelData);
            yield return null;
            PressButton("HintButton");
            yield return null;
            Assert.AreEqual(1, User.Current.userData.inventory.hintsRemaining);
            Assert.IsTrue(gameplayScene.gameplayManager.gameState.roundResult.hintUsed);
        }

        [UnityTest]
        public IEnumerator PressSkip_DoesSkip() {
            DateTime originalSkippedAt = DateTime.UtcNow;
            userLevelData.skippedAt = originalSkippedAt;
            gameplayScene.LoadLevel(level, userLevelData);
            yield return null;
            // The mock reference is kept so the test can check that skipping sent the user level
            // data.
            MockRemoteObjectManagerImplementation<UserLevelData> mockUserLevelDataManager = gameplayScene.userLevelDataManager.MockSuccess(userLevelData);
            PressButton("SkipButton");
            yield return null;
            Assert.AreEqual(RoundResult.EndResult.Skip, gameplayScene.gameplayManager.gameState.roundResult.endResult);
            Assert.IsTrue(mockUserLevelDataManager.wasCalled);
        }

        [UnityTest]
        public IEnumerator OnRoundWon_DisplaysWinMenu() {
            yield return null;
            gameplayScene.LoadLevel(level, userLevelData);
            yield return null;
            gameplayScene.userLevelDataManager.MockSuccess(userLevelData);
            gameplayScene.OnRoundWon();
            // The win modal is expected to appear within 1.5 seconds of OnRoundWon.
            yield return new WaitForSeconds(1.5f);
            Assert.IsTrue(ModalDisplayer.SceneInstance.IsDisplayingModal);
            Assert.IsNotNull(UnityEngine.Object.FindObjectOfType<WinLevelModal>());
        }

        [UnityTest]
        public IEnumerator PressRetry_SubmitsRatingData() {
            yield return null;
            gameplayScene.LoadLevel(level, userLevelData);
            yield return null;
            Modal modal = gameplayScene.DisplayWinLevelModal();
            yield return null;
            // A rating of 1 must be written to userLevelData and sent under the "rating" key when
            // the modal is closed.
            UnityEngine.Object.FindObjectOfType<WinLevelModal>().SetRating(1);
            MockRemoteObjectManagerImplementation<UserLevelData> mockUserLevelDataManager = gameplayScene.userLevelDataManager.MockSuccess(gameplayScene.userLevelData);
            PressButton("CloseButton", modal.gameObject);
            yield return null;
            Assert.IsTrue(mockUserLevelDataManager.wasCalled);
            Assert.IsTrue(mockUserLevelDataManager.sendData.Contains("rating"));
            Assert.AreEqual(gameplayScene.userLevelData.rating, 1);
        }

        [UnityTest]
        public IEnumerator PressRetry_SubmitsBuilderTipData() {
            yield return null;
            gameplayScene.LoadLevel(level, userLevelData);
            yield return null;
            Modal modal = gameplayScene.DisplayWinLevelModal();
            yield return null;
            // Turning on TipToggle1 must produce builderTip 1 and send it under the "builderTip"
            // key.
            UnityEngine.Object.FindObjectOfType<WinLevelModal>().transform.FindRecursive("TipToggle1").GetComponent<Toggle>().isOn = true;
            MockRemoteObjectManagerImplementation<UserLevelData> mockUserLevelDataManager = gameplayScene.userLevelDataManager.MockSuccess(gameplayScene.userLevelData);
            PressButton("CloseButton", modal.gameObject);
            yield return null;
            Assert.IsTrue(mockUserLevelDataManager.wasCalled);
            Assert.IsTrue(mockUserLevelDataManager.sendData.Contains("builderTip"));
            Assert.AreEqual(gameplayScene.userLevelData.builderTip, 1);
        }

        [UnityTest]
        public IEnumerator PressRetry_AlreadyTipped_DoesNotSubmitBuilderTipData() {
            yield return null;
            userLevelData.builderTip = 1;
            gameplayScene.LoadLevel(level, userLevelData);
            yield return null;
            Modal modal = gameplayScene.DisplayWinLevelModal();
            yield return null;
            // With builderTip already set, all three tip toggles are disabled and closing the
            // modal sends nothing at all; wasCalled stays false.
            Assert.IsFalse(UnityEngine.Object.FindObjectOfType<WinLevelModal>().transform.FindRecursive("TipToggle1").GetComponent<Toggle>().interactable);
            Assert.IsFalse(UnityEngine.Object.FindObjectOfType<WinLevelModal>().transform.FindRecursive("TipToggle3").GetComponent<Toggle>().interactable);
            Assert.IsFalse(UnityEngine.Object.FindObjectOfType<WinLevelModal>().transform.FindRecursive("TipToggle5").GetComponent<Toggle>().interactable);
            MockRemoteObjectManagerImplementation<UserLevelData> mockUserLevelDataManager = gameplayScene.userLevelDataManager.MockSuccess(gameplayScene.userLevelData);
            PressButton("CloseButton", modal.gameObject);
            yield return null;
            Assert.IsFalse(mockUserLevelDataManager.wasCalled);
            Assert.AreEqual(gameplayScene.userLevelData.builderTip, 1);
        }

        [UnityTest]
        public IEnumerator PressRetry_ResetsEnvironment() {
            yield return null;
            gameplayScene.LoadLevel(level, userLevelData);
            GameState originalGameState = gameplayScene.gameplayManager.gameState;
            yield return null;
            Modal modal = gameplayScene.DisplayWinLevelModal();
            yield return null;
            gameplayScene.userLevelDataManager.MockSuccess(new UserLevelData());
            // CloseButton doubles as retry, so closing the win modal must also replace the
            // GameState object.
            PressButton("CloseButton", modal.gameObject);
            yield return null;
            Assert.AreNotSame(originalGameState, gameplayScene.gameplayManager.gameState);
        }

        [UnityTest]
        public IEnumerator PressNext_SubmitsRatingData() {
            yield return null;
            gameplayScene.LoadLevel(level, userLevelData);
            yield return null;
            Modal modal = gameplayScene.DisplayWinLevelModal();
            yield return null;
            UnityEngine.Object.FindObjectOfType<WinLevelModal>().SetRating(1);
            MockRemoteObjectManagerImplementation<UserLevelData> mockUserLevelDataManager = gameplayScene.userLevelDataManager.MockSuccess(gameplayScene.userLevelData);
            PressButton("ActionButton", modal.gameObject);
            yield return null;
            Assert.IsTrue(mockUserLevelDataManager.wasCalled);
            Assert.IsTrue(mockUserLevelDataManager.sendData.Contains("rating"));
            Assert.AreEqual(gameplayScene.userLevelData.rating, 1);
        }

        [UnityTest]
        public IEnumerator PressNext_LoadsNextLevel() {
            yield return null;
            gameplayScene.LoadLevel(level, userLevelData);
            yield return null;
            Modal modal = gameplayScene.DisplayWinLevelModal();
            yield return null;
            // The mocked failure means this test only shows that the next-level request was made,
            // not that a level finished loading.
            MockRemoteObjectManagerImplementation<bool> mockLevelManager = gameplayScene.levelManager.MockFailure("Mock failure");
            PressButton("ActionButton", modal.gameObject);
            yield return null;
            Assert.IsTrue(mockLevelManager.wasCalled);
        }

        [UnityTest]
        public IEnumerator PressHome_GoesToLobbyScene() {
            yield return null;
            gameplayScene.LoadLevel(level, userLevelData);
            yield return null;
            Modal modal = gameplayScene.DisplayWinLevelModal();
            yield return null;
            PressButton("HomeButton", modal.gameObject);
            // AssertSceneLoad waits up to 10 seconds for MasterLevelScene to load.
            yield return AssertSceneLoad("MasterLevelScene", 10.0f);
            // The NetworkManager found in the newly loaded scene is destroyed, so the next test
            // starts without it.
            UnityEngine.Object.Destroy(UnityEngine.Object.FindObjectOfType<NetworkManager>());
            yield return null;
        }

        [UnityTest]
        public IEnumerator PressMenu_DisplaysMenu() {
            yield return null;
            gameplayScene.LoadLevel(level, userLevelData);
            yield return null;
            PressButton("MenuButton");
            yield return null;
            Assert.IsTrue(gameplayScene.pulloutMenu.gameObject.activeSelf);
            // One frame after the press, the menu object is active and still in its show
            // animation.
            Assert.AreEqual(PulloutMenuScene.DisplayState.AnimatingShown, gameplayScene.pulloutMenuDisplayState);
        }

        [UnityTest]
        public IEnumerator PressESC_DisplaysMenu() {
            yield return null;
            gameplayScene.LoadLevel(level, userLevelData);
            yield return null;
            // No frame is yielded after EscPressed, so the menu must be activated and set to
            // AnimatingShown synchronously.
            gameplayScene.EscPressed();
            Assert.IsTrue(gameplayScene.pulloutMenu.gameObject.activeSelf);
            Assert.AreEqual(PulloutMenuScene.DisplayState.AnimatingShown, gameplayScene.pulloutMenuDisplayState);
        }

        [UnityTest]
        public IEnumerator DisplayMenu_PausesGame() {
            yield return null;
            gameplayScene.LoadLevel(level, userLevelData);
            yield return null;
            gameplayScene.DisplayPulloutMenu();
            yield return null;
            // Showing the pullout menu must pause gameplay by the next frame.
            Assert.IsTrue(gameplayScene.gameplayManager.isPaused);
        }
    }
}
