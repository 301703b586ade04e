/*
 * Tests single entity rules in small locally built levels: a lever and its linked piston, a bomb
 * and breakable ground, a turret pushed where there is no ground, a reaper that follows and
 * strikes, and a fire crown. Each test loads its tiles through Play, moves the rabbit with the
 * local Move, and then waits on entity state or world positions. Objects are found by their ids,
 * such as the piston's paddle under piston-paddle.
 */
using System.Collections;
using System.Collections.Generic;
using BravoNo;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.TestTools;

namespace KR2.Tests
{
    // The rules the entities rest on (as the first commit's SwitchTests, BombTests, CrownTests, LevelEntityFactoryTests
    // and FollowComponentTests show them).
    public class EntityRuleTests : PlaySceneFixture
    {
        GameplayScene _scene;
        GameplayManager gameplayManager => _scene.gameplayManager;
        LevelEnvironment environment => gameplayManager.environment;
        LevelEntity rabbit => RabbitComponent.localPlayerEntity;

        IEnumerator Play(params Tile[] tiles)
        {
            _scene = OpenScene<GameplayScene>();
            _scene.LoadLevel(LevelWith(6, tiles));
            yield return UntilSpawned();
        }

        /// <summary>
        /// Swipes and then waits a fixed update before polling, so IsMoving is first read after a
        /// physics step. The poll reads the rabbit, so the helper suits only moves the rabbit
        /// survives.
        /// </summary>
        IEnumerator Move(Direction direction)
        {
            yield return Swipe(gameplayManager, direction);
            yield return new WaitForFixedUpdate();
            yield return Until(() => !rabbit.IsMoving(), 3);
        }

        [UnityTest]
        public IEnumerator Lever_SwitchedByTheRabbit_PushesItsLinkedPiston()
        {
            var lever = new TileObject("lever_wood", "lever") { linkedObjectIds = new List<string> { "piston" } };
            // Rotation 90 faces East, so once the lever turns it on, the paddle should move from
            // its own tile (1, 1) to (2, 1), where GroundTile(2, 1) gives it ground.
            var piston = new TileObject("piston", "piston").WithStartRotation(90).WithOffState();
            yield return Play(GroundTile(0, 0, "rabbit"), TileAt(1, 0, new TileObject("ground", "ground-1-0"), lever),
                TileAt(1, 1, new TileObject("ground", "ground-1-1"), piston), GroundTile(2, 1));
            var pistonEntity = environment.EntityWithObjectId("piston");
            Assert.IsTrue(pistonEntity.GetComponent<Piston>().IsRetracted);
            Assert.AreEqual(new Vector2(1.5f, 1.5f), environment.EntityWithObjectId("piston-paddle").WorldCenter());

            yield return Move(Direction.East);
            Assert.IsTrue(environment.EntityWithObjectId("lever").switchComponent.isOn);
            Assert.IsTrue(pistonEntity.toggleComponent.isOn);
            Assert.AreEqual("ground-0-0", rabbit.CurrentLandingEntity().tileObject.id);   // the lever turned it back
            yield return Until(() => pistonEntity.GetComponent<Piston>().IsExtended, 2);
            Assert.AreEqual(new Vector2(2.5f, 1.5f), environment.EntityWithObjectId("piston-paddle").WorldCenter());
        }

        [UnityTest]
        public IEnumerator Bomb_PushedByTheRabbit_ExplodesAndBreaksTheGroundNextToIt()
        {
            // The bomb sits one tile east of the rabbit. Pushed to (2, 0), it has the breakable
            // ground at (2, 1) right next to it.
            yield return Play(GroundTile(0, 0, "rabbit"), GroundTile(1, 0, "bomb", "bomb"), GroundTile(2, 0),
                TileAt(2, 1, new TileObject("ground_breakable", "breakable")));
            yield return Move(Direction.East);
            var bomb = environment.EntityWithObjectId("bomb");
            Assert.IsTrue(bomb.triggerComponent.isTriggered);
            yield return Until(() => !bomb.IsMoving(), 1);
            Assert.AreEqual(new Vector2(2.5f, 0.5f), bomb.WorldCenter());
            // The rabbit steps back west after the push; the test then waits for the bomb to go.
            yield return Move(Direction.West);

            yield return Until(() => environment.EntityWithObjectId("bomb") == null, 3);
            Assert.IsTrue(environment.EntityWithObjectId("breakable").triggerComponent.isTriggered);
            yield return Until(() => environment.EntityWithObjectId("breakable") == null, 2);
            // The ground under the bomb stays, while the breakable tile next to it is triggered
            // and removed.
            Assert.IsNotNull(environment.EntityWithObjectId("ground-2-0"));
            Assert.IsFalse(rabbit.IsDestroyed());
        }

        [UnityTest]
        public IEnumerator Turret_PushedIntoWater_FloatsThereAsGround()
        {
            var turret = new TileObject("turret_metal_ice", "turret").WithOffState();
            // No tile at (2, 0): the turret is pushed off the ground, and the test expects it to
            // stay at (2.5, 0.5) and count as ground.
            yield return Play(GroundTile(0, 0, "rabbit"), TileAt(1, 0, new TileObject("ground", "ground-1-0"), turret), GroundTile(3, 0));
            yield return Move(Direction.East);
            var pushed = environment.EntityWithObjectId("turret");
            yield return Until(() => !pushed.IsMoving(), 1);
            Assert.AreEqual(new Vector2(2.5f, 0.5f), pushed.WorldCenter());
            Assert.IsTrue(pushed.IsGround());
            Assert.AreEqual(new Vector2(1.5f, 0.5f), rabbit.WorldCenter());

            yield return Move(Direction.East);
            Assert.AreEqual(new Vector2(2.5f, 0.5f), rabbit.WorldCenter());
            // The rabbit's second step east lands on the turret itself.
            Assert.AreEqual(pushed, rabbit.CurrentLandingEntity());
        }

        [UnityTest]
        public IEnumerator Reaper_FollowsTheRabbitItSenses_AndStrikesIt()
        {
            // The reaper starts at (4, 0). One move puts the rabbit at (1, 0), three tiles away,
            // and the reaper then comes to (2, 0).
            yield return Play(GroundTile(0, 0, "rabbit"), GroundTile(1, 0), GroundTile(2, 0), GroundTile(3, 0), GroundTile(4, 0, "reaper", "reaper"));
            var reaper = environment.EntityWithObjectId("reaper");
            yield return Move(Direction.East);   // the round starts, and the reaper senses the rabbit three tiles away
            yield return Until(() => reaper.WorldCenter() == new Vector2(2.5f, 0.5f), 3);
            Assert.AreEqual(rabbit, reaper.followComponent.entityToFollow);
            yield return Until(() => gameplayManager.gameState.HasEnded, 3);   // it turns west and strikes
            Assert.AreEqual(RoundResult.EndResult.Lose, gameplayManager.gameState.roundResult.endResult);
            Assert.AreEqual("reaper", gameplayManager.gameState.roundResult.destroyer.id);
            // After the round ends, the reaper no longer follows its AI.
            Assert.IsFalse(reaper.followComponent.ShouldUseAI());
        }

        [UnityTest]
        public IEnumerator FireCrown_TheRabbitBurnsUnharmed()
        {
            yield return Play(GroundTile(0, 0, "rabbit"), GroundTile(1, 0, "crown_fire"), GroundTile(2, 0));
            yield return Move(Direction.East);
            Assert.AreEqual(CrownComponent.Type.Fire, rabbit.itemInventoryComponent.CurrentCrown().type);
            Assert.IsTrue(rabbit.burnableComponent.isAffected);
            // The rabbit burns but isn't hurt; two seconds later it is still alive and the round
            // is still undecided.
            Assert.IsFalse(rabbit.burnableComponent.isHurtByEffect);
            yield return new WaitForSeconds(2);
            Assert.IsFalse(rabbit.IsDestroyed());
            Assert.AreEqual(RoundResult.EndResult.Undecided, gameplayManager.gameState.roundResult.endResult);
        }
    }
}
