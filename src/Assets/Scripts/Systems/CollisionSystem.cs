/*
 * Steps 2D physics one fixed timestep per synced tick, then runs the collision callbacks queued
 * during that step in three phases: enter, stay, exit. Within each phase the callbacks are sorted
 * by sortId, so their run order does not depend on hash set iteration. HandleCollision decides how
 * two touching entities respond: a push if the pusher may push, otherwise a recoil that reverses
 * movement, re-eases, reverses ground underneath, or recoils a mover. Each reversal passes through
 * WillReverseFromCollision, which plays particles and sounds looked up by the unordered material
 * pair built in Awake. Collider pairs disabled through IgnoreCollision are recorded so ResetSystem
 * can re-enable them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using BravoNo;

public class CollisionSystem : MonoBehaviour, ISyncedUpdatableSystem
{
    /// <summary>
    /// Inspector entry linking two materials to collision effects; Awake stores the two as a set,
    /// so the order of materialA and materialB does not matter.
    /// </summary>
    [Serializable]
    public class MaterialPair
    {
        public MaterialComponent.Type materialA;
        public MaterialComponent.Type materialB;
        public GameObject[] particlesPrefabs;
        public AudioClip sound;
    }

    private LevelEnvironment _environment;

    public bool logCollisions;
    public bool logQueue;

    public MaterialPair[] materialCollisionPairs;

    /// <summary>
    /// Every pair passed to IgnoreCollision, kept so ResetSystem can turn collisions back on; the
    /// capacity of 100 only presizes the list.
    /// </summary>
    public List<IgnoredCollision> ignoredCollisions { get; } = new List<IgnoredCollision>(100);

    /// <summary>
    /// Per-phase queues filled between physics steps; being hash sets, equal
    /// QueuedCollisionCallback values collapse into one, by that type's equality.
    /// </summary>
    HashSet<QueuedCollisionCallback> _queuedEnterCallbacks = new HashSet<QueuedCollisionCallback>();
    HashSet<QueuedCollisionCallback> _queuedStayCallbacks = new HashSet<QueuedCollisionCallback>();
    HashSet<QueuedCollisionCallback> _queuedExitCallbacks = new HashSet<QueuedCollisionCallback>();

    /// <summary>
    /// Keyed by a set of materials through HashSetEqualityComparer, so a lookup built as {B, A} can
    /// find an entry stored as {A, B}; a pair naming the same material twice becomes the
    /// one-element set {A}.
    /// </summary>
    private Dictionary<HashSet<MaterialComponent.Type>, GameObject[]> _collisionParticlesPrefabsByMaterials
        = new Dictionary<HashSet<MaterialComponent.Type>, GameObject[]>
            (new HashSetEqualityComparer<MaterialComponent.Type>());

    private Dictionary<HashSet<MaterialComponent.Type>, AudioClip> _collisionSoundByMaterials
        = new Dictionary<HashSet<MaterialComponent.Type>, AudioClip>(new HashSetEqualityComparer<MaterialComponent.Type>());

    /// <summary>
    /// Resolved on first access from the same GameObject and cached; it yields null if no
    /// LevelEnvironment is attached there.
    /// </summary>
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

    void Log(LevelEntity entity, string message)
    {
        if (logCollisions) GameplayManager.TickLog(this, entity, message);
    }

    /// <summary>
    /// Later pairs with the same two materials overwrite earlier ones; a pair with no prefabs or no
    /// sound adds no entry for that effect.
    /// </summary>
    void Awake()
    {
        foreach (MaterialPair materialPair in materialCollisionPairs)
        {
            HashSet<MaterialComponent.Type> materialSet = new HashSet<MaterialComponent.Type>
            {
                materialPair.materialA, materialPair.materialB
            };
            if (!materialPair.particlesPrefabs.IsEmpty())
            {
                _collisionParticlesPrefabsByMaterials[materialSet] = materialPair.particlesPrefabs;
            }
            if (materialPair.sound != null)
            {
                _collisionSoundByMaterials[materialSet] = materialPair.sound;
            }
        }
    }

    /// <summary>
    /// Drops pending callbacks, re-enables every recorded collider pair, then forgets them, so
    /// physics collision state is back to its defaults.
    /// </summary>
    void ISyncedUpdatableSystem.ResetSystem()
    {
        ClearQueuedCallbacks();
        foreach (IgnoredCollision ignoredCollision in ignoredCollisions)
        {
            Physics2D.IgnoreCollision(ignoredCollision.colliderA, ignoredCollision.colliderB, false); ;
        }
        ignoredCollisions.Clear();
    }

    void ClearQueuedCallbacks()
    {
        _queuedEnterCallbacks.Clear();
        _queuedStayCallbacks.Clear();
        _queuedExitCallbacks.Clear();
    }

    /// <summary>
    /// Callbacks queued while this step runs are handled only afterwards, in order, by
    /// RunQueuedCollisions.
    /// </summary>
    void ISyncedUpdatableSystem.SyncedUpdate()
    {
        Physics2D.Simulate(Time.fixedDeltaTime);
        RunQueuedCollisions();
    }

    /// <summary>
    /// Both passes go through IgnoreCollision, so every pair they disable is recorded for
    /// ResetSystem.
    /// </summary>
    public void IgnoreEntityCollisions()
    {
        IgnoreGroundCollisions();
        IgnoreFollowSensorCollisions();
    }

    /// <summary>
    /// For each isGround ground, disables contact with every saw body and its attack sensor, every
    /// river, and each grounded entity that centers onto ground but has no movement component.
    /// Example: 10 grounds, 3 saws, 2 rivers and 5 such grounded entities give 10 × (6 + 2 + 5) =
    /// 130 recorded pairs.
    /// </summary>
    void IgnoreGroundCollisions()
    {
        Saw[] saws = environment.GetComponentsInChildren<Saw>();
        RiverCollisionComponent[] rivers = environment.GetComponentsInChildren<RiverCollisionComponent>();
        GroundComponent[] gruondComponents = environment.GetComponentsInChildren<GroundComponent>();
        GroundedComponent[] groundedComponents = environment.GetComponentsInChildren<GroundedComponent>();
        foreach (GroundComponent groundComponent in gruondComponents)
        {
            if (!groundComponent.isGround) continue;

            Collider2D groundCollider = groundComponent.entity.collider2D;
            foreach (Saw saw in saws)
            {
                IgnoreCollision(groundCollider, saw.entity.collider2D);
                IgnoreCollision(groundCollider, saw.entity.attackComponent.attackSensor.GetComponent<Collider2D>());

            }
            foreach (RiverCollisionComponent river in rivers)
            {
                IgnoreCollision(groundCollider, river.entity.collider2D);
            }

            foreach (GroundedComponent groundedComponent in groundedComponents)
            {
                // Such an entity ignores every isGround collider, not only the one it centers
                // onto.
                if (groundedComponent.groundEntityToCenterTo != null &&
                    groundedComponent.entity.movementComponent == null)
                {
                    IgnoreCollision(groundCollider, groundedComponent.entity.collider2D);
                }
            }
        }
    }

    /// <summary>
    /// Every follow sensor ignores each level entity that lacks a CharacterComponent, so among
    /// entities only characters can touch a sensor.
    /// </summary>
    void IgnoreFollowSensorCollisions()
    {
        FollowSensor[] followSensors = environment.GetComponentsInChildren<FollowSensor>();
        foreach (LevelEntity entity in environment.EntityEnumerator())
        {
            if (entity.GetComponent<CharacterComponent>() != null) continue;

            foreach (FollowSensor followSensor in followSensors)
            {
                IgnoreCollision(followSensor.GetComponent<Collider2D>(), entity.collider2D);
            }
        }
    }

    /// <summary>
    /// No duplicate check: the same pair ignored twice is recorded twice.
    /// </summary>
    public void IgnoreCollision(Collider2D colliderA, Collider2D colliderB)
    {
        Physics2D.IgnoreCollision(colliderA, colliderB, true);
        ignoredCollisions.Add(new IgnoredCollision { colliderA = colliderA, colliderB = colliderB });
    }

    /// <summary>
    /// Prints a phase header and one line per callback, only when logQueue is on and the list is
    /// not empty.
    /// </summary>
    private void LogQueue(string phase, IEnumerable<QueuedCollisionCallback> queuedCallbacks)
    {
        if (logQueue && queuedCallbacks.Any())
        {
            GameplayManager.TickLog(this, phase);
            foreach (QueuedCollisionCallback queuedCallback in queuedCallbacks)
            {
                this.Log(queuedCallback.Description);
            }
        }
    }

    /// <summary>
    /// Contacts whose other side has no LevelEntity are dropped. The callback later receives its
    /// own QueuedCollisionCallback.
    /// </summary>
    public void QueueCollisionEnter(LevelEntity entity,
        LevelEntity otherEntity,
        MonoBehaviour callingComponent,
        Action<QueuedCollisionCallback> Callback)
    {
        if (otherEntity != null)
        {
            _queuedEnterCallbacks.Add(new QueuedCollisionCallback(entity, otherEntity, callingComponent, Callback));
        }
    }

    /// <summary>
    /// Same as QueueCollisionEnter, for the stay phase.
    /// </summary>
    public void QueueCollisionStay(LevelEntity entity,
        LevelEntity otherEntity,
        MonoBehaviour callingComponent,
        Action<QueuedCollisionCallback> Callback)
    {
        if (otherEntity != null)
        {
            _queuedStayCallbacks.Add(new QueuedCollisionCallback(entity, otherEntity, callingComponent, Callback));
        }
    }

    /// <summary>
    /// Same as QueueCollisionEnter, for the exit phase.
    /// </summary>
    public void QueueCollisionExit(LevelEntity entity,
        LevelEntity otherEntity,
        MonoBehaviour callingComponent,
        Action<QueuedCollisionCallback> Callback)
    {
        if (otherEntity != null)
        {
            _queuedExitCallbacks.Add(new QueuedCollisionCallback(entity, otherEntity, callingComponent, Callback));
        }
    }

    /// <summary>
    /// Phases run Enter, Stay, then Exit, and all three queues are cleared at the end. Work a
    /// callback queues into a later phase of this tick still runs; work queued into a phase that
    /// has already run is lost to the clear.
    /// </summary>
    public void RunQueuedCollisions()
    {
        if (!_queuedEnterCallbacks.IsEmpty())
        {
            SortAndRunCallbacksByObjectId("Enter", _queuedEnterCallbacks);
        }
        if (!_queuedStayCallbacks.IsEmpty())
        {
            SortAndRunCallbacksByObjectId("Stay", _queuedStayCallbacks);
        }
        if (!_queuedExitCallbacks.IsEmpty())
        {
            SortAndRunCallbacksByObjectId("Exit", _queuedExitCallbacks);
        }
        ClearQueuedCallbacks();
    }

    /// <summary>
    /// Copies the set to a list, drops invalid entries, sorts the rest by sortId, logs them, and
    /// invokes each entry that is still valid.
    /// </summary>
    private void SortAndRunCallbacksByObjectId(string phase, HashSet<QueuedCollisionCallback> queuedCallbacks)
    {
        List<QueuedCollisionCallback> callbacks = queuedCallbacks.ToList();

        // Removal happens on the copy while the set is iterated, so the collection being
        // enumerated is never modified.
        foreach (QueuedCollisionCallback queuedCallback in queuedCallbacks)
        {
            // A stay pair needs both sides to agree: if either collisionComponent declines stay
            // handling with the other, the pair is dropped.
            if (!queuedCallback.IsValid() ||
                (phase == "Stay" &&
                (!queuedCallback.entity.collisionComponent.ShouldHandleCollisionStay(queuedCallback.otherEntity) ||
                !queuedCallback.otherEntity.collisionComponent.ShouldHandleCollisionStay(queuedCallback.entity))))
            {
                Log(queuedCallback.entity, "Removing queued callback: " + queuedCallback.Description);
                callbacks.Remove(queuedCallback);
            }
        }

        callbacks.Sort(delegate (QueuedCollisionCallback a, QueuedCollisionCallback b)
        {
            // Ordinal comparison ignores culture; for example "B10" sorts before "B9" because '1'
            // < '9'.
            return string.Compare(a.sortId, b.sortId, StringComparison.Ordinal);
        });

        LogQueue(phase, callbacks);

        foreach(QueuedCollisionCallback queuedCallback in callbacks)
        {
            // Checked again because an earlier callback in this loop may have changed state and
            // made a later entry invalid.
            if (queuedCallback.IsValid())
            {
                queuedCallback.Callback.Invoke(queuedCallback);
            }
        }
    }

    /// <summary>
    /// Enter and stay share one push/recoil path, so a lasting contact can trigger the response
    /// again through stay.
    /// </summary>
    public void CollisionEnter(LevelEntity entity, LevelEntity otherEntity)
    {
        HandleCollision(entity, otherEntity);
    }

    public void CollisionStay(LevelEntity entity, LevelEntity otherEntity)
    {
        HandleCollision(entity, otherEntity);
    }

    /// <summary>
    /// Tries a push first, which needs a push operation, permission to push, and the target's
    /// movement accepting the queued operation. Otherwise, if otherEntity recoils colliders, both
    /// recoil sounds play and the first matching case applies: reverse positional movement, reverse
    /// a saw's rotation, move an easing target one step further, reverse ground under an entity
    /// with movement disabled, reverse ground under a stalled mover, or recoil the mover.
    /// </summary>
    void HandleCollision(LevelEntity entity, LevelEntity otherEntity)
    {
        // Pairs rejected here get neither a push nor a recoil.
        if (!entity.collisionComponent.IsCompatibleForRecoil(otherEntity)) { return; }

        MoveOperation pushOperation = null;
        if (entity.pushComponent != null && otherEntity.movementComponent != null)
        {
            pushOperation = entity.pushComponent.MoveOperationForPush(otherEntity);
        }
        if (pushOperation != null &&
            entity.pushComponent.ShouldPushEntity(otherEntity) && otherEntity.movementComponent.ShouldQueueMoveOperation(pushOperation))
        {
            Log(entity, "Pushing " + otherEntity.DescriptionShort);
            entity.pushComponent.Push(otherEntity, pushOperation);
        }
        else if (otherEntity.collisionComponent.ShouldRecoilCollidingEntity(entity))
        {
            // These sounds play for every recoil case below, even when the ground-reversal case
            // ends up reversing nothing.
            if (otherEntity.collisionComponent.recoilingOtherEntitySound != null)
            {
                otherEntity.PlayOneOffSoundEffect(otherEntity.collisionComponent.recoilingOtherEntitySound);
            }
            if (entity.collisionComponent.recoiledByOtherEntitySound != null)
            {
                entity.PlayOneOffSoundEffect(entity.collisionComponent.recoiledByOtherEntitySound);
            }


            // otherEntity is passed as the reverser, so its collision component and material
            // effects are used for the reversal.
            if (entity.HasActivePositionalMovement())
            {
                Log(otherEntity, "Reversing positional movement: " + entity.DescriptionShort);
                WillReverseFromCollision(otherEntity, entity);
                entity.positionalMovementComponent.Reverse();
            }
            else if (entity.HasActiveRotationalMovement() &&
                entity.ObstacleType() == ObstacleComponent.Type.Saw)
            {
                Log(otherEntity, "Reversing rotational movement: " + entity.DescriptionShort);
                WillReverseFromCollision(otherEntity, entity);
                entity.rotationalMovementComponent.ReverseByEntity(entity);
                ReverseGroundEntityToCenterToIfNeeded(entity, otherEntity);
            }
            else if (entity.IsEasingIntoPosition())
            {
                Log(otherEntity, "Recoiling easing entity: " + entity.DescriptionShort);
                WillReverseFromCollision(otherEntity, entity);
                Direction direction = otherEntity.collisionComponent.DirectionForRecoil(entity);
                Vector2 ourNewEnd = (Vector2)entity.easingComponent.positioner.end;
                ourNewEnd += direction.ToVector2();
                entity.EaseIntoPosition(ourNewEnd);
            }
            else if (!entity.IsMovementComponentEnabled())
            {
                // if we don't have movement then we'll just reverse ground under us
                // if present
                ReverseGroundEntityToCenterToIfNeeded(entity, otherEntity);
            }
            else if (!entity.movementComponent.IsMoving() && ShouldReverseGroundEntityUnder(entity, otherEntity))
            {
                // if we can't move because something else is occupying our space
                // then reverse whatever is under us
                ReverseGroundEntityUnder(entity, otherEntity);
            }
            else
            {
                Log(otherEntity, "Recoiling moveable entity: " + entity.DescriptionShort);
                WillReverseFromCollision(otherEntity, entity);
                entity.RecoilMoveByEntity(otherEntity);
            }
        }
    }

    /// <summary>
    /// Does nothing unless ShouldReverseGroundEntityUnder agrees.
    /// </summary>
    void ReverseGroundEntityToCenterToIfNeeded(LevelEntity entity, LevelEntity otherEntity)
    {
        if (ShouldReverseGroundEntityUnder(entity, otherEntity))
        {
            ReverseGroundEntityUnder(entity, otherEntity);
        }
    }

    // Checks to see if we should reverse ground under the entity before trying to recoil it
    bool ShouldReverseGroundEntityUnder(LevelEntity entity, LevelEntity otherEntity)
    {
        // Requires moving ground under entity, entity moving toward otherEntity, and either
        // otherEntity not on ground linked to it or a valid separate mover. Example: two entities
        // on the same moving platform give false unless such a mover exists, so the platform is
        // not reversed by its own riders touching.
        LevelEntity groundEntity = entity.GroundEntityToCenterTo(true);
        if (groundEntity != null && groundEntity.HasActivePositionalMovement())
        {
            // if another moving ground entity is overlapping us, don't try to reverse more than once
            LevelEntity otherGroundEntity = otherEntity.GroundEntityToCenterTo(true);
            bool otherEntityIsOnGround = otherGroundEntity != null && otherGroundEntity.IsLinkedTo(groundEntity);
            bool hasValidMover = HasValidMoverForGroundReversal(otherEntity, entity, groundEntity);
            ColliderInfo colliderInfo = new ColliderInfo(entity);
            bool isMovingTowardsOtherEntity = colliderInfo.IsMovingTowards(otherEntity);
            return isMovingTowardsOtherEntity && (!otherEntityIsOnGround || hasValidMover);
        }
        return false;
    }

    /// <summary>
    /// Both callers check ShouldReverseGroundEntityUnder first, which returns true only with a
    /// non-null ground entity.
    /// </summary>
    void ReverseGroundEntityUnder(LevelEntity entity, LevelEntity otherEntity)
    {
        Log(otherEntity, "Reversing ground entity under: " + entity.DescriptionShort);
        WillReverseFromCollision(otherEntity, entity);
        LevelEntity groundEntity = entity.GroundEntityToCenterTo(true);
        groundEntity.positionalMovementComponent.Reverse();
    }

    /// <summary>
    /// True when entity's current operation comes from a mover that is not entityToIgnore, has
    /// movement disabled, and is not centered on ground linked to groundEntity.
    /// </summary>
    bool HasValidMoverForGroundReversal(LevelEntity entity, LevelEntity entityToIgnore, LevelEntity groundEntity)
    {
        MoveOperation operation = entity.CurrentOperation();
        bool moverIsValid = operation != null && operation.mover != null &&
            operation.mover != entityToIgnore && !operation.mover.IsMovementComponentEnabled();

        bool isAlreadyLinkedToGroundEntity = false;
        if (moverIsValid)
        {
            LevelEntity ourGroundToCenter = operation.mover.GroundEntityToCenterTo(true);
            isAlreadyLinkedToGroundEntity = ourGroundToCenter != null && ourGroundToCenter.IsLinkedTo(groundEntity);
        }
        return moverIsValid && !isAlreadyLinkedToGroundEntity;
    }

    /// <summary>
    /// Notifies the reverser's collision component, then spawns each configured prefab and plays
    /// the sound for the pair of materials, when either is configured.
    /// </summary>
    public void WillReverseFromCollision(LevelEntity reverser, LevelEntity reversee)
    {
        reverser.collisionComponent.WillCauseMovementReversal(reversee);

        HashSet<MaterialComponent.Type> materials = new HashSet<MaterialComponent.Type>
        {
            reversee.materialComponent.type, reverser.materialComponent.type
        };

        if (_collisionParticlesPrefabsByMaterials.ContainsKey(materials))
        {
            GameObject[] prefabs = _collisionParticlesPrefabsByMaterials[materials];
            foreach (GameObject prefab in prefabs)
            {
                DisplayCollisionParticles(reverser, reversee, prefab);
            }
        }

        if (_collisionSoundByMaterials.ContainsKey(materials))
        {
            AudioClip sound = _collisionSoundByMaterials[materials];
            reverser.PlayOneOffSoundEffect(sound);
        }
    }

    /// <summary>
    /// Spawned under the environment at the reverser's bounds point nearest the reversee, 0.1 lower
    /// for ground reversers and 0.25 higher otherwise. Sorting order is one below the reversee, or
    /// three below when the reversee's center sits under the spawn point: 10 gives 9, or 7.
    /// </summary>
    void DisplayCollisionParticles(LevelEntity reverser, LevelEntity reversee, GameObject particlesPrefab)
    {
        float verticalOffset = reverser.IsGround() ? -0.1f : 0.25f;
        Vector2 position = ClosestPoint(reverser, reversee) + new Vector2(0, verticalOffset);
        GameObject instance = Instantiate(particlesPrefab, position, Quaternion.identity, reverser.environment.transform);

        Renderer renderer = instance.GetComponent<Renderer>();
        renderer.sortingOrder = reversee.sorter.sortingOrder - 1;
        if (reversee.WorldCenter().y < position.y)
        {
            renderer.sortingOrder -= 2; // put particles behind entity they're hitting
        }
        renderer.sortingLayerName = reversee.sorter.sortingLayerName;
    }

    public Vector2 ClosestPoint(LevelEntity reverser, LevelEntity reversee)
    {
        // If the reversee's center lies inside the reverser's bounds, that center itself is
        // returned.
        return reverser.collider2D.bounds.ClosestPoint(reversee.WorldCenter());
    }

    /// <summary>
    /// Only characters with a solid collision component pick items up, and the item entity is
    /// removed from the environment right after.
    /// </summary>
    public void CollisionEnter(ItemComponent item, CharacterComponent character)
    {
        if (character.entity.collisionComponent.isSolid)
        {
            item.PickUpByEntity(character.entity);
            item.entity.environment.RemoveEntity(item.entity);
        }
    }

    /// <summary>
    /// One disabled collider pair, re-enabled by ResetSystem.
    /// </summary>
    public class IgnoredCollision
    {
        public Collider2D colliderA;
        public Collider2D colliderB;
    }
}
