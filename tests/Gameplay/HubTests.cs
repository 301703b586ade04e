using System.Collections;
using BravoNo;
using KR2.Stubs;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.TestTools;
using Object = UnityEngine.Object;

namespace KR2.Tests
{
    // J8: the hub level (Data/master_level): the rabbit walks into the holes that lead to the game's parts.
    public class HubTests : PlaySceneFixture
    {
        GameServer _server;
        MasterLevelScene _hub;

        [SetUp]
        public void StartServer()
        {
            _server = new GameServer();
            _server.Start();
        }

        [TearDown]
        public void StopServer()
        {
            _server.Stop();
        }

        IEnumerator OpenHub()
        {
            _hub = OpenScene<MasterLevelScene>();
            AppInitializer.Instance.LoadConfig(Env.Type.Test);
            ServerContext.Instance.url = _server.Url;
            yield return Until(() => _hub.pulloutMenuDisplayState == PulloutMenuScene.DisplayState.Shown);
            _hub.DismissPulloutMenu();
            yield return Until(() => _hub.pulloutMenuDisplayState == PulloutMenuScene.DisplayState.Hidden);
            yield return UntilSpawned();
        }

        IEnumerator WalkNorthIntoTheCommunityHole()
        {
            yield return Swipe(_hub.gameplayManager, Direction.North);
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
            Assert.AreEqual(new Vector2(3.5f, 1.5f), RabbitComponent.localPlayerEntity.WorldCenter());
        }

        [UnityTest]
        public IEnumerator Hole_NotSignedIn_OpensThePulloutAndTurnsTheRabbitBack()
        {
            yield return OpenHub();
            yield return WalkNorthIntoTheCommunityHole();
            yield return Until(() => _hub.pulloutMenuDisplayState == PulloutMenuScene.DisplayState.Shown);
            Assert.IsTrue(_hub.gameplayManager.isPaused);
            // Once the menu is closed, the rabbit steps back out of the hole.
            _hub.DismissPulloutMenu();
            yield return Until(() => RabbitComponent.localPlayerEntity.CurrentLandingEntity()?.tileObject.id == "ground-3-1", 3);
        }

        [UnityTest]
        public IEnumerator CommunityHole_SignedIn_PlaysACommunityLevel()
        {
            var level = new ServerAccount(_server, "builder").Publish(LevelWith(4, GroundTile(0, 0, "rabbit"), GroundTile(1, 0, "cage_lock_metal")));
            new ServerAccount(_server, "player");
            yield return OpenHub();
            bool signedIn = false;
            AppInitializer.Instance.userManager.Login("player@kr2.example", "password", null, (response, error, status) => signedIn = true);
            yield return Until(() => signedIn);
            yield return WalkNorthIntoTheCommunityHole();
            yield return Until(() => Object.FindObjectOfType<CommunityPlayScene>()?.level != null, 10);
            Assert.AreEqual(level.id, Object.FindObjectOfType<CommunityPlayScene>().level.id);
            Assert.IsNull(Object.FindObjectOfType<MasterLevelScene>());
        }
    }
}
