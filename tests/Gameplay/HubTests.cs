/*
 * Tests the hub level's holes against the test server. OpenHub opens the hub scene, connects,
 * waits for the pullout menu to show, dismisses it and waits for spawning, in that order. Without
 * it the rabbit can't be swiped. The rabbit starts on tile (3, 1), and a swipe north takes it into
 * the community hole on (3, 2). A swipe south from the start goes to the create-level hole.
 * Whether a hole leads on depends on being signed in and on what the server holds.
 */
using System.Collections;
using BravoNo;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.TestTools;
using Object = UnityEngine.Object;

namespace KR2.Tests
{
    // The hub level (Data/master_level): the rabbit walks into the holes that lead to the game's parts.
    public class HubTests : PlaySceneFixture
    {
        MasterLevelScene _hub;

        [SetUp]
        public void StartHubServer()
        {
            StartServer();
        }

        IEnumerator OpenHub()
        {
            _hub = OpenScene<MasterLevelScene>();
            server.Connect();
            // The menu first has to reach Shown; only then is it dismissed and awaited as Hidden.
            yield return Until(() => _hub.pulloutMenuDisplayState == PulloutMenuScene.DisplayState.Shown);
            _hub.DismissPulloutMenu();
            yield return Until(() => _hub.pulloutMenuDisplayState == PulloutMenuScene.DisplayState.Hidden);
            yield return UntilSpawned();
        }

        IEnumerator WalkNorthIntoTheCommunityHole()
        {
            yield return Swipe(_hub.gameplayManager, Direction.North);
            // The rabbit counts as in the community hole once it lands on ground-3-2.
            yield return Until(() => RabbitComponent.localPlayerEntity.CurrentLandingEntity()?.tileObject.id == "ground-3-2", 3);
        }

        [UnityTest]
        public IEnumerator Hub_HasItsHolesAndTheRabbit()
        {
            yield return OpenHub();
            foreach (var id in new[] { "hole-tutorial", "hole-community", "hole-spectate", "hole-create-level" })
            {
                Assert.IsNotNull(_hub.gameplayManager.environment.EntityWithObjectId(id).GetComponent<Hole>(), id);
            }
            // Tile (3, 1), centred at (3.5, 1.5).
            Assert.AreEqual(new Vector2(3.5f, 1.5f), RabbitComponent.localPlayerEntity.WorldCenter());
        }

        [UnityTest]
        public IEnumerator Hole_NotSignedIn_OpensThePulloutAndTurnsTheRabbitBack()
        {
            yield return OpenHub();
            yield return WalkNorthIntoTheCommunityHole();
            yield return Until(() => _hub.pulloutMenuDisplayState == PulloutMenuScene.DisplayState.Shown);
            // The hole pauses gameplay while the pullout is shown.
            Assert.IsTrue(_hub.gameplayManager.isPaused);
            // Once the menu is closed, the rabbit steps back out of the hole.
            _hub.DismissPulloutMenu();
            // After the menu closes, the rabbit has to be back on ground-3-1, one tile south of
            // the hole.
            yield return Until(() => RabbitComponent.localPlayerEntity.CurrentLandingEntity()?.tileObject.id == "ground-3-1", 3);
        }

        [UnityTest]
        public IEnumerator CommunityHole_SignedIn_PlaysACommunityLevel()
        {
            var level = LevelWith(4, GroundTile(0, 0, "rabbit"), GroundTile(1, 0, "cage_lock_metal"));
            level.Theme_ = Level.Theme.Snow;
            // Publishing returns the level with its server id; the community scene should play
            // this one, as it is the only level published.
            level = new ServerAccount(server, "builder").Publish(level);
            new ServerAccount(server, "player");
            yield return OpenHub();
            yield return SignIn("player");
            yield return WalkNorthIntoTheCommunityHole();
            yield return Until(() => Object.FindObjectOfType<CommunityPlayScene>()?.level != null, 10);
            Assert.AreEqual(level.id, Object.FindObjectOfType<CommunityPlayScene>().level.id);
            // The hub scene must be gone once the community scene has a level.
            Assert.IsNull(Object.FindObjectOfType<MasterLevelScene>());
        }

        [UnityTest]
        public IEnumerator CommunityHole_NoLevelsYet_TheHubSaysSo()
        {
            new ServerAccount(server, "player");
            yield return OpenHub();
            yield return SignIn("player");
            yield return WalkNorthIntoTheCommunityHole();
            // No level was published, so the hole shows the hub's notification text instead of
            // leaving the hub.
            yield return Until(() => _hub.notificationPanel.text.text == "THERE ARE NO COMMUNITY LEVELS TO PLAY YET", 5);
            Assert.IsTrue(_hub.notificationPanel.isActiveAndEnabled, "the hub's own panel, on screen");
        }

        [UnityTest]
        public IEnumerator CreateLevelHole_SignedIn_OpensANewTemplateLevelInTheBuilder()
        {
            new ServerAccount(server, "builder");
            yield return OpenHub();
            yield return SignIn("builder");
            yield return Swipe(_hub.gameplayManager, Direction.South);   // the create-level hole is south of the rabbit
            yield return Until(() => Object.FindObjectOfType<BuilderScene>()?.level != null, 10);
            var builder = Object.FindObjectOfType<BuilderScene>();
            Assert.IsNotNull(builder.level.id, "the level made on the server");
            // The builder opens the template at 20×20 with exactly one rabbit placed.
            Assert.AreEqual(new Coordinate(20, 20), builder.builderManager.levelDefinition.gridSize);
            Assert.AreEqual(1, builder.builderManager.entityPlacer.EntityCount("rabbit"), "the template's rabbit in the builder");
        }
    }
}
