using System.Collections;
using System.Net.Http;
using BravoNo;
using BravoNo.UI;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.TestTools;
using Object = UnityEngine.Object;

namespace KR2.Tests
{
    // The rounds played in a community level go to the server as a session when the player leaves,
    // and another player spectates it: the recorded inputs play the level again.
    public class SpectateTests : PlaySceneFixture
    {
        Level _level;

        [SetUp]
        public void PublishLevel()
        {
            StartServer();
            _level = new ServerAccount(server, "builder").Publish(LevelWith(6, GroundTile(0, 0, "rabbit"), GroundTile(1, 0, "gold", "gold-1"),
                GroundTile(2, 0, "key_cage_lock_metal"), GroundTile(3, 0, "cage_lock_metal")));
            // The player who records the session; the spectator's account is made only after play.
            new ServerAccount(server, "player");
        }

        [UnityTest]
        public IEnumerator PlayedRounds_AreUploaded_AndSpectatedByAnotherPlayer()
        {
            // The player wins the level, then goes home: the scene's session goes to the server.
            var scene = OpenScene<CommunityPlayScene>();
            yield return SignIn("player");
            RemoteLevelManager.PlayLevelResponse play = null;
            scene.levelManager.PlayLevel(_level.id, null, (response, error, status) => play = response);
            yield return Until(() => play != null);
            scene.LoadLevel(play.level, play.userLevelData);
            yield return UntilSpawned();
            for (int i = 0; i < 3; i++)
            {
                yield return Move(scene.gameplayManager, Direction.East);
            }
            yield return Until(() => ModalDisplayer.SceneInstance.IsDisplayingModal, 3);
            yield return null;
            // Leaving through Home is what sends the session to the server.
            PressButton("HomeButton");
            yield return Until(() => Object.FindObjectOfType<MasterLevelScene>() != null, 10);

            var spectator = new ServerAccount(server, "spectator");
            // The spectate endpoint returns the uploaded session; replays[0] is the won round.
            var session = spectator.Send(HttpMethod.Get, "/userLevelSessions/spectate")["session"];
            Assert.AreEqual("player", (string)session["username"]);
            // endResult is stored as the enum's integer value.
            Assert.AreEqual((int)RoundResult.EndResult.Win, (int)session["replays"][0]["endResult"]);

            // Another player spectates it: the replay plays the rabbit through the level.
            Engine.Reset();
            var spectate = OpenScene<SpectateScene>();
            yield return SignIn("spectator");
            // The scene's level is set only after the spectator has signed in.
            yield return Until(() => spectate.level != null, 5);
            Assert.AreEqual(_level.id, spectate.level.id);
            yield return UntilSpawned();
            Assert.IsTrue(spectate.gameplayManager.replayModule.IsPlaying);
            // The replayed rabbit is labelled with the recorded player's name.
            Assert.AreEqual("player", Object.FindObjectOfType<EntityMessageDisplay>().text.text);
            yield return Until(() => spectate.gameplayManager.gameState.HasEnded, 5);
            Assert.AreEqual(RoundResult.EndResult.Win, spectate.gameplayManager.gameState.roundResult.endResult);
            // The replay picks up the level's one gold, as the recorded round did.
            Assert.AreEqual(1, spectate.gameplayManager.gameState.goldIndexesFoundThisRound.Count);
        }
    }
}
