/*
 * Generic base for component play-mode tests. When the gameplay scene loads, it gives the
 * environment a fresh, active GameState built from an empty stub level. It then creates a
 * GameObject with a LevelEntity and a component of type T, and registers that entity with the
 * environment. AfterEach destroys that GameObject.
 */
using NUnit.Framework;
using BravoNo;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.TestTools;
using Random = BravoNo.Random;

namespace KR2.Tests.Components
{
    public class ComponentTests<T> : GameplaySceneTests
    {
        public LevelEntity levelEntity;
        public Component testComponent;
        public LevelEnvironment environment => gameplayManager.environment;

        protected override void OnSceneLoaded(Scene oldScene, Scene newScene)
        {
            base.OnSceneLoaded(oldScene, newScene);

            environment.gameState = new GameState(StubLevelConstructor.EmptyLevel(), null, null)
            {
                isRoundActive = true
            };

            var go = new GameObject();
            levelEntity = go.AddComponent<LevelEntity>();
            levelEntity.entityName = "test";
            levelEntity.tileObject = new TileObject("test", StringExtensions.RandomAlphaNumericString(3));

            testComponent = go.AddComponent(typeof(T));
            // Runs after T is added, so the cached components include the component under test.
            levelEntity.CacheComponents();
            environment.AddLevelEntity(go.GetComponent<LevelEntity>(), false);
        }
        
        public override void AfterEach()
        {
            base.AfterEach();
            if (levelEntity != null)
            {
                Object.Destroy(levelEntity.gameObject);
            }
        }
    }
}
