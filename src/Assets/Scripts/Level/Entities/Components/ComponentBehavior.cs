/*
 * Keeps per-entity lookups of components so other code reads them through properties instead of
 * calling GetComponent again. CacheComponents fills every typed property and the effect map in one
 * pass, and those properties stay null until it runs. The poolable and synced-updatable arrays and
 * the environment also fill themselves lazily on first access. Effect components are keyed by
 * their type and exposed through four typed properties that look them up on each read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

public class ComponentBehavior : NetworkBehaviour
{
    /// <summary>
    /// Cached parent environment; the setter lets callers assign it directly instead of searching
    /// the hierarchy.
    /// </summary>
    private LevelEnvironment _environment;
    private IPoolable[] _poolableComponents;
    private ISyncedUpdatable[] _syncedUpdatableComponents;
    public LevelEnvironment environment
    {
        get
        {
            // A destroyed environment also counts as null here and triggers a fresh search. With
            // no LevelEnvironment above this object, the search repeats on every read.
            if (_environment == null)
                _environment = GetComponentInParent<LevelEnvironment>();
            return _environment;
        }
        set { _environment = value; }
    }

    public void CacheComponents()
    {
        // These three calls are independent and each rebuilds its own cache from scratch, so
        // calling CacheComponents again refreshes everything after components change.
        CachePoolableComponents();
        CacheSyncedUpdatableComponents();
        CacheEffectComponents();

        // Each GetComponent below searches only this GameObject, so a component that sits on a
        // child leaves its property null.
        sorter = GetComponent<LevelEntitySorter>();
        positionTracker = GetComponent<PositionTracker>();
        easingComponent = GetComponent<EasingComponent>();
        followCostComponent = GetComponent<FollowCostComponent>();
        collider2D = GetComponent<Collider2D>();
        movementComponent = GetComponent<MovementComponent>();
        freeMovementComponent = GetComponent<FreeMovementComponent>();
        moveAnimationComponent = GetComponent<MoveAnimationComponent>();
        groundComponent = GetComponent<GroundComponent>();
        offGroundComponent = GetComponent<OffGroundComponent>();
        groundedComponent = GetComponent<GroundedComponent>();
        groundedDelegateComponent = GetComponent<GroundedDelegateComponent>();
        destroyComponent = GetComponent<DestroyComponent>();
        triggerComponent = GetComponent<TriggerComponent>();
        pushComponent = GetComponent<PushComponent>();
        collisionComponent = GetComponent<CollisionComponent>();
        characterComponent = GetComponent<CharacterComponent>();
        specialComponent = GetComponent<SpecialComponent>();
        obstacleComponent = GetComponent<ObstacleComponent>();
        itemComponent = GetComponent<ItemComponent>();
        tilesetComponent = GetComponent<TilesetComponent>();
        flatnessComponent = GetComponent<FlatnessComponent>();
        explosionComponent = GetComponent<ExplosionComponent>();
        floatableComponent = GetComponent<FloatableComponent>();
        positionalMovementComponent = GetComponent<PositionalMovementComponent>();
        rotationalMovementComponent = GetComponent<RotationalMovementComponent>();
        linkableComponent = GetComponent<LinkableComponent>();
        attackComponent = GetComponent<AttackComponent>();
        itemInventoryComponent = GetComponent<ItemInventoryComponent>();
        projectileShooterComponent = GetComponent<ProjectileShooterComponent>();
        followComponent = GetComponent<FollowComponent>();
        crownComponent = GetComponent<CrownComponent>();
        toggleComponent = GetComponent<ToggleComponent>();
        toggleEngineComponent = GetComponent<ToggleEngineComponent>();
        switchComponent = GetComponent<SwitchComponent>();
        materialComponent = GetComponent<MaterialComponent>();
        containerComponent = GetComponent<ContainerComponent>();
        containableComponent = GetComponent<ContainableComponent>();
        skinComponent = GetComponent<SkinComponent>();
        bloodDisplayComponent = GetComponent<BloodDisplayComponent>();
        directionalSkeletonComponent = GetComponent<DirectionalSkeletonComponent>();
        skeletonAnimationComponent = GetComponent<SkeletonAnimationComponent>();
        sinkableComponent = GetComponent<SinkableComponent>();
    }

    public IPoolable[] poolableComponents
    {
        get
        {
            // Filled on first access if CacheComponents has not run yet.
            if (_poolableComponents == null)
                CachePoolableComponents();
            return _poolableComponents;
        }
    }

    public void CachePoolableComponents()
    {
        // Searches this GameObject and all children, inactive ones included, keeps the IPoolable
        // ones and sorts them ascending by PoolPriority. OrderBy is stable, so priorities 2, 0, 2
        // become 0, 2, 2 with the two 2s still in hierarchy order.
        _poolableComponents = GetComponentsInChildren<MonoBehaviour>(true).OfType<IPoolable>()
            .OrderBy(poolable => poolable.PoolPriority).ToArray();
    }
    public ISyncedUpdatable[] syncedUpdatableComponents
    {
        get
        {
            if (_syncedUpdatableComponents == null)
                CacheSyncedUpdatableComponents();
            return _syncedUpdatableComponents;
        }
    }

    public void CacheSyncedUpdatableComponents()
    {
        // Same search as CachePoolableComponents, but the result stays in hierarchy order.
        _syncedUpdatableComponents = GetComponentsInChildren<MonoBehaviour>(true).OfType<ISyncedUpdatable>().ToArray();
    }

    public Dictionary<EffectComponent.Type, EffectComponent> effectComponentByType { get; private set; }

    public void CacheEffectComponents()
    {
        // A new dictionary on each call, so components removed since the last cache drop out.
        effectComponentByType = new Dictionary<EffectComponent.Type, EffectComponent>();
        var effectComponents = GetComponents<EffectComponent>();
        foreach (var effectComponent in effectComponents)
            effectComponentByType[effectComponent.type] = effectComponent;
    }

    public EffectComponent GetEffectComponent(EffectComponent.Type type)
    {
        // Returns null for a type with no component instead of throwing. effectComponentByType is
        // null until CacheEffectComponents has run.
        return effectComponentByType.ContainsKey(type) ? effectComponentByType[type] : null;
    }

    public IEnumerable<EffectComponent> EffectComponentsEnumerator()
    {
        // The iterator body first runs on the first MoveNext, so it reads whichever dictionary is
        // current at that moment.
        var effectComponents = effectComponentByType.Values;
        foreach (var effectComponent in effectComponents)
            yield return effectComponent;
    }

    /// <summary>
    /// These four look up the map on every read, and the as cast gives null if the component stored
    /// for that type is of another class.
    /// </summary>
    public BurnableComponent burnableComponent => GetEffectComponent(EffectComponent.Type.Burnable) as BurnableComponent;
    public FreezableComponent freezableComponent => GetEffectComponent(EffectComponent.Type.Freezable) as FreezableComponent;
    public PoisonableComponent poisonableComponent => GetEffectComponent(EffectComponent.Type.Poisonable) as PoisonableComponent;
    public CharmableComponent charmableComponent => GetEffectComponent(EffectComponent.Type.Charmable) as CharmableComponent;
    /// <summary>
    /// Private setters mean these change only through CacheComponents.
    /// </summary>
    public Collider2D collider2D { get; private set; }
    public MovementComponent movementComponent { get; private set; }
    public FreeMovementComponent freeMovementComponent { get; private set; }
    public MoveAnimationComponent moveAnimationComponent { get; private set; }
    public GroundComponent groundComponent { get; private set; }
    public OffGroundComponent offGroundComponent { get; private set; }
    public GroundedComponent groundedComponent { get; private set; }
    public GroundedDelegateComponent groundedDelegateComponent { get; private set; }
    public DestroyComponent destroyComponent { get; private set; }
    public TriggerComponent triggerComponent { get; private set; }
    public PushComponent pushComponent { get; private set; }
    public CollisionComponent collisionComponent { get; private set; }
    public CharacterComponent characterComponent { get; private set; }
    public SpecialComponent specialComponent { get; private set; }
    public ObstacleComponent obstacleComponent { get; private set; }
    public ItemComponent itemComponent { get; private set; }
    public TilesetComponent tilesetComponent { get; private set; }
    public FlatnessComponent flatnessComponent { get; private set; }
    public ExplosionComponent explosionComponent { get; private set; }
    public FloatableComponent floatableComponent { get; private set; }
    public PositionalMovementComponent positionalMovementComponent { get; private set; }
    /// <summary>
    /// A public field rather than a property, so other code can also assign it; CacheComponents
    /// still overwrites it.
    /// </summary>
    public RotationalMovementComponent rotationalMovementComponent;
    public LinkableComponent linkableComponent { get; private set; }
    public AttackComponent attackComponent { get; private set; }
    public ItemInventoryComponent itemInventoryComponent { get; private set; }
    public ProjectileShooterComponent projectileShooterComponent { get; private set; }
    public FollowComponent followComponent { get; private set; }
    public FollowCostComponent followCostComponent { get; private set; }
    public CrownComponent crownComponent { get; private set; }
    public ToggleComponent toggleComponent { get; private set; }
    public ToggleEngineComponent toggleEngineComponent { get; private set; }
    public SwitchComponent switchComponent { get; private set; }
    public MaterialComponent materialComponent { get; private set; }
    public ContainerComponent containerComponent { get; private set; }
    public ContainableComponent containableComponent { get; private set; }
    public SkinComponent skinComponent { get; private set; }
    public BloodDisplayComponent bloodDisplayComponent { get; private set; }
    public DirectionalSkeletonComponent directionalSkeletonComponent { get; private set; }
    public SkeletonAnimationComponent skeletonAnimationComponent { get; private set; }
    public SinkableComponent sinkableComponent { get; private set; }
    public EasingComponent easingComponent { get; private set; }
    public LevelEntitySorter sorter { get; private set; }
    public PositionTracker positionTracker { get; private set; }
}
