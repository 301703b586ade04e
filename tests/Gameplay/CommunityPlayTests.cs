/*
 * Tests a community level end to end against the test server. A builder publishes a one-gold level
 * with a hint and a three-move-east replay; a player then signs in and quickplays it. Quickplay is
 * shared by every test: open the community scene, sign in, ask the level manager for the quickplay
 * level, load it, then wait for spawning. Each test then drives the scene through buttons or
 * swipes. It checks results in both the local game state and the server's user level data, which
 * ServerUserLevelData fetches again on each call.
 */
using System.Collections;
using System.Collections.Generic;
using System.Net.Http;
using BravoNo;
using BravoNo.UI;
using Newtonsoft.Json.Linq;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.TestTools;
using Object = UnityEngine.Object;

namespace KR2.Tests
{
    // A community level from the server: win, rate and tip, retry, restart, skip, a hint played back
    // by King Karat, and the session the scene records for spectators.
    public class CommunityPlayTests : PlaySceneFixture
    {
        /// <summary>
        /// Two server accounts: the builder who publishes the level and receives tips, and the
        /// player who signs in through the game.
        /// </summary>
        ServerAccount _builder, _player;
        Level _level;
        CommunityPlayScene _scene;
        GameplayManager gameplayManager => _scene.gameplayManager;

        // The level's solution: three moves east (gold, key, cage).
        static Replay Solution() => new Replay { inputs = new List<Replay.Input> {
            new Replay.Input(Direction.East, 32, 0), new Replay.Input(Direction.East, 40, 0), new Replay.Input(Direction.East, 48, 0) } };

        [SetUp]
        public void PublishLevel()
        {
            StartServer();
            _builder = new ServerAccount(server, "builder");
            _player = new ServerAccount(server, "player");
            var level = LevelWith(6, GroundTile(0, 0, "rabbit"), GroundTile(1, 0, "gold", "gold-1"), GroundTile(2, 0, "key_cage_lock_metal"),
                GroundTile(3, 0, "cage_lock_metal"));
            level.hasHint = true;
            // The published level, with its server id, replaces the local one; every test compares
            // scene levels against this id.
            _level = _builder.Publish(level, new UserLevelReplay(Solution(), RoundResult.EndResult.Win, 1));
        }

        // The player signs in through the game, which plays the server's quickplay level in the community scene.
        IEnumerator Quickplay()
        {
            _scene = OpenScene<CommunityPlayScene>();
            yield return SignIn("player");
            RemoteLevelManager.PlayLevelResponse play = null;
            // With only one level published, the quickplay response is expected to be that level,
            // which the Win test asserts.
            _scene.levelManager.QuickplayLevel(null, (response, error, status) => play = response);
            yield return Until(() => play != null);
            _scene.LoadLevel(play.level, play.userLevelData);
            yield return UntilSpawned();
        }

        /// <summary>
        /// Reads the player's record for the level from the server's play endpoint. Each call is a
        /// new request, so the Until loops below see server changes as they land.
        /// </summary>
        JToken ServerUserLevelData() => _player.Send(HttpMethod.Get, "/levels/" + _level.id + "/play")["userLevelData"];

        [UnityTest]
        public IEnumerator Win_SavesProgress_ThenRatingAndTipGoWithRetry()
        {
            yield return Quickplay();
            Assert.AreEqual(_level.id, _scene.level.id);
            Assert.AreEqual("builder", Object.FindObjectOfType<LevelIntroBanner>().creatorNameText.text, "the banner names the level's builder");
            for (int i = 0; i < 3; i++)
            {
                yield return Move(gameplayManager, Direction.East);
            }
            yield return Until(() => ModalDisplayer.SceneInstance.IsDisplayingModal, 3);
            Assert.AreEqual("WinLevelModal", ModalDisplayer.SceneInstance.displayedModal.name);
            // The level has one gold piece, so the mask reads 1 once it is found.
            Assert.AreEqual(1, (int)ServerUserLevelData()["goldFoundMask"]);
            Assert.IsNotNull((string)ServerUserLevelData()["wonAt"]);

            var content = Object.FindObjectOfType<WinLevelModalContent>();
            Assert.IsTrue(content.tipGrouper.activeSelf);
            content.upVoteToggle.isOn = true;
            content.tipToggles[0].isOn = true;
            PressButton("CloseButton");
            // Closing the modal sends the rating and tip; the test waits for builderTip on the
            // server before reading balances.
            yield return Until(() => ServerUserLevelData()["builderTip"] != null);
            Assert.AreEqual(1, (int)ServerUserLevelData()["rating"]);
            // 101 and 99 are one apart from the same middle value each way: the first tip toggle
            // moved one gold from player to builder.
            Assert.AreEqual(101, (int)_builder.Send(HttpMethod.Get, "/userData")["goldRemaining"]);
            Assert.AreEqual(99, (int)_player.Send(HttpMethod.Get, "/userData")["goldRemaining"]);
            // After the win modal closes, the level starts again as attempt 2.
            yield return Until(() => gameplayManager.gameState.roundResult.attempt == 2);
            yield return Until(() => !ModalDisplayer.SceneInstance.IsDisplayingModal);
        }

        [UnityTest]
        public IEnumerator Restart_PlaysTheLevelAgain()
        {
            yield return Quickplay();
            yield return Move(gameplayManager, Direction.East);
            var gameState = gameplayManager.gameState;
            PressButton("RestartButton");
            yield return UntilSpawned();
            // Restart builds a new game state rather than resetting the old one. It counts the
            // attempt, records a replay again and puts the rabbit back at its start tile (0, 0),
            // centred at (0.5, 0.5).
            Assert.AreNotSame(gameState, gameplayManager.gameState);
            Assert.AreEqual(2, gameplayManager.gameState.roundResult.attempt);
            Assert.IsTrue(gameplayManager.replayModule.IsRecording);
            Assert.AreEqual(new Vector2(0.5f, 0.5f), RabbitComponent.localPlayerEntity.WorldCenter());
        }

        [UnityTest]
        public IEnumerator Skip_MarksTheLevelSkipped_AndLoadsTheNext()
        {
            yield return Quickplay();
            PressButton("SkipButton");
            // The skip is set in the game state at once, before the server records skippedAt.
            Assert.AreEqual(RoundResult.EndResult.Skip, gameplayManager.gameState.roundResult.endResult);
            yield return Until(() => ServerUserLevelData()["skippedAt"] != null);
            var skipped = _scene;
            // The next level is the same level again, as the server has no other to offer.
            yield return Until(() => skipped == null && Object.FindObjectOfType<CommunityPlayScene>()?.level != null, 10);
            Assert.AreEqual(_level.id, Object.FindObjectOfType<CommunityPlayScene>().level.id);
        }

        [UnityTest]
        public IEnumerator Hint_SpendsAHint_AndKingKaratLeadsToTheGoal()
        {
            var product = (string)_player.Send(HttpMethod.Get, "/storeProducts/hints")["storeProducts"][0]["id"];
            // Redeems the first hints product, which the test expects to leave exactly one hint
            // before the hint modal's action spends it.
            _player.Send(HttpMethod.Post, "/inventory/redeem", new { storeProductId = product });
            yield return Quickplay();
            PressButton("HintButton");
            yield return Until(() => ModalDisplayer.SceneInstance.IsDisplayingModal);
            Assert.AreEqual("UseHintModal", ModalDisplayer.SceneInstance.displayedModal.name);
            Assert.AreEqual(1, User.Current.userData.inventory.hintsRemaining);
            PressButton("ActionButton");
            yield return Until(() => gameplayManager.hintModule.kingKaratEntity != null);
            Assert.AreEqual(0, User.Current.userData.inventory.hintsRemaining);
            Assert.IsNotNull((string)ServerUserLevelData()["hintUsedAt"]);
            Assert.IsTrue(gameplayManager.gameState.roundResult.hintUsed);

            // King Karat waits at each step of the solution for the player to follow.
            while (!gameplayManager.gameState.HasEnded)
            {
                // Each loop waits for King Karat to pause for the player, then swipes east, until
                // the round ends; the solution is three moves east.
                yield return Until(() => gameplayManager.hintModule.IsAwaitingPlayerInput || gameplayManager.gameState.HasEnded, 5);
                if (gameplayManager.hintModule.IsAwaitingPlayerInput)
                {
                    yield return Swipe(gameplayManager, Direction.East);
                }
            }
            // A round finished by following a hint ends as UseHint, not Win.
            Assert.AreEqual(RoundResult.EndResult.UseHint, gameplayManager.gameState.roundResult.endResult);
        }
    }
}
