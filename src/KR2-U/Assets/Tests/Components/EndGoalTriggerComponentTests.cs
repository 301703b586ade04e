/*
 * Tests when the end goal trigger fires and which round result it records. Each test waits a
 * frame, unpools a rabbit from the factory into the environment set up by ComponentTests, and
 * changes one condition. That condition is the rabbit's destroyed flag, the round's active flag,
 * or whether a hint was used. A live rabbit in an active round should trigger; a destroyed rabbit
 * or an inactive round should not. Triggering should record Win, or UseHint when a hint was marked
 * as used.
 */
using System.Collections;
using NUnit.Framework;
using BravoNo;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.TestTools;
using Random = BravoNo.Random;

namespace KR2.Tests.Components
{
    public class EndGoalTriggerComponentTests : ComponentTests<EndGoalTriggerComponent>
    {
        /// <summary>
        /// Casts the component the base added by type back to its concrete type.
        /// </summary>
        EndGoalTriggerComponent endGoalTriggerComponent => testComponent as EndGoalTriggerComponent;

        [UnityTest]
        public IEnumerator ShouldTriggerByEntity_Rabbit()
        {
            yield return null;
            
            var playerEntity = LevelEntityFactory.Instance.UnpoolEntity("rabbit", environment);
            environment.AddLevelEntity(playerEntity);
            
            Assert.IsTrue(endGoalTriggerComponent.ShouldTriggerByEntity(playerEntity));
        }

        [UnityTest]
        public IEnumerator ShouldTriggerByEntity_Rabbit_Destroyed()
        {
            yield return null;
            
            var playerEntity = LevelEntityFactory.Instance.UnpoolEntity("rabbit", environment);
            environment.AddLevelEntity(playerEntity);
            // Setting the destroyed flag after the rabbit is added should be enough to block the
            // trigger.
            playerEntity.destroyComponent.isDestroyed = true;
            
            Assert.IsFalse(endGoalTriggerComponent.ShouldTriggerByEntity(playerEntity));
        }
        
        [UnityTest]
        public IEnumerator ShouldTriggerByEntity_InactiveRound()
        {
            yield return null;
            
            var playerEntity = LevelEntityFactory.Instance.UnpoolEntity("rabbit", environment);
            environment.AddLevelEntity(playerEntity);
            // The base starts every round active, so this changes only that one condition.
            environment.gameState.isRoundActive = false;
            
            Assert.IsFalse(endGoalTriggerComponent.ShouldTriggerByEntity(playerEntity));
        }
        
        [UnityTest]
        public IEnumerator TriggerByEntity_NoHint_EndResultCorrect()
        {
            yield return null;
            
            var playerEntity = LevelEntityFactory.Instance.UnpoolEntity("rabbit", environment);
            playerEntity.movementComponent.direction = Direction.South;
            environment.AddLevelEntity(playerEntity);

            endGoalTriggerComponent.TriggerByEntity(playerEntity);
            
            Assert.AreEqual(RoundResult.EndResult.Win, environment.gameState.roundResult.endResult);
        }
        
        [UnityTest]
        public IEnumerator TriggerByEntity_UsedHint_EndResultCorrect()
        {
            yield return null;
            
            var playerEntity = LevelEntityFactory.Instance.UnpoolEntity("rabbit", environment);
            playerEntity.movementComponent.direction = Direction.South;
            environment.AddLevelEntity(playerEntity);

            // Marking the hint before triggering is what should turn the recorded result from Win
            // into UseHint.
            environment.gameState.roundResult.hintUsed = true;
            endGoalTriggerComponent.TriggerByEntity(playerEntity);
            
            Assert.AreEqual(RoundResult.EndResult.UseHint, environment.gameState.roundResult.endResult);
        }
    }
}
