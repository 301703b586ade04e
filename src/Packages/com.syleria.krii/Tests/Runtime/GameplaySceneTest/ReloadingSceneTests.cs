/*
 * Runs the gameplay scene tests with the scene reloaded before every test.
 */
namespace KR2.Tests.Scenes {
public class ReloadingSceneTests : GameplaySceneTests {
  protected override bool reloadSceneBetweenTests => true;
}
}
