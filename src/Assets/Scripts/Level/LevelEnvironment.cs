/*
 * Keeps every entity of a loaded level as a direct child, indexes them by tile object id and by
 * start coordinate, and runs a fixed-order per-tick update over their components and over the
 * environment's systems. Awake turns the configured type names into one component list per type
 * and a system list. Entities must be added only after that, since registration looks up those
 * lists. AddLevelEntity places an entity, registers it in both indexes and the update lists, and
 * settles its landing and ground. RemoveEntity undoes each of those steps and returns it to the
 * factory pool. The query methods combine Physics2D overlaps, filtered to direct children, with
 * the coordinate index.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Linq;
using BravoNo;
using UnityEngine.Events;

/// <summary>
/// Lets spawning code decide, per tile object, whether it is created through the network instead of
/// locally. Awake assigns this class's own all-false implementation, so a different delegate has to
/// be set after Awake or it is overwritten.
/// </summary>
public interface ILevelEnvironmentDelegate
{
  bool IsNetworkActive();
  bool IsNetworkSpawnable(TileObject tileObject, LevelDefinition levelDefinition);
  bool ShouldNetworkSpawn(TileObject tileObject);
  void NetworkSpawn(TileObject tileObject);
}

public class LevelEnvironment : MonoBehaviour, ILevelEnvironmentDelegate, ILevelEntityTracker
{
  /// <summary>
  /// Gates the add, remove and per-type count log lines.
  /// </summary>
  [ReadOnly] public bool logAddAndRemove;
  public HUDCanvas hudCanvas;
  public Canvas levelCanvas;
  public LimitedObjectDestroyer debrisTracker;
  public LimitedObjectDestroyer decalTracker;
  public GameState gameState;

  /// <summary>
  /// Assembly-qualified or namespace-qualified names that Type.GetType resolves in Awake. A
  /// registered component's concrete runtime type must match one of them, because
  /// AddSyncedUpdatableComponent indexes the dictionary by that type. A name that does not resolve
  /// gives a null type, and using null as a dictionary key throws.
  /// </summary>
  public List<string> syncedUpdateComponentOrderStrings = new List<string>();
  /// <summary>
  /// Component names looked up on this GameObject in Awake. Their list order is the order in which
  /// SyncedUpdate runs the systems, after all entity components.
  /// </summary>
  public List<string> syncedUpdateSystemOrderStrings = new List<string>();
  /// <summary>
  /// When false, entities are neither registered in nor removed from the per-type lists, and
  /// SyncedUpdate returns at once.
  /// </summary>
  public bool syncedUpdatesEnabled = true;
  public BoolEvent onAnimationsPauseUpdated = new BoolEvent();

  public ILevelEnvironmentDelegate Delegate;

  /// <summary>
  /// Each system property fetches its component from this GameObject on first use and caches it.
  /// Unity's overloaded null check makes a destroyed component be fetched again.
  /// </summary>
  DestroySystem _destroySystem;
  public DestroySystem destroySystem
  {
    get
    {
      if (_destroySystem == null) _destroySystem = GetComponent<DestroySystem>();
      return _destroySystem;
    }
  }

  CollisionSystem _collisionSystem;
  public CollisionSystem collisionSystem
  {
    get
    {
      if (_collisionSystem == null) _collisionSystem = GetComponent<CollisionSystem>();
      return _collisionSystem;
    }
  }

  ExplosionSystem _explosionSystem;
  public ExplosionSystem explosionSystem
  {
    get
    {
      if (_explosionSystem == null) _explosionSystem = GetComponent<ExplosionSystem>();
      return _explosionSystem;
    }
  }

  TilesetSystem _tilesetSystem;
  public TilesetSystem tilesetSystem
  {
    get
    {
      if (_tilesetSystem == null) _tilesetSystem = GetComponent<TilesetSystem>();
      return _tilesetSystem;
    }
  }

  MovementSystem _movementSystem;
  public MovementSystem movementSystem
  {
    get
    {
      if (_movementSystem == null) _movementSystem = GetComponent<MovementSystem>();
      return _movementSystem;
    }
  }

  MoveLandingProjector _moveLandingProjector;
  public MoveLandingProjector moveLandingProjector
  {
    get
    {
      if (_moveLandingProjector == null) _moveLandingProjector = GetComponent<MoveLandingProjector>();
      return _moveLandingProjector;
    }
  }

  AttackSystem _attackSystem;
  public AttackSystem attackSystem
  {
    get
    {
      if (_attackSystem == null) _attackSystem = GetComponent<AttackSystem>();
      return _attackSystem;
    }
  }

  FollowSystem _followSystem;
  public FollowSystem followSystem
  {
    get
    {
      if (_followSystem == null) _followSystem = GetComponent<FollowSystem>();
      return _followSystem;
    }
  }

  DecalApplicator _decalApplicator;
  public DecalApplicator decalApplicator
  {
    get
    {
      if (_decalApplicator == null) _decalApplicator = GetComponent<DecalApplicator>();
      return _decalApplicator;
    }
  }

  AudioSystem _audioSystem;
  public AudioSystem audioSystem
  {
    get
    {
      if (_audioSystem == null) _audioSystem = GetComponent<AudioSystem>();
      return _audioSystem;
    }
  }

  /// <summary>
  /// Holds the resolved types at the same indexes as syncedUpdateComponentOrderStrings.
  /// LogSyncedUpdateComponentCounts pairs the two lists by index.
  /// </summary>
  List<Type> _syncedUpdateComponentOrderStrings = new List<Type>();
  /// <summary>
  /// One list per configured type. SyncedUpdate walks the dictionary type by type, and within a
  /// type in list order.
  /// </summary>
  Dictionary<Type, List<ISyncedUpdatable>> _syncedUpdateComponentsByType = new Dictionary<Type, List<ISyncedUpdatable>>();
  /// <summary>
  /// One entity per tile object id. A second add with the same id throws.
  /// </summary>
  Dictionary<string, LevelEntity> _entityByObjectId = new Dictionary<string, LevelEntity>();
  /// <summary>
  /// Entities grouped by their tile object's start coordinate. A key is removed as soon as its list
  /// empties, so a present key always has at least one entity.
  /// </summary>
  Dictionary<Coordinate, List<LevelEntity>> _entitiesByStartCoordinate = new Dictionary<Coordinate, List<LevelEntity>>();
  List<ISyncedUpdatableSystem> _syncedUpdatableSystems = new List<ISyncedUpdatableSystem>();
  /// <summary>
  /// Null while AddLevelEntities(LevelDefinition) is loading a level, so only entities added after
  /// the initial load are tracked here.
  /// </summary>
  List<LevelEntity> _entitiesAddedDuringGameplay;


  /// <summary>
  /// Must run before any entity is added, because the per-type lists are only created here.
  /// </summary>
  void Awake()
  {
    Delegate = this;

    foreach (string systemTypeString in syncedUpdateSystemOrderStrings)
    {
      _syncedUpdatableSystems.Add(GetComponent(systemTypeString) as ISyncedUpdatableSystem);
    }

    foreach (string typeString in syncedUpdateComponentOrderStrings)
    {
      var type = System.Type.GetType(typeString);
      _syncedUpdateComponentOrderStrings.Add(type);
      _syncedUpdateComponentsByType[type] = new List<ISyncedUpdatable>();
    }
  }

  #region State Refresh
  /// <summary>
  /// Walks the child hierarchy rather than the id index. By default GetComponentsInChildren skips
  /// inactive objects.
  /// </summary>
  public void UpdateZOrders()
  {
    var entities = transform.GetComponentsInChildren<LevelEntity>();
    foreach (var entity in entities)
    {
      entity.sorter.UpdateSortingOrder();
    }
  }

  /// <summary>
  /// XORs the hashes of entities whose colliders lie within 3 units of the focus entity. Because
  /// XOR is order-free, two entities hashing 6 and 3 give 5 in either order, and two equal hashes
  /// cancel to 0. Only direct children of this environment count, because the radius query filters
  /// on parent.
  /// </summary>
  public int StateHash(LevelEntity focusEntity)
  {
    int hash = 0;

    var entitiesInRadius = EntitiesWithinRadius<LevelEntity>(3.0f, focusEntity.WorldCenter());

    entitiesInRadius.Sort((a, b) => a.CoordinateSortResult(b));

    foreach (var entity in entitiesInRadius)
    {
      if (ShouldIgnoreStateHash(entity)) continue;

      int entityHash = entity.StateHash();
      hash ^= entityHash;
    }

    return hash;
  }

  /// <summary>
  /// Leaves out ground objects whose destroy component is disabled and that have no positional
  /// movement.
  /// </summary>
  bool ShouldIgnoreStateHash(LevelEntity entity)
  {
    return entity.IsGroundObject() && !entity.IsDestroyComponentEnabled() && !entity.HasPositionalMovement();
  }

  /// <summary>
  /// Covers every indexed entity in coordinate order, unlike StateHash, which only looks within a
  /// radius. An entity adds text only when it has more than one state-hashable component.
  /// </summary>
  public string StateDescription()
  {
    string description = string.Empty;

    var sortedEntities = SortedEntities();
    foreach (var entity in sortedEntities)
    {
      if (ShouldIgnoreStateHash(entity)) continue;

      var hashables = entity.stateHashableComponents;
      if (hashables.Length > 1)
      {
        description += entity.StateDescription();
      }
    }

    return description;
  }

  #endregion

  #region Game State Updating
  /// <summary>
  /// Only broadcasts the flag. Each listener on the event applies the pause itself.
  /// </summary>
  public void SetAnimationsPaused(bool isPaused)
  {
    onAnimationsPauseUpdated.Invoke(isPaused);
  }
  #endregion

  #region TileObject Spawning

  /// <summary>
  /// Sorting tiles, and objects within each tile, fixes the insertion order, and that order also
  /// sets the order of each per-type update list. The returned list can hold null entries for
  /// network-spawned objects or objects the factory did not unpool.
  /// </summary>
  public List<LevelEntity> AddLevelEntities(LevelDefinition levelDefinition)
  {
    var entities = new List<LevelEntity>();
    // Suspends gameplay tracking during the load. The fresh list created afterwards starts
    // tracking only later additions.
    _entitiesAddedDuringGameplay = null;
    levelDefinition.SortTiles();
    foreach (var tile in levelDefinition.tiles)
    {
      entities.AddRange(AddLevelEntities(tile));
    }
    _entitiesAddedDuringGameplay = new List<LevelEntity>();
    return entities;
  }

  public LevelEntity[] AddLevelEntities(Tile tile)
  {
    tile.SortObjects();
    return AddLevelEntities(tile.objects);
  }

  public LevelEntity[] AddLevelEntities(IEnumerable<TileObject> tileObjects)
  {
    // Slots stay null for objects that are not created locally.
    var entities = new LevelEntity[tileObjects.Count()];
    for (int i = 0; i < tileObjects.Count(); i++)
    {
      var tileObject = tileObjects.ElementAt(i);

      // Once the network claims an object, no local entity is made. It is spawned only if
      // ShouldNetworkSpawn also agrees.
      if (Delegate.IsNetworkActive() && Delegate.IsNetworkSpawnable(tileObject, gameState.levelDefinition))
      {
        if (Delegate.ShouldNetworkSpawn(tileObject))
          Delegate.NetworkSpawn(tileObject);
      }
      else
      {
        entities[i] = AddLevelEntity(tileObject);
      }
    }

    return entities;
  }

  /// <summary>
  /// Default delegate behaviour: the network is never active, so every object takes the local path.
  /// </summary>
  bool ILevelEnvironmentDelegate.IsNetworkActive()
  {
    return false;
  }

  bool ILevelEnvironmentDelegate.IsNetworkSpawnable(TileObject tileObject, LevelDefinition levelDefinition)
  {
    return false;
  }

  bool ILevelEnvironmentDelegate.ShouldNetworkSpawn(TileObject tileObject)
  {
    return false;
  }

  void ILevelEnvironmentDelegate.NetworkSpawn(TileObject tileObject)
  {}

  /// <summary>
  /// Returns null, without registering anything, when the factory yields no entity. With TileSize
  /// 1, start coordinate (2,3) gives a center of (2.5,3.5), which AlignedPosition then re-snaps for
  /// the entity's alignment.
  /// </summary>
  public LevelEntity AddLevelEntity(TileObject tileObject, bool updateTileset = false)
  {
    var entity = LevelEntityFactory.Instance.UnpoolEntity(tileObject, this);
    if (entity != null)
    {
      var center = CenterForCoordinate(tileObject.startCoordinate);
      entity.transform.position = AlignedPosition(center, entity.alignment);
      AddLevelEntity(entity, updateTileset);
    }
    return entity;
  }

  /// <summary>
  /// Parenting comes first because the collider queries used below, such as GroundEntityAtPosition,
  /// only accept direct children. It also means a duplicate id that throws on the next check leaves
  /// the entity reparented but unregistered.
  /// </summary>
  public void AddLevelEntity(LevelEntity entity, bool updateTileset = false)
  {
    entity.transform.parent = transform;

    var tileObject = entity.tileObject;
    if (_entityByObjectId.ContainsKey(tileObject.id)) throw new Exception("Level already contains entity with tileObject id: " + tileObject.id);

    _entityByObjectId[tileObject.id] = entity;

    if (syncedUpdatesEnabled) AddSyncedUpdatableComponents(entity);

    var coordinate = tileObject.startCoordinate;
    if (_entitiesByStartCoordinate.ContainsKey(coordinate))
      _entitiesByStartCoordinate[coordinate].Add(entity);
    else
      _entitiesByStartCoordinate[coordinate] = new List<LevelEntity> {entity};

    // Only records the entity after the initial level load has finished.
    if (_entitiesAddedDuringGameplay != null) _entitiesAddedDuringGameplay.Add(entity);

    entity.sorter.UpdateSortingLayer(entity.tileObject.Layer);
    entity.sorter.UpdateSortingOrder();

    // The tileset is refreshed only when the caller asks and the entity has a tileset component.
    // It uses the current game state's level definition and the level theme.
    if (updateTileset && entity.tilesetComponent != null) entity.tilesetComponent.UpdateTileset(gameState.levelDefinition, gameState.level.Theme_);

    if (entity.followComponent != null) entity.followComponent.InitializePathfinder();

    // The landing is projected from the entity's world center. For the local player, the resulting
    // landing struct is also passed through the command call.
    if (entity.movementComponent != null)
    {
      var landing = moveLandingProjector.MoveLandingForEntity(entity, entity.WorldCenter());
      entity.movementComponent.currentLanding = landing;
      if (entity.isLocalPlayer) entity.movementComponent.CallCmdSetCurrentLandingStruct(entity.movementComponent.currentLandingStruct);
    }

    if (entity.groundedComponent != null)
    {
      // Ground is looked up at the entity's center among child entities with an isGround
      // GroundComponent. If nothing is there, the value is null.
      var ground = GroundEntityAtPosition(entity.WorldCenter());
      entity.groundedComponent.GroundTo(ground);
    }

    var groundToCenterOn = entity.GroundEntityToCenterTo();
    if (groundToCenterOn != null)
    {
      entity.transform.position = entity.AlignedPosition(groundToCenterOn.WorldCenter());
    }

    // Listeners run last, once every index and grounding step is done. Components on child objects
    // are included.
    var listeners = entity.GetComponentsInChildren<IEnvironmentAddListener>();
    foreach (var listener in listeners)
    {
      listener.OnEnvironmentDidAdd();
    }

    if (logAddAndRemove) GameplayManager.TickLog(this, entity, "Added to level");
  }

  void AddSyncedUpdatableComponents(LevelEntity entity)
  {
    foreach (var component in entity.syncedUpdatableComponents)
    {
      AddSyncedUpdatableComponent(entity, component);
    }
  }

  /// <summary>
  /// Uses the component's concrete runtime type, so a type missing from
  /// syncedUpdateComponentOrderStrings makes the dictionary lookup throw. Rabbit entities go to the
  /// front of their type's list and update before the others, until SortSyncedUpdatableComponents
  /// reorders it.
  /// </summary>
  public void AddSyncedUpdatableComponent(LevelEntity entity, ISyncedUpdatable component)
  {
    var type = component.GetType();
    var components = _syncedUpdateComponentsByType[type];

    if (entity.SpecialType() == SpecialComponent.Type.Rabbit)
      components.Insert(0, component);
    else
      components.Add(component);

    if (logAddAndRemove) this.Log(entity.entityName.Bracketed() + type.ToString().Bracketed() + " Added, total: " + components.Count);
  }

  /// <summary>
  /// Reorders each non-empty list by its entities' coordinate order. In the LevelEntity list each
  /// element is the entity itself. In every other list the elements must implement IEntityComponent
  /// to reach their entity.
  /// </summary>
  public void SortSyncedUpdatableComponents()
  {
    foreach (var kvp in _syncedUpdateComponentsByType)
    {
      if (kvp.Value.Any())
      {
        bool isLevelEntity = kvp.Key == typeof(LevelEntity);
        kvp.Value.Sort((a, b) =>
        {
          var aEntity = isLevelEntity ? a as LevelEntity : (a as IEntityComponent).entity;
          var bEntity = isLevelEntity ? b as LevelEntity : (b as IEntityComponent).entity;
          return aEntity.CoordinateSortResult(bEntity);
        });
      }
    }
  }

  #endregion

  #region Runtime Level Actions

  /// <summary>
  /// Only IPreSpawnSyncedUpdatable components update in this pass, but every active system still
  /// runs.
  /// </summary>
  public void PreSpawnSyncedUpdate()
  {
    SyncedUpdate(true);
  }

  /// <summary>
  /// Each active component is either removed, when ShouldStopUpdates says so, or updated with the
  /// gameplay tick and fixed delta time, never both. A removed component stays out until it is
  /// registered again. Systems run after all components.
  /// </summary>
  public void SyncedUpdate(bool preSpawnOnly = false)
  {
    if (!syncedUpdatesEnabled) return;

    int numberRemoved = 0;
    foreach (var component in ActiveSyncedUpdateComponents())
    {
      // This skip comes before the stop check, so other components are neither updated nor removed
      // during a pre-spawn pass.
      if (preSpawnOnly && !(component is IPreSpawnSyncedUpdatable)) continue;

      if (component.ShouldStopUpdates())
      {
        RemoveSyncedUpdatableComponent(component);
        numberRemoved++;
      }
      else
      {
        component.SyncedUpdate(GameplayManager.GameplayTick, Time.fixedDeltaTime);
      }
    }

    if (numberRemoved > 0) LogSyncedUpdateComponentCounts();

    foreach (var system in _syncedUpdatableSystems)
    {
      if ((system as MonoBehaviour).isActiveAndEnabled)
        system.SyncedUpdate();
    }
  }

  /// <summary>
  /// Each type's list is copied before iterating, so removing components during the update does not
  /// break the loop. Being lazy, it checks active state at the moment each item is reached. A
  /// component disabled earlier in the same tick is therefore skipped.
  /// </summary>
  IEnumerable<ISyncedUpdatable> ActiveSyncedUpdateComponents()
  {
    foreach (var pair in _syncedUpdateComponentsByType)
    {
      foreach (var component in pair.Value.ToArray())
      {
        if (NeedsSyncedUpdate(component))
        {
          yield return component;
        }
      }
    }
  }

  /// <summary>
  /// The component must be a Behaviour for the active check.
  /// </summary>
  bool NeedsSyncedUpdate(ISyncedUpdatable syncedUpdatableComponent)
  {
    return syncedUpdatableComponent != null && (syncedUpdatableComponent as Behaviour).isActiveAndEnabled;
  }

  public void RemoveAllEntities(List<GameObject> exceptObjects = null)
  {
    // Takes a copy because RemoveEntity edits the id index during the loop. Entities whose
    // GameObject is in exceptObjects are kept.
    var entities = _entityByObjectId.Values.ToList();

    foreach (var entity in entities)
    {
      if (!exceptObjects.IsEmpty() && exceptObjects.Contains(entity.gameObject))
        continue;

      RemoveEntity(entity);
    }
  }

  public void RemoveEntity(LevelEntity entity)
  {
    // Null entities and inactive GameObjects are ignored. After unregistering, the entity goes
    // back to the factory pool.
    if (entity == null || !entity.gameObject.activeSelf) return;
    
    RemoveEntityWithoutDestroy(entity);
    LevelEntityFactory.Instance.PoolEntity(entity);
  }

  /// <summary>
  /// Unregisters the entity but leaves its GameObject alone. Remove listeners run first, while the
  /// entity is still indexed and linked. Then links, attack targeting, grounding, both indexes, the
  /// gameplay list and the update lists are cleared in turn, and the environment reference is
  /// dropped last.
  /// </summary>
  public void RemoveEntityWithoutDestroy(LevelEntity entity)
  {
    if (logAddAndRemove) GameplayManager.TickLog(this, entity, "Removing from level");

    var listeners = entity.GetComponents<IEnvironmentRemoveListener>();
    foreach (var listener in listeners)
    {
      listener.OnEnvironmentWillRemove();
    }

    // Every linkable entity is told to drop any link to the removed one.
    foreach (var e in this.EntityEnumerator<LinkableComponent>())
    {
      e.linkableComponent.UnlinkEntity(entity);
    }
  
    attackSystem.RemoveTarget(entity);
    entity.groundedComponent?.UngroundFrom(entity.GroundEntityToCenterTo());
  
    // Looks the entity up by its current start coordinate. That coordinate must only change
    // through UpdateStartCoordinate, or the entity cannot be found here.
    var coordinate = entity.tileObject.startCoordinate;
    if (_entitiesByStartCoordinate.ContainsKey(coordinate) && _entitiesByStartCoordinate[coordinate].Contains(entity))
    {
      _entitiesByStartCoordinate[coordinate].Remove(entity);

      if (!_entitiesByStartCoordinate[coordinate].Any())
        _entitiesByStartCoordinate.Remove(coordinate);
    }

    if (_entityByObjectId.ContainsKey(entity.tileObject.id))
      _entityByObjectId.Remove(entity.tileObject.id);

    if (_entitiesAddedDuringGameplay != null && _entitiesAddedDuringGameplay.Contains(entity))
      _entitiesAddedDuringGameplay.Remove(entity);

    if (syncedUpdatesEnabled) RemoveSyncedUpdatableComponents(entity);

    entity.environment = null;
  }

  /// <summary>
  /// Scans every list and matches components by GameObject, so the cost grows with the total number
  /// of registered components.
  /// </summary>
  void RemoveSyncedUpdatableComponents(LevelEntity entity)
  {
    foreach (var components in _syncedUpdateComponentsByType.Values)
    {
      foreach (var component in components.ToArray())
      {
        if ((component as MonoBehaviour).gameObject == entity.gameObject)
        {
          components.Remove(component);

          if (logAddAndRemove) this.Log(entity.entityName.Bracketed() + component.GetType().ToString().Bracketed() + " Remove: " + components.Count);
        }
      }
    }
  }

  void RemoveSyncedUpdatableComponent(ISyncedUpdatable component)
  {
    _syncedUpdateComponentsByType[component.GetType()].Remove(component);
  }

  /// <summary>
  /// AddLevelEntities(LevelDefinition) must have run first, so that the list exists. It is copied
  /// because RemoveEntity removes entries from it.
  /// </summary>
  public void RemoveEntitiesAddedDuringGameplay()
  {
    foreach (var entity in _entitiesAddedDuringGameplay.ToArray())
    {
      if (entity != null) RemoveEntity(entity);
    }
  }

  /// <summary>
  /// The entity must already be indexed under its old start coordinate, or the lookup throws. For
  /// example, moving the only entity at (1,1) to (2,1) removes the (1,1) key and creates a (2,1)
  /// list. The id index is not touched.
  /// </summary>
  public void UpdateStartCoordinate(LevelEntity entity, Coordinate startCoordinate)
  {
    var coordinate = entity.tileObject.startCoordinate;
    _entitiesByStartCoordinate[coordinate].Remove(entity);
    if (_entitiesByStartCoordinate[coordinate].Count == 0)
      _entitiesByStartCoordinate.Remove(coordinate);

    entity.tileObject.startCoordinate = startCoordinate;
    if (_entitiesByStartCoordinate.ContainsKey(startCoordinate))
      _entitiesByStartCoordinate[startCoordinate].Add(entity);
    else
      _entitiesByStartCoordinate[startCoordinate] = new List<LevelEntity> {entity};
  }

  public void LogSyncedUpdateComponentCounts()
  {
    if (!logAddAndRemove) return;

    // Walks both order lists in parallel and counts active and inactive entries for each
    // configured type.
    for (int i = 0; i < syncedUpdateComponentOrderStrings.Count; i++)
    {
      var key = syncedUpdateComponentOrderStrings[i];
      var type = _syncedUpdateComponentOrderStrings[i];
      var list = _syncedUpdateComponentsByType[type];
      int activeCount = 0;
      foreach (var component in list)
      {
        if ((component as Behaviour).isActiveAndEnabled) activeCount++;
      }
      this.Log(key.Bracketed() + " " + activeCount + " active, " + (list.Count - activeCount) + " inactive");
    }
  }

  public void ResetSyncedUpdatableSystems()
  {
    foreach (var component in _syncedUpdatableSystems)
    {
      component.ResetSystem();
    }
  }
  #endregion

  #region Utility
  /// <summary>
  /// World units per tile, used by every coordinate-to-position conversion. It is static, so it is
  /// shared by all environments.
  /// </summary>
  public static float TileSize = 1;
  public static float PixelsPerTile = 200;

  public Vector2 AlignedPosition(LevelEntity entity)
  {
    return AlignedPosition(entity.transform.position, entity.alignment);
  }

  /// <summary>
  /// Snaps the position to the coordinate containing it. TopLeft alignment returns that tile's
  /// top-left corner, and any other alignment returns its center.
  /// </summary>
  public Vector2 AlignedPosition(Vector2 position, LevelEntity.AssetAlignment alignment)
  {
    var coordinate = position.LevelEnvironmentCoordinate();
    if (alignment == LevelEntity.AssetAlignment.TopLeft)
    {
      return TopLeftForCoordinate(coordinate);
    }
    return CenterForCoordinate(coordinate);
  }

  public Coordinate CoordinateForScreenPosition(Vector3 screenPosition)
  {
    // Needs a camera tagged as main.
    Vector3 worldPosition = Camera.main.ScreenToWorldPoint(screenPosition);
    return worldPosition.LevelEnvironmentCoordinate();
  }

  /// <summary>
  /// With TileSize 1, coordinate (2,3) gives (2.5,3.5).
  /// </summary>
  public Vector2 CenterForCoordinate(Coordinate coordinate)
  {
    float x = (coordinate.x * TileSize) + (TileSize / 2.0f);
    float y = (coordinate.y * TileSize) + (TileSize / 2.0f);

    return new Vector2(x, y);
  }

  public Vector2 TopLeftForCoordinate(Coordinate coordinate)
  {
    // With TileSize 1, coordinate (2,3) gives (2,4). A full tile is added to y, so the top edge
    // lies at the higher y.
    float x = (coordinate.x * TileSize);
    float y = (coordinate.y * TileSize) + TileSize;

    return new Vector2(x, y);
  }

  public Vector2 BottomLeftForCoordinate(Coordinate coordinate)
  {
    float x = (coordinate.x * TileSize);
    float y = (coordinate.y * TileSize);
    return new Vector2(x, y);
  }

  LevelEntity[] SortedEntities()
  {
    // Works on a copy, so the sort leaves the id index unchanged.
    var entities = new List<LevelEntity>(_entityByObjectId.Values.ToArray());
    entities.Sort((a, b) => a.CoordinateSortResult(b));
    return entities.ToArray();
  }

  public IEnumerable<LevelEntity> EntityEnumerator()
  {
    return EntityEnumerator<LevelEntity>();
  }

  public IEnumerable<LevelEntity> EntityEnumerator<T>()
  {
    // Copies the values first, so entities can be added or removed while a caller is still
    // iterating. T is checked only on the entity's own GameObject.
    var entitycArray = _entityByObjectId.Values.ToArray();
    foreach (var entity in entitycArray)
    {
      if (entity.GetComponent<T>() != null)
        yield return entity;
    }
  }
  #endregion

  #region Query Methods

  /// <summary>
  /// Get LevelEntities whose Collider overlaps the circle described by radius and position.
  /// </summary>
  public List<LevelEntity> EntitiesWithinRadius(float radius, Vector2 position, Func<LevelEntity, bool> Test = null)
  {
    return EntitiesWithinRadius<LevelEntity>(radius, position, Test);
  }

  /// <summary>
  /// Get LevelEntities with component T whose Collider overlaps the circle described by radius and position.
  /// </summary>
  public List<LevelEntity> EntitiesWithinRadius<T>(float radius, Vector2 position, Func<LevelEntity, bool> Test = null)
  {
    // An entity is found only if its collider sits on the same GameObject as its LevelEntity and
    // that object is a direct child of this environment.
    var colliders = Physics2D.OverlapCircleAll(position, radius);
    var entities = EntitiesFromColliders<T>(colliders, Test);
    return entities;
  }

  /// <summary>
  /// Get LevelEntities with component T whose Collider overlaps the given position.
  /// </summary>
  public List<LevelEntity> EntitiesAtPosition<T>(Vector2 position, Func<LevelEntity, bool> Test = null)
  {
    var colliders = Physics2D.OverlapPointAll(position);
    var entities = EntitiesFromColliders<T>(colliders, Test);
    return entities;
  }

  /// <summary>
  /// Get LevelEntities with component T whose Collider overlaps the given rect.
  /// </summary>
  public List<LevelEntity> EntitiesWithinRect<T>(Rect rect, Func<LevelEntity, bool> Test = null)
  {
    var colliders = Physics2D.OverlapAreaAll(rect.min, rect.max);
    var entities = EntitiesFromColliders<T>(colliders, Test);
    return entities;
  }

  List<LevelEntity> EntitiesFromColliders<T>(Collider2D[] colliders, Func<LevelEntity, bool> Test = null)
  {
    var entities = new List<LevelEntity>();

    foreach (var collider in colliders)
    {
      // Colliders on objects that are not direct children of this environment, including nested
      // child colliders, are dropped.
      if (collider.transform.parent != transform) continue;

      var component = collider.GetComponent<T>();
      if (component != null)
      {
        // Both T and the LevelEntity are read from the collider's own GameObject. Test receives
        // that entity.
        var entity = collider.GetComponent<LevelEntity>();
        if (Test == null || Test(entity))
          entities.Add(entity);
      }
    }

    return entities;
  }

  /// <summary>
  /// Get LevelEntities with component T whose Collider overlaps the given line segment.
  /// </summary>
  public List<LevelEntity> EntitiesWithinSegment<T>(Vector2 p1, Vector2 p2)
  {
    var direction = p2 - p1;
    float distance = Vector2.Distance(p1, p2);
    // The direction need not be normalized, since the distance argument bounds the cast. Unlike
    // the overlap queries, the two cast queries neither filter on parent nor take a Test.
    var hits = Physics2D.RaycastAll(p1, direction, distance);
    return EntitiesFromRaycastHits<T>(hits);
  }
  
  /// <summary>
  /// Get LevelEntities with component T whose Collider overlaps the given circle segment. (A line with radius)
  /// </summary>
  public List<LevelEntity> EntitiesWithinCircleSegment<T>(Vector2 p1, Vector2 p2, float radius)
  {
    var direction = p2 - p1;
    float distance = Vector2.Distance(p1, p2);
    var hits = Physics2D.CircleCastAll(p1, radius, direction, distance);
    return EntitiesFromRaycastHits<T>(hits);
  }

  List<LevelEntity> EntitiesFromRaycastHits<T>(RaycastHit2D[] hits)
  {
    var entities = new List<LevelEntity>();

    foreach (var hit in hits)
    {
      var component = hit.collider.GetComponent<T>();
      if (component != null)
      {
        entities.Add(hit.collider.GetComponent<LevelEntity>());
      }
    }

    return entities;
  }

  /// <summary>
  /// Get the LevelEntities on the given layer at the Coordinate
  /// </summary>
  public List<LevelEntity> EntitiesWithStartCoordinate(Coordinate coordinate, Tile.Layer layer)
  {
    // Returns null when the coordinate has no entities, whereas the layerless overload returns an
    // empty list. An IDynamicLayer component's layer takes precedence over the tile object's
    // layer.
    if (!_entitiesByStartCoordinate.ContainsKey(coordinate))
      return null;

    return _entitiesByStartCoordinate[coordinate].FindAll(entity => {
      var dynamicLayerComponent = entity.GetComponent<IDynamicLayer>();
      if (dynamicLayerComponent != null) return dynamicLayerComponent.DynamicLayer() == layer;
      return entity.tileObject.Layer == layer;
    });
  }

  /// <summary>
  /// Get the first LevelEntity with a solid CollisionComponent on the middle layer at Coordinate
  /// </summary>
  public LevelEntity SolidEntityWithStartCoordinate(Coordinate coordinate, Tile.Layer layer)
  {
    // Returns the first entity, in insertion order, with a solid collision component. If there is
    // none, it returns null.
    var entities = EntitiesWithStartCoordinate(coordinate, Tile.Layer.Middle);
    if (entities != null)
    {
      foreach (var entity in entities)
      {
        if (entity.collisionComponent != null && entity.collisionComponent.isSolid)
        {
          return entity;
        }
      }
    }

    return null;
  }

  /// <summary>
  /// Takes a position describing the center of a placed LevelEntity and returns the LevelEntity below it
  /// </summary>
  public LevelEntity GroundEntityAtPosition(Vector2 position)
  {
    // The first match follows Physics2D's result order. Only entities whose GroundComponent
    // reports isGround are accepted.
    var entities = this.EntitiesAtPosition<GroundComponent>(position, entity =>
    {
      return entity.groundComponent.isGround;
    });
    return entities.FirstOrDefault();
  }

  /// <summary>
  /// Get the first grounded LevelEntity without a MovementComponent at Coordinate
  /// </summary>
  public LevelEntity GroundedStaticEntityAtCoordinate(Coordinate coordinate)
  {
    var center = CenterForCoordinate(coordinate);
    // Probes the tile's center point. Entities that have a movement component are excluded.
    var entities = this.EntitiesAtPosition<GroundedComponent>(center, entity =>
    {
      return entity.IsGrounded() && entity.movementComponent == null;
    });
    return entities.FirstOrDefault();
  }

  public List<LevelEntity> GroundedEntitiesAtCoordinate(Coordinate coordinate)
  {
    var center = CenterForCoordinate(coordinate);
    var entities = this.EntitiesAtPosition<GroundedComponent>(center, entity =>
    {
      return entity.IsGrounded() ;
    });
    return entities;
  }

  public List<LevelEntity> SolidGroundEntities()
  {
    var entities = new List<LevelEntity>();
    // Only entities with a GroundComponent are considered, and of those only solid ground is kept.
    foreach (var entity in this.EntityEnumerator<GroundComponent>())
    {
      if (entity.GroundType() == GroundComponent.Type.Solid)
      {
        entities.Add(entity);
      }
    }
    return entities;
  }

  public List<LevelEntity> MovementComponentEnabledEntities()
  {
    var entities = new List<LevelEntity>();
    // Only entities with a MovementComponent are considered, and of those only ones whose movement
    // is currently enabled are kept.
    foreach (var entity in this.EntityEnumerator<MovementComponent>())
    {
      if (entity.IsMovementComponentEnabled())
      {
        entities.Add(entity);
      }
    }

    return entities;
  }

  /// <summary>
  /// Get all LevelEntities at Coordinate
  /// </summary>
  public List<LevelEntity> EntitiesWithStartCoordinate(Coordinate coordinate)
  {
    // A missing coordinate gives a new empty list. Otherwise the index's own list is returned, so
    // changing it changes the index.
    if (!_entitiesByStartCoordinate.ContainsKey(coordinate))
      return new List<LevelEntity>();

    return _entitiesByStartCoordinate[coordinate];
  }

	public List<string> LinkedTileObjectIds(TileObject tileObject)
	{
		// These lookups read from the current game state's level definition, not from the placed
		// entities.
		return gameState.levelDefinition.LinkedTileObjectIds(tileObject);
	}

	public bool HasLinkedObjects(TileObject tileObject)
	{
		return gameState.levelDefinition.HasLinkedObjects(tileObject);
	}

	public PositionalMovement PositionalMovement(TileObject tileObject)
	{
		return gameState.levelDefinition.PositionalMovement(tileObject);
	}

	public bool HasPositionalMovement(TileObject tileObject)
	{
		return gameState.levelDefinition.HasPositionalMovement(tileObject);
	}

  /// <summary>
  /// Get the first 'ground' LevelEntity at Coordinate
  /// </summary>
  public LevelEntity GroundEntityAtStartCoordinate(Coordinate coordinate)
  {
    // Returns the first entity, in insertion order, whose tile object is ground.
    var entities = EntitiesWithStartCoordinate(coordinate);
    if (entities != null)
    {
      foreach (var entity in entities)
      {
        if (entity.tileObject.IsGround)
        {
          return entity;
        }
      }
    }

    return null;
  }

  /// <summary>
  /// Get the LevelEntity with this object id
  /// </summary>
  public LevelEntity EntityWithObjectId(string objectId)
  {
    // Returns null when the id is not indexed.
    if (!_entityByObjectId.ContainsKey(objectId))
      return null;
    return _entityByObjectId[objectId];
  }

  public List<LevelEntity> EntitiesWithObjectIds(IEnumerable<string> tileObjectIds)
  {
    var entities = new List<LevelEntity>();
    foreach (string objectId in tileObjectIds)
    {
      // Ids with no indexed entity are skipped, so the result can be shorter than the input.
      var entity = EntityWithObjectId(objectId);
      if (entity != null) entities.Add(entity);
    }
    return entities;
  }

  /// <summary>
  /// Get the first LevelEntity encountered with entity name. Used for debugging.
  /// </summary>
  public LevelEntity EntityWithName(string entityName)
  {
    // Searches linearly through the id index, so if names repeat, which entity is found depends on
    // the dictionary's order.
    foreach (LevelEntity entity in _entityByObjectId.Values)
    {
      if (entity.entityName == entityName)
      {
        return entity;
      }
    }

    return null;
  }

  /// <summary>
  /// Get a Tile representing all TileObjects at Coordinate
  /// </summary>
  public Tile TileAtCoordinate(Coordinate coordinate)
  {
    // Builds a new Tile from the tile objects of the entities indexed there. A coordinate with no
    // entities gives a Tile with no objects.
    var entities = EntitiesWithStartCoordinate(coordinate);
    if (entities == null)
      return null;

    var objects = entities.Select(o => o.tileObject).ToList();
    var tile = new Tile(coordinate, objects);
    return tile;
  }
  #endregion
}
