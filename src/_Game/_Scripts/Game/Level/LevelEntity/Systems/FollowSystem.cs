/*
 * Drives entities that follow other entities, once per synced tick. Followers join a queue through
 * QueueFollowerForUpdate and stay there until they become null or inactive, or the queue is reset
 * or the component disabled. Each tick the queue is pruned and sorted by coordinate, and every
 * follower picks the nearest followable entity in its sensor as its queued target. While the round
 * is active, each follower then switches target, stops or drops a stale path, and starts or
 * continues along its path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BravoNo;
using UnityEngine;

public class FollowSystem : MonoBehaviour, ISyncedUpdatableSystem
{
    private LevelEnvironment _environment;
    public LevelEnvironment environment
    {
        get
        {
            if (_environment == null)
            {
                _environment = GetComponent<LevelEnvironment>();
            }
            return _environment;
        }
    }

    /// <summary>
    /// A set, so a follower queued twice keeps one entry.
    /// </summary>
    private HashSet<LevelEntity> _queuedEntitiesForUpdate = new HashSet<LevelEntity>();

    void ISyncedUpdatableSystem.ResetSystem()
    {
        _queuedEntitiesForUpdate.Clear();
    }
    
    void ISyncedUpdatableSystem.SyncedUpdate()
    {
        // Note: The following below is perhaps not the cleanest, but the only solution we
        // currently have. When a follower is being destroyed, we could be its target and the
        // followers can be left to follow destroyed entity with above, if the follower
        // wasn't updated before its target was destroyed
        // We need some sort of entity dependency system where objects follow updated based 
        // dependency chain
        foreach (LevelEntity follower in _queuedEntitiesForUpdate.ToArray())
        {
            // A destroyed Unity object compares equal to null, so destroyed and inactive followers
            // leave the queue; looping over a copy lets the set change inside the loop.
            if (follower == null || !follower.gameObject.activeSelf)
            {
                _queuedEntitiesForUpdate.Remove(follower);
            }
        }

        if (_queuedEntitiesForUpdate.Count > 0)
        {
            DoUpdate(_queuedEntitiesForUpdate.ToList());
        }
    }

    private void DoUpdate(List<LevelEntity> followers)
    {
        // Gives a fixed processing order by coordinate instead of the set's enumeration order.
        followers.Sort((LevelEntity a, LevelEntity b) => { return a.CoordinateSortResult(b); });

        QueueEntitiesToFollow(followers);

        // Targets are refreshed every tick, but followers only move while a round is active.
        if (environment.gameState.isRoundActive)
        {
            Step(followers);
        }
    }

    private void QueueEntitiesToFollow(List<LevelEntity> followers)
    {
        foreach (LevelEntity follower in followers)
        {
            // At most 32 overlapping colliders are read; the mask limits the query to layers 9 and
            // 12, and trigger colliders are included.
            Collider2D[] colliders = new Collider2D[32];
            ContactFilter2D filter = new ContactFilter2D {useTriggers = true};
            LayerMask layers = new LayerMask {value = (1 << 12) | (1 << 9) };
            filter.SetLayerMask(layers);
            int contactCount = Physics2D.OverlapCollider(follower.followComponent.followSensor.colliderBox, filter, colliders);

            // Find all the entities within the follow sensor bounds which can be followed
            List<LevelEntity> targets = TargetsToFollow(follower, colliders, contactCount);
            
            LevelEntity nearestEntity = null;
            float nearestDistance = float.MaxValue;
            foreach (LevelEntity target in targets)
            {
                // Break and quickly empty the queue if the current target is re-detected and still within follow range
                if (follower.followComponent.entityToFollow == target)
                {
                    nearestEntity = null;
                    break;
                }
                float distance = follower.DistanceTo(target);
                if (distance < nearestDistance)
                {
                    nearestDistance = distance;
                    nearestEntity = target;
                }
            }
            // Null when no followable entity is in range.
            follower.followComponent.queuedEntityToFollow = nearestEntity;
        }
    }

    private List<LevelEntity> TargetsToFollow(LevelEntity entity, Collider2D[] colliders, int collidersCount)
    {
        List<LevelEntity> targets = new List<LevelEntity>(); 
        for (int i = 0; i < collidersCount; i++)
        {
            // Skips colliders without a LevelEntity, the follower itself, and entities its follow
            // component rejects.
            LevelEntity target = colliders[i].GetComponent<LevelEntity>();
            if (target != null && entity != target && entity.followComponent.ShouldFollow(target))
            {
                targets.Add(target);
            }
        }
        return targets;
    }
    
    private void Step(List<LevelEntity> followers)
    {
        foreach (LevelEntity follower in followers)
        {
            Step(follower);
        }
    }

    /// <summary>
    /// Takes the first matching case. It adopts a new queued target, stops if the current target
    /// may no longer be followed, or clears the path when its start or end coordinate changed or it
    /// is blocked. Then, when the follower is idle and has a target, it follows along a path.
    /// </summary>
    private void Step(LevelEntity follower)
    {
        if (!follower.followComponent.ShouldUseAI())
        {
            return;
        }
            
        FollowComponent followComponent = follower.followComponent;
        
        Coordinate startCoordinate = follower.NearestCoordinate();
        // Null when there is no target; recomputed below if the target changes.
        Coordinate endCoordinate = followComponent.entityToFollow?.NearestCoordinate();

        if (followComponent.queuedEntityToFollow != null &&  
            followComponent.queuedEntityToFollow != followComponent.entityToFollow && 
            followComponent.ShouldFollow(followComponent.queuedEntityToFollow))
        {
            followComponent.entityToFollow = followComponent.queuedEntityToFollow;
            followComponent.queuedEntityToFollow = null;
            endCoordinate = followComponent.entityToFollow.NearestCoordinate();
        }
        else if (!followComponent.ShouldFollow(followComponent.entityToFollow))
        {
            followComponent.StopFollowing();
        }
        else if (followComponent.PathStartCoordinate() != startCoordinate ||
                 followComponent.PathEndCoordinate() != endCoordinate ||
                 followComponent.IsPathBlocked())
        {
            followComponent.ClearPath();
        }
            
        // A follower that is already running an operation is left alone this tick.
        if (followComponent.entityToFollow != null && follower.CurrentOperation() == null)
        {
            followComponent.StartFollowing();
            if (followComponent.ShouldPopulatePath())
            {
                followComponent.PopulatePath(startCoordinate, endCoordinate);
            }
            if (followComponent.isFollowing && followComponent.HasPath())
            {
                followComponent.ExecuteActionForPath();
            }
        }
    }

    public void QueueFollowerForUpdate(LevelEntity follower)
    {
        if (!_queuedEntitiesForUpdate.Contains(follower))
        {
            _queuedEntitiesForUpdate.Add(follower);
        }
    }
    
    /// <summary>
    /// Disabling the system forgets every queued follower, so each one must be queued again.
    /// </summary>
    private void OnDisable()
    {
        _queuedEntitiesForUpdate.Clear();
    }
}
