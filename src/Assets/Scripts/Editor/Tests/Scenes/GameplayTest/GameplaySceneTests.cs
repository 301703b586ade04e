/*
 * Base class for gameplay scene tests. Each time the test scene loads it finds the GameplayScene,
 * keeps its manager, and creates an empty level and a fresh LevelDefinition. Tests insert tiles
 * into levelDefinition, serialize it into level.jsonDefinition and load it, either themselves or
 * through SetupTestLevel, which also waits for spawning and forces the round to start. After each
 * test all entities are removed, but only while the active scene is still the test scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using NUnit.Framework;
using BravoNo;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.TestTools;
using Object = UnityEngine.Object;

namespace KR2.Tests
{
    public class GameplaySceneTests : SceneTests
    {
        protected GameplayScene gameplayScene;
        protected GameplayManager gameplayManager;
        protected Level level;

        protected LevelDefinition levelDefinition;
        protected override string sceneName => "GameplayTestScene";

        /// <summary>
        /// Replaces the level and its definition on every scene load, so tiles inserted by one test
        /// do not carry into the next.
        /// </summary>
        protected override void OnSceneLoaded(Scene oldScene, Scene newScene)
        {
            base.OnSceneLoaded(oldScene, newScene);

            gameplayScene = Object.FindObjectOfType<GameplayScene>();
            gameplayManager = gameplayScene.gameplayManager;

            level = StubLevelConstructor.EmptyLevel();

            levelDefinition = new LevelDefinition();
        }

        [TearDown]
        public virtual void AfterEach()
        {
            Debug.Log("<color=yellow>GameplaySceneTest.AfterEach</color>");

            // Cleanup is skipped when a different scene is active.
            if (SceneManager.GetActiveScene().name == sceneName)
            {
                gameplayManager.environment.RemoveAllEntities();
            }
        }
        
        /// <summary>
        /// Order matters: insert tiles, serialize, load, wait for spawning, then force the round
        /// start.
        /// </summary>
        public IEnumerator SetupTestLevel(IEnumerable<Tile> tiles)
        {
            levelDefinition.Insert(tiles);
            level.jsonDefinition = levelDefinition.ToJSON();

            gameplayScene.LoadLevel(level);
            
            yield return WaitUntilSpawnComplete();
            
            ForceStartRound();
        }

        protected void AssertTimeout(float seconds = 2)
        {
            // Converts seconds into a tick count, e.g. 2 / 0.02 = 100, and fails once the static
            // GameplayTick reaches it; ForceStartRound sets that tick to SPAWN_COMPLETE_TICK.
            Assert.IsTrue(GameplayManager.GameplayTick < seconds / Time.fixedDeltaTime);
        }
        
        /// <summary>
        /// Checks once per real-time second, so the timeout counts loop iterations of one second
        /// each, with 10 by default.
        /// </summary>
        public IEnumerator AssertSceneLoad(string sceneName, float timeout = 10)
        {
            var waitTimeLeft = timeout;
            while (waitTimeLeft > 0)
            {
                waitTimeLeft--;
                yield return new WaitForSecondsRealtime(1);

                if (SceneManager.GetActiveScene().name == sceneName)
                {
                    yield return null;
                    break;
                }
            }

            if (waitTimeLeft <= 0)
            {
                Assert.IsTrue(false, "Timeout waiting for scene to load");
            }
        }

        public IEnumerator WaitUntilSpawnComplete()
        {
            yield return new WaitUntil(() => GameplayManager.IsEntitiesSpawnComplete);
            // After the spawn flag is set, one more fixed update passes before the caller
            // continues.
            yield return new WaitForFixedUpdate();
        }

        public void ForceStartRound()
        {
            // Sets the tick counter to the spawn-complete value before calling OnRoundStart, so
            // the round begins without waiting for the normal spawn ticks.
            GameplayManager.GameplayTick = GameplayManager.SPAWN_COMPLETE_TICK;

            gameplayManager.OnRoundStart();
        }
        
        public void MovePlayerFixed(Direction direction)
        {
            // Passes the local player as both the entity that moves and the entity the move is
            // attributed to.
            RabbitComponent.localPlayerEntity.DefaultFixedUpdateMoveByEntity(direction, RabbitComponent.localPlayerEntity);
        }
    }
}
