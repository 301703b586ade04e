/*
 * Checks that each entity's directional animations last the same number of ticks in every
 * direction. It instantiates the entity factory prefab from Resources and unpools each named
 * entity. For each animation ending in _north, it compares the duration of the same base name in
 * each direction against the north one. Failures are logged per entity and gathered into one flag,
 * so every entity is checked before the single final assertion.
 */
using System.Collections.Generic;
using System.Linq;
using NUnit.Framework;
using BravoNo;
using UnityEngine;
using UnityEngine.TestTools;

namespace KR2.Tests.Components
{
    public class DirectionalAnimationTests
    {
        [Test]
        public void EnsureAnimationFrameEventConsistency()
        {
            Debug.Log($"<b>Testing directional animation consistency...</b>");
            
            var entityFactory = GameObject.Instantiate(Resources.Load<GameObject>("Prefabs/LevelEntityFactory")).GetComponent<LevelEntityFactory>();
            SkeletonInfo skeletonInfo = SkeletonInfo.Instance;

            bool testPassed = true;
            var entityNames = entityFactory.EntityNames();
            foreach (var entityName in entityNames)
            {
                var entity = entityFactory.UnpoolEntity(entityName, null);
                // Entities with no skeleton animation component, or with no _north animation, are
                // skipped.
                if (!entity.skeletonAnimationComponent)
                    continue;

                var entityAnimationNames = entity.AnimationNames();
                // An ordinal EndsWith matches the suffix character for character. North serves as
                // the reference direction.
                var northAnimationNames = entityAnimationNames.FindAll(an => an.EndsWith("_north", System.StringComparison.Ordinal));
                if (northAnimationNames.Count == 0)
                    continue;

                if (TestAnimationFrames(entity, northAnimationNames))
                {
                    Debug.Log($"<color=green>√</color> {entityName} [{string.Join(", ", northAnimationNames.ToArray())}]");
                }
                else
                {
                    testPassed = false;
                }

                // DestroyImmediate removes the entity at once, before the next entity is unpooled.
                Object.DestroyImmediate(entity.gameObject);
            }
            Debug.Log($"<b>Completed testing directional animation consistency</b>");
            Assert.True(testPassed, "Check logs for failures");
        }
        
        bool TestAnimationFrames(LevelEntity entity, List<string> northAnimationNames)
        {
            var entityName = entity.entityName;
            bool success = true;
            foreach (var northAnimationName in northAnimationNames)
            {
                // Entities with a directional skeleton switch to the skeleton for each direction,
                // so the current skeleton is read again after every switch.
                if (entity.directionalSkeletonComponent != null)
                {
                    entity.directionalSkeletonComponent.SetSkeletonForDirection(Direction.North);
                }
                var skeletonAnimation = entity.skeletonAnimationComponent.skeleton;
                // Replace removes every occurrence of _north, not only the suffix. For example,
                // walk_north gives walk, then walk_south and the other directions are built from
                // it.
                var baseAnimName = northAnimationName.Replace("_north",string.Empty);
                var northDurationInTicks = skeletonAnimation.DurationInTicks(northAnimationName);
                
                foreach (var direction in DirectionHelper.Enumerator())
                {
                    if (entity.directionalSkeletonComponent != null)
                    {
                        entity.directionalSkeletonComponent.SetSkeletonForDirection(direction);
                    }
                    skeletonAnimation = entity.skeletonAnimationComponent.skeleton;
                    var trackAnimationName = baseAnimName + "_" + direction.ToStringLower();
                    var durationInTicks = skeletonAnimation.DurationInTicks(trackAnimationName);
                    
                    // A mismatch is logged and marks the failure, but the loop goes on so every
                    // direction is reported.
                    if (durationInTicks != northDurationInTicks)
                    {
                        LogFailed(entityName, $"Inconsistent animation frames count for {entityName.ToUpper().Bracketed()}{trackAnimationName.Bracketed()}. Got {durationInTicks}, Expected {northDurationInTicks}.");
                        success = false;
                    }
                    
                    if (durationInTicks == null)
                    {
                        LogFailed(entityName, $"Missing animation: {entityName.ToUpper().Bracketed()}{trackAnimationName.Bracketed()}");
                        success = false;
                        continue;
                    }
                }
            }
            return success;
        }

        /// <summary>
        /// Writes a red X, the entity name and the message to the Unity log.
        /// </summary>
        void LogFailed(string entityName, string message)
        {
            Debug.Log($"<color=red>X</color> {entityName} {message}");
        }
    }
}
