/*
 * Drives the login flow of the master level scene with every remote service mocked: the user
 * manager, the PlayFab helper, the user data manager and the campaign manager. Each test fills the
 * login form, presses the action button, waits, and then checks which mocks were called or what
 * the campaign caches hold. Together the tests pin down the chain: site login, then PlayFab login,
 * then an optional user data update, then a campaign request unless the campaign index is already
 * cached.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using KR2.Networking;
using NUnit.Framework;
using PlayFab;
using PlayFab.ClientModels;
using BravoNo;
using BravoNo.Networking;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.TestTools;
using Object = UnityEngine.Object;
using UserManager = RemoteUserManager;
using CampaignManager = RemoteCampaignManager;
using UserDataManager = RemoteUserDataManager;

namespace KR2.Tests.Scenes {

public class MasterLevelSceneTests : ReloadingSceneTests {
  private MasterLevelScene gameplayScene;

  /// <summary>
  /// Null when the pullout page is showing anything other than the login content.
  /// </summary>
  private LoginPageContent loginPageContent =>
      gameplayScene.pulloutMenu.pulloutPage.pageContent as LoginPageContent;

  protected override string sceneName => "MasterLevelScene";

  protected override void OnSceneLoaded(Scene oldScene, Scene newScene) {
    base.OnSceneLoaded(oldScene, newScene);
    gameplayScene = Object.FindObjectOfType<MasterLevelScene>();
  }

  /// <summary>
  /// Clears the static campaign caches so a cache filled in one test, such as the cached-campaign
  /// test, cannot skip the campaign request in the next.
  /// </summary>
  [TearDown]
  public override void AfterEach() {
    base.AfterEach();
    CampaignIndexCache.Clean();
    CampaignProgressCache.Clean();
  }

  /// <summary>
  /// Replaces the static PlayFab helper implementation. The returned PlayFab id matches the one in
  /// PlayFabUserLoginResponse.
  /// </summary>
  private MockPlayFabHelperImplementation MockPlayFabSuccess() {
    var implementation = new MockPlayFabHelperImplementation {
        result = new LoginResult {PlayFabId = PlayFabUserLoginResponse.user.userData.playFabId},
    };
    PlayFabHelper.implementation = implementation;
    return implementation;
  }

  private MockPlayFabHelperImplementation MockPlayFabError() {
    var implementation = new MockPlayFabHelperImplementation {
        error = new PlayFabError()
    };
    PlayFabHelper.implementation = implementation;
    return implementation;
  }

  private RemoteUserManager.LoginResponse DefaultLoginResponse =>
      new RemoteUserManager.LoginResponse { user = _defaultUser };

  /// <summary>
  /// Clones the default user so that setting the PlayFab id leaves _defaultUser, and therefore
  /// DefaultLoginResponse, without one.
  /// </summary>
  private RemoteUserManager.LoginResponse PlayFabUserLoginResponse {
    get {
      var user = _defaultUser.Clone();
      user.userData.playFabId = "abc";
      return new RemoteUserManager.LoginResponse { user = user };
    }
  }

  private readonly User _defaultUser = new User {
      id = "id",
      username = "username",
      email = "email",
  };
  private const float LOGIN_DELAY = 0.1f;

  /// <summary>
  /// Fills the login fields and invokes the action button's click handler directly, so no UI input
  /// events are involved.
  /// </summary>
  private void DoLogin() {
    loginPageContent.emailInput.text = "a@b.c";
    loginPageContent.passwordInput.text = "password123";
    gameplayScene.pulloutMenu.pulloutPage.actionButton.onClick.Invoke();
  }

  [UnityTest]
  public IEnumerator Start_DisplaysPulloutToLoginPage() {
    yield return null;
    Assert.IsTrue(gameplayScene.pulloutMenu.isActiveAndEnabled);
    Assert.AreEqual(KRPageData.LoginPageData, gameplayScene.pulloutMenu.currentPageData);
  }

  /// <summary>
  /// A failed site login is expected to stop the flow before PlayFab is reached.
  /// </summary>
  [UnityTest]
  public IEnumerator Start_LoginFailed_NoPlayFabLogin() {
    yield return null;

    var mockUserManager = loginPageContent.userManager.MockFailure();
    var mockPlayFabHelper = MockPlayFabSuccess();
    DoLogin();
    yield return gameplayScene.InSeconds(LOGIN_DELAY);

    Assert.IsTrue(mockUserManager.wasCalled);
    Assert.IsFalse(mockPlayFabHelper.wasCalled);
  }

  [UnityTest]
  public IEnumerator Start_LoginSuccess_DoesPlayFabLogin() {
    yield return null;

    var mockUserManager = loginPageContent.userManager.MockSuccess(DefaultLoginResponse);
    var mockPlayFabHelper = MockPlayFabSuccess();
    var mockUserDataManager = gameplayScene.userDataManager.MockSuccess(true);
    DoLogin();
    yield return gameplayScene.InSeconds(LOGIN_DELAY);

    Assert.IsTrue(mockUserManager.wasCalled);
    Assert.IsTrue(mockPlayFabHelper.wasCalled);
    Assert.IsTrue(mockUserDataManager.wasCalled);
  }

  /// <summary>
  /// With a PlayFab id already on the user, the user data manager is expected not to be called,
  /// while the PlayFab login still is.
  /// </summary>
  [UnityTest]
  public IEnumerator Start_LoginSuccess_DoesPlayFabLogin_PlayFabIdAlreadySet() {
    yield return null;

    var mockUserManager = loginPageContent.userManager.MockSuccess(PlayFabUserLoginResponse);
    var mockPlayFabHelper = MockPlayFabSuccess();
    var mockUserDataManager = gameplayScene.userDataManager.MockSuccess(true);
    DoLogin();
    yield return gameplayScene.InSeconds(LOGIN_DELAY);

    Assert.IsTrue(mockUserManager.wasCalled);
    Assert.IsTrue(mockPlayFabHelper.wasCalled);
    Assert.IsFalse(mockUserDataManager.wasCalled);
  }

  [UnityTest]
  public IEnumerator Start_PlayFabLoginSuccess_RequestsCampaignData() {
    yield return null;

    loginPageContent.userManager.MockSuccess(DefaultLoginResponse);
    MockPlayFabSuccess();
    gameplayScene.userDataManager.MockSuccess(true);
    var mockCampaignManager =
        gameplayScene.campaignManager.MockSuccess(new CampaignManager.GetCampaignDataResponse());
    DoLogin();
    yield return gameplayScene.InSeconds(LOGIN_DELAY);

    Assert.IsTrue(mockCampaignManager.wasCalled);
  }

  /// <summary>
  /// Even when the PlayFab login fails, the campaign request is still expected to go out.
  /// </summary>
  [UnityTest]
  public IEnumerator Start_PlayFabLoginFailed_RequestsCampaignData() {
    yield return null;

    loginPageContent.userManager.MockSuccess(DefaultLoginResponse);
    MockPlayFabError();
    gameplayScene.userDataManager.MockSuccess(true);
    var mockCampaignManager =
        gameplayScene.campaignManager.MockSuccess(new CampaignManager.GetCampaignDataResponse());
    DoLogin();
    yield return gameplayScene.InSeconds(LOGIN_DELAY);

    Assert.IsTrue(mockCampaignManager.wasCalled);
  }

  [UnityTest]
  public IEnumerator Start_AlreadyHasCampaignCached_DoesNotRequestCampaignData() {
    yield return null;

    CampaignIndexCache.CacheCampaignIndex(StubDataProvider.FullCampaignDataResponse.campaignIndex);
    loginPageContent.userManager.MockSuccess(DefaultLoginResponse);
    MockPlayFabSuccess();
    gameplayScene.userDataManager.MockSuccess(true);
    // The campaign mock is set to fail so that only wasCalled matters; the cached index should
    // prevent any request.
    var mockCampaignManager = gameplayScene.campaignManager.MockFailure();
    DoLogin();
    yield return gameplayScene.InSeconds(LOGIN_DELAY);

    Assert.IsFalse(mockCampaignManager.wasCalled);
  }

  [UnityTest]
  public IEnumerator Start_CachesCampaignData() {
    yield return null;

    loginPageContent.userManager.MockSuccess(DefaultLoginResponse);
    MockPlayFabSuccess();
    gameplayScene.userDataManager.MockSuccess(true);
    var mockCampaignManager =
        gameplayScene.campaignManager.MockSuccess(
            StubDataProvider.FullCampaignDataResponse);
    DoLogin();
    // Waits for the campaign mock instead of a fixed delay. The mock's SendRequest calls the
    // delegate and completion before returning, so the response has been handled by the time the
    // wait ends.
    yield return new WaitUntil(() => mockCampaignManager.wasCalled);

    Assert.AreEqual("level-id", CampaignIndexCache.FirstCampaignLevelId());
    Assert.AreEqual(1, CampaignProgressCache.GetLevelProgress("level-id").goldFoundCount);
    Assert.AreEqual(1, CampaignProgressCache.GetLevelPackProgress("level-pack-id").goldFoundCount);
  }
}

/// <summary>
/// Answers PlayFab logins synchronously with whichever of result or error is set, and records that
/// it was asked.
/// </summary>
internal class MockPlayFabHelperImplementation : IPlayFabHelperImplementation {
  public bool wasCalled;

  public LoginResult result;
  public PlayFabError error;

  public void LoginToPlayFab(UserDataManager userDataManager, string userId,
      UnityAction<LoginResult, PlayFabError> Completion) {
    wasCalled = true;
    Completion.Invoke(result, error);
  }
}
}
