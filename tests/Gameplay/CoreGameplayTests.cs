/*
 * Plays locally built levels in the gameplay scene and checks that the rabbit moves one tile per
 * swipe, that gold, the cage key and the cage win the round, and that a saw kills the rabbit.
 * After a loss, the round restarts as attempt 2. Tile (x, y) has its world centre at (x + 0.5, y +
 * 0.5).
 */
using System.Collections;
using BravoNo;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.TestTools;

namespace KR2.Tests
{
    // The rabbit moves by tiles through a level; gold, the cage key and the cage win the round.
    public class CoreGameplayTests : PlaySceneFixture
    {
        GameplayScene _scene;
        GameplayManager gameplayManager => _scene.gameplayManager;
        /// <summary>
        /// Read afresh on each use, since the rabbit entity is replaced after a loss and a restart.
        /// </summary>
        LevelEntity rabbit => RabbitComponent.localPlayerEntity;

        /// <summary>
        /// Loads a 6-wide level from the given tiles and waits until its entities have spawned;
        /// every test starts here.
        /// </summary>
        IEnumerator Play(params Tile[] tiles)
        {
            _scene = OpenScene<GameplayScene>();
            _scene.LoadLevel(LevelWith(6, tiles));
            yield return UntilSpawned();
        }

        [UnityTest]
        public IEnumerator RabbitMovesOntoTheNextGround()
        {
            yield return Play(GroundTile(0, 0, "rabbit"), GroundTile(1, 0), GroundTile(2, 0));
            yield return Move(gameplayManager, Direction.East);
            // Ground tiles made by GroundTile are named ground-x-y, so one step east from (0, 0)
            // lands on ground-1-0, centred at (1.5, 0.5).
            Assert.AreEqual("ground-1-0", rabbit.CurrentLandingEntity().tileObject.id);
            Assert.AreEqual(new Vector2(1.5f, 0.5f), rabbit.WorldCenter());
            Assert.IsTrue(gameplayManager.isRoundActive);
        }

        [UnityTest]
        public IEnumerator GoldKeyAndCage_WinTheRound()
        {
            yield return Play(GroundTile(0, 0, "rabbit"), GroundTile(1, 0, "gold", "gold-1"), GroundTile(2, 0, "key_cage_lock_metal"),
                GroundTile(3, 0, "cage_lock_metal"));
            yield return Move(gameplayManager, Direction.East);
            Assert.AreEqual(1, gameplayManager.gameState.goldIndexesFoundThisRound.Count);
            Assert.IsNull(gameplayManager.environment.EntityWithObjectId("gold-1"));
            yield return Move(gameplayManager, Direction.East);
            Assert.IsNotNull(rabbit.itemInventoryComponent.ItemWithName("key_cage_lock_metal"));
            yield return Move(gameplayManager, Direction.East);
            // The round counts as over only once it has ended and is no longer active.
            yield return Until(() => gameplayManager.gameState.HasEnded && !gameplayManager.isRoundActive, 3);
            Assert.AreEqual(RoundResult.EndResult.Win, gameplayManager.gameState.roundResult.endResult);
            Assert.IsFalse(rabbit.IsDestroyed());
        }
    
        [UnityTest]
        public IEnumerator SawKillsTheRabbit_RoundLostThenPlayedAgain()
        {
            // Rotation 270 faces west (90 is East, each +90 a clockwise turn); off-state and
            // west-facing, its blade is expected one tile west, over (1, 0).
            var saw = new TileObject("saw_rotating_metal", "saw").WithStartRotation(270).WithOffState();
            yield return Play(GroundTile(0, 0, "rabbit"), GroundTile(1, 0), TileAt(2, 0, new TileObject("ground", "ground-2-0"), saw));
            Assert.AreEqual(new Vector2(1.5f, 0.5f), gameplayManager.environment.EntityWithObjectId("saw-saw").WorldCenter());
            // A swipe, not the Move helper: the rabbit dies on the way, so the test waits for the
            // round to end rather than for the move to finish.
            yield return Swipe(gameplayManager, Direction.East);
            yield return Until(() => gameplayManager.gameState.HasEnded && !gameplayManager.isRoundActive, 3);
            Assert.AreEqual(RoundResult.EndResult.Lose, gameplayManager.gameState.roundResult.endResult);
            Assert.AreEqual("saw-saw", gameplayManager.gameState.roundResult.destroyer.id);
            Assert.IsNull(RabbitComponent.localPlayerEntity);

            // The restart comes after the scene's reset delay; one extra second of slack is
            // allowed.
            yield return Until(() => gameplayManager.gameState.roundResult.attempt == 2, GameplayScene.RESET_DELAY + 1);
            yield return UntilSpawned();
            Assert.AreEqual(new Vector2(0.5f, 0.5f), rabbit.WorldCenter());
            Assert.AreEqual(RoundResult.EndResult.Undecided, gameplayManager.gameState.roundResult.endResult);
        }
    }
}
