/*
 * Tests when a FollowComponent on the base's test entity runs its AI. It should run in an active
 * round. It should not run once the round is inactive or has ended with Win or UseHint, or when
 * the entity is destroyed or frozen with its animation frozen.
 */
using System.Collections;
using NUnit.Framework;
using UnityEngine.TestTools;

namespace KR2.Tests.Components
{
    public class FollowComponentTests : ComponentTests<FollowComponent>
    {
        FollowComponent followComponent => testComponent as FollowComponent;
        
        [UnityTest]
        public IEnumerator ShouldUseAI_ActiveRound()
        {
            yield return null;
            
            Assert.IsTrue(followComponent.ShouldUseAI());
        }
        
        [UnityTest]
        public IEnumerator ShouldUseAI_InactiveRound()
        {
            yield return null;
            
            environment.gameState.isRoundActive = false;
            
            Assert.IsFalse(followComponent.ShouldUseAI());
        }
        
        [UnityTest]
        public IEnumerator ShouldUseAI_RoundWin()
        {
            yield return null;
            
            // Ending the round with a result is tested apart from simply clearing isRoundActive.
            environment.gameState.End(RoundResult.EndResult.Win);
            
            Assert.IsFalse(followComponent.ShouldUseAI());
        }
        
        [UnityTest]
        public IEnumerator ShouldUseAI_RoundUsedHint()
        {
            yield return null;
            
            environment.gameState.End(RoundResult.EndResult.UseHint);
            
            Assert.IsFalse(followComponent.ShouldUseAI());
        }
        
        [UnityTest]
        public IEnumerator ShouldUseAI_EntityDestroyed()
        {
            yield return null;

            // The component is added after setup, so CacheComponents runs again, as the base does
            // after adding its own component, before the flag is set.
            var destroyComponent = followComponent.gameObject.AddComponent<DestroyComponent>();
            followComponent.entity.CacheComponents();
            destroyComponent.isDestroyed = true;
            
            Assert.IsFalse(followComponent.ShouldUseAI());
        }
        
        [UnityTest]
        public IEnumerator ShouldUseAI_EntityFrozen()
        {
            yield return null;

            var freezableComponent = followComponent.gameObject.AddComponent<FreezableComponent>();
            followComponent.entity.CacheComponents();
            // Both flags are set, covering an affected entity whose animation is also frozen.
            freezableComponent.isAffected = true;
            freezableComponent.freezesAnimation = true;
            
            Assert.IsFalse(followComponent.ShouldUseAI());
        }
    }
}
