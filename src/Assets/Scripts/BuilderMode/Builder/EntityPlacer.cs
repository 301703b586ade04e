/*
 * Applies and plans edits to the level. Place and Erase keep the level definition, the
 * environment's entities and a per-name entity count in step. ClearingOperationForPlace and
 * ClearingOperationForErase build grouped undoable operations that remove whatever a placement or
 * an erase conflicts with. All level access goes through the delegate passed to the constructor.
 * Every count change also adds or subtracts the item's builder price on the level and raises
 * onEntityCountUpdated, and placement and erase sounds play at most once per clip per frame.
 */
using System.Collections.Generic;
using BravoNo;
using UnityEngine;
using UnityEngine.Events;

public class EntityPlacer
{
    
    // This is a delegate pattern, which refines the separation of concerns between scripts.
    // In MonoBehaviours, interfaces are generally added to the component which adopts the interface.
    // EntityPlacer is not a component, so _delegate is set at init to be a class that adopts the IEntityPlacerDelegate
    // interface.
    private IEntityPlacerDelegate _delegate;

    private AudioClip _placeLightSound;
    private AudioClip _placeHeavySound;
    private AudioClip _eraseSound;
    
    /// <summary>
    /// Raised by Place(TileObject) with the new environment entity, after the counts are updated.
    /// </summary>
    public LevelEntityEvent onEntityPlaced = new LevelEntityEvent();

    public EntityCountEvent onEntityCountUpdated = new EntityCountEvent();
    /// <summary>
    /// Names whose count drops to zero are removed, so a missing key means zero (see EntityCount).
    /// </summary>
    private Dictionary<string, int> _countByEntityName = new Dictionary<string, int>();

    public EntityPlacer(IEntityPlacerDelegate Delegate)
    {
        _delegate = Delegate;
        
        string soundPrefix = "Audio/SoundFX/Builder/";
        _placeLightSound   = Resources.Load<AudioClip>(soundPrefix + "place_light");
        _placeHeavySound   = Resources.Load<AudioClip>(soundPrefix + "place_heavy");
        _eraseSound        = Resources.Load<AudioClip>(soundPrefix + "erase");
    }

    public Dictionary<string, int> countByEntityName => _countByEntityName;

    /// <summary>
    /// Clears and recounts from every tile object in the level definition; each increment raises
    /// onEntityCountUpdated with the running count.
    /// </summary>
    public void UpdateEntityCounts()
    {
        _countByEntityName.Clear();
        var levelObjectsEnumerator = _delegate.levelDefinition.TileObjectEnumerator();
        foreach (var tileObject in levelObjectsEnumerator)
        {
            IncrementEntityCount(tileObject.name);
        }
    }

    /// <summary>
    /// The price is adjusted only when the delegate and its builder manager exist; the event always
    /// reports the new count.
    /// </summary>
    private void IncrementEntityCount(string entityName)
    {
        if (!_countByEntityName.ContainsKey(entityName))
        {
            _countByEntityName[entityName] = 1;
        }
        else
        {
            _countByEntityName[entityName] += 1;
        }

        if (_delegate != null && _delegate.builderManager != null)
        {
            var level = _delegate.builderManager.level;
            level.price = level.price + BuilderContext.Instance.BuilderItemPrice(entityName);
        }

        onEntityCountUpdated.Invoke(entityName, _countByEntityName[entityName]);
    }

    /// <summary>
    /// The count is read before the zero check removes the key, so listeners still receive a
    /// number. For example, 1 becomes 0, the name is dropped and the event passes 0.
    /// </summary>
    private void DecrementEntityCount(string entityName)
    {
        _countByEntityName[entityName] -= 1;
        var count = _countByEntityName[entityName];
        if (_countByEntityName[entityName] <= 0)
        {
            _countByEntityName.Remove(entityName);
        }
        
        if (_delegate != null && _delegate.builderManager != null)
        {
            var level = _delegate.builderManager.level;
            level.price = level.price - BuilderContext.Instance.BuilderItemPrice(entityName);
        }
        
        onEntityCountUpdated.Invoke(entityName, count);
    }

    public int EntityCount(string entityName)
    {
        return !_countByEntityName.ContainsKey(entityName) ? 0 : _countByEntityName[entityName];
    }
    
    /// <summary>
    /// Records which clip names have already played during one frame.
    /// </summary>
    public class FrameSoundsPlayed
    {
        public int frame;
        public List<string> soundNames = new List<string>();
    }

    private FrameSoundsPlayed _latestFrameSoundsPlayed = new FrameSoundsPlayed();

    /// <summary>
    /// Deduplicates by clip name within a frame, so erasing a tile of three objects plays the erase
    /// sound once. The list resets the first time a sound is requested in a new Time.frameCount.
    /// </summary>
    private void PlaySound(AudioClip sound)
    {
        if (_latestFrameSoundsPlayed.frame != Time.frameCount)
        {
            _latestFrameSoundsPlayed.frame = Time.frameCount;
            _latestFrameSoundsPlayed.soundNames.Clear();
        }

        if (!_latestFrameSoundsPlayed.soundNames.Contains(sound.name))
        {
            _latestFrameSoundsPlayed.soundNames.Add(sound.name);
            AudioHelper.Instance.PlayUISoundEffect(sound);
        }
    }

    /// <summary>
    /// Plans, without running them, the operations needed before tileObject can go at its start
    /// coordinate. Conflicts are collected in a set so each is erased once: grounded entities when
    /// placing destroyable ground, the object already in the same layer, the bottom object for a
    /// grounded entity without a movement component, and a grounded static entity when placing into
    /// the bottom layer. Ground is added beneath a grounded entity when the tile lacks solid
    /// ground.
    /// </summary>
    public GroupedBuilderOperation ClearingOperationForPlace(TileObject tileObject)
    {
        var operations = new List<IUndoableOperation>();
        var coordinate = tileObject.startCoordinate;
        var tile = _delegate.levelDefinition.TileAtCoordinate(coordinate);

        // The prefab decides the rules, and CacheComponents runs first so its grounded, destroy
        // and movement components can be read.
        var entityPrefab = LevelEntityFactory.Instance.EntityPrefab(tileObject.name).GetComponent<LevelEntity>();
        entityPrefab.CacheComponents();
        var placingGroundEntity = entityPrefab.groundedComponent != null;

        var tileObjectsToErase = new HashSet<TileObject>();
        if (tile != null)
        {
            // make sure that the entity being placed will take precedence
            // by erasing any entities that are grounded if the tileObject being placed requires ground
            if (entityPrefab.IsGround() && entityPrefab.destroyComponent != null)
            {
                var groundedEntities = _delegate.environment.GroundedEntitiesAtCoordinate(coordinate);
                foreach (var entity in groundedEntities)
                {
                    tileObjectsToErase.Add(entity.tileObject);
                }
            }
            
            var existingObjectInLayer = tile.ObjectInLayer(tileObject.Layer);
            if (existingObjectInLayer != null)
            {
                tileObjectsToErase.Add(existingObjectInLayer);
            }

            if (placingGroundEntity && entityPrefab.movementComponent == null)
            {
                var existingBottomObject = tile.ObjectInLayer(Tile.Layer.Bottom);
                if (existingBottomObject != null)
                {
                    tileObjectsToErase.Add(existingBottomObject);
                }
            }

            var staticEntity = _delegate.environment.GroundedStaticEntityAtCoordinate(coordinate);
            if (staticEntity != null && tileObject.Layer == Tile.Layer.Bottom)
            {
                tileObjectsToErase.Add(staticEntity.tileObject);
            }
        }

        var requiredEntityRemovalOperation = RequiredEntityRemovalOperation(tileObject.name);
        if (requiredEntityRemovalOperation != null && !tileObjectsToErase.Contains(requiredEntityRemovalOperation.tileObject))
        {
            // A plain erase joins the set so the replacement rule below applies to it; emptying a
            // container is kept as a separate operation.
            if (requiredEntityRemovalOperation.GetType() == typeof(EraseOperation))
            {
                tileObjectsToErase.Add(requiredEntityRemovalOperation.tileObject);
            }
            else
            {
                operations.Add(requiredEntityRemovalOperation);
            }
        }
        
        foreach (var erasingTileObject in tileObjectsToErase)
        {
            // don't erase empty space placed beneath the placing entity
            var replacementTileObject = erasingTileObject.Layer == tileObject.Layer ? tileObject : null;
            operations.Add(new EraseOperation(erasingTileObject, replacementTileObject));
        }

        // Added after the erasures, for grounded entities placed on a missing tile or on one
        // without solid ground.
        if (tile == null || !tile.HasSolidGround())
        {
            if (placingGroundEntity)
            {
                // add ground to the empty tile
                var groundTileObject = TileObjectManager.GetTileObject("ground");
                groundTileObject.startCoordinate = coordinate;
                operations.Add(new PlaceOperation(groundTileObject));
            }
        }

        return new GroupedBuilderOperation(operations);
    }

    /// <summary>
    /// Applies only to names listed in the builder manager's requiredEntityNames, and returns null
    /// when the name is not listed or no instance exists. A top-level instance gets an
    /// EraseOperation. One held in a container gets a SetContainedObjectOperation built with null
    /// and the container's current contents.
    /// </summary>
    public BuilderOperation RequiredEntityRemovalOperation(string requiredEntityName)
    {
        if (_delegate.builderManager.requiredEntityNames.Contains(requiredEntityName))
        {
            TileObject containerTileObject;
            var tileObject = _delegate.levelDefinition.TileObjectWithName(requiredEntityName, out containerTileObject);
            if (tileObject != null)
            {
                if (containerTileObject == null)
                {
                    return new EraseOperation(tileObject);
                }

                return new SetContainedObjectOperation(containerTileObject, null, containerTileObject.containedObject);
            }
        }

        return null;
    }

    /// <summary>
    /// Inserts into the level definition before the environment builds the entity. It then counts
    /// the object and any contained object, so a container holding one object adds two counts.
    /// </summary>
    public LevelEntity Place(TileObject tileObject)
    {
        PlayPlacementSound(tileObject);
        _delegate.levelDefinition.Insert(tileObject);
        var levelEntity = _delegate.environment.AddLevelEntity(tileObject);
        IncrementEntityCount(tileObject.name);
        if (tileObject.HasContainedObject())
        {
            IncrementEntityCount(tileObject.containedObject.name);
        }
        onEntityPlaced.Invoke(levelEntity);
        return levelEntity;
    }

    private void PlayPlacementSound(TileObject tileObject)
    {
        // Any weight other than Light plays the heavy clip.
        var sound = tileObject.Weight_ == TileObject.Weight.Light ? _placeLightSound : _placeHeavySound;
        PlaySound(sound);
    }
    
    public void Place(Tile tile)
    {
        // Sorts the objects first, so they are placed in the tile's sort order.
        tile.SortObjects();
        foreach (var tileObject in tile.objects)
        {
            Place(tileObject);
        }
    }
    
    /// <summary>
    /// Only ground produces operations: the grounded entities at the coordinate are erased unless
    /// the replacement has the same ground type, which leaves them supported. Any other object
    /// yields an empty group.
    /// </summary>
    public GroupedBuilderOperation ClearingOperationForErase(TileObject tileObject, TileObject replacingTileObject = null)
    {
        var environment = _delegate.environment;
        var operations = new List<IUndoableOperation>();
        var coordinate = tileObject.startCoordinate;
        
        var tileObjectsToErase = new List<TileObject>();

        if (tileObject.IsGround)
        {
            // the normally grounded entities will no longer be grounded and need to be erased
            var isPlacingGroundTileObject = replacingTileObject != null && replacingTileObject.GroundType() == tileObject.GroundType();
            if (!isPlacingGroundTileObject)
            {
                var groundedEntities = environment.GroundedEntitiesAtCoordinate(coordinate);
                foreach (var entity in groundedEntities)
                {
                    tileObjectsToErase.Add(entity.tileObject);
                }
            }
        }
        
        foreach (var erasingTileObject in tileObjectsToErase)
        {
            operations.Add(new EraseOperation(erasingTileObject));
        }

        return new GroupedBuilderOperation(operations);
    }
    
    public void Erase(TileObject tileObject)
    {
        var coordinate = tileObject.startCoordinate;
        var tile = _delegate.levelDefinition.TileAtCoordinate(coordinate);
        Erase(tile, tileObject);
    }

    private void Erase(Tile tile, TileObject tileObject)
    {
        // Mirrors Place: removes the object from the definition and the environment, then
        // decrements the counts for it and its contents.
        _delegate.levelDefinition.Remove(tileObject);
        var entity = _delegate.environment.EntityWithObjectId(tileObject.id);
        _delegate.environment.RemoveEntity(entity);
        DecrementEntityCount(tileObject.name);

        if (tileObject.HasContainedObject())
        {
            DecrementEntityCount(tileObject.containedObject.name);
        }
        
        PlaySound(_eraseSound);
    }
    
    public void Erase(Tile tile)
    {
        foreach (var tileObject in tile.objects)
        {
            Erase(tileObject);
        }
    }

    /// <summary>
    /// Decrements the old contents' count and increments the new one's. Null or unnamed contents
    /// are skipped, so clearing a container only decrements. The environment entity's containment
    /// particles are refreshed when that entity exists.
    /// </summary>
    public void SetContainedTileObject(string tileObjectId, ContainedTileObject containedTileObject)
    {
        var tileObject = _delegate.levelDefinition.TileObjectWithId(tileObjectId);
        if (tileObject.HasContainedObject())
        {
            DecrementEntityCount(tileObject.containedObject.name);
        }

        tileObject.containedObject = containedTileObject;
        if (containedTileObject != null && !containedTileObject.name.IsEmpty())
        {
            IncrementEntityCount(containedTileObject.name);
        }

        // update the containment particles on the entity in the environment
        if (_delegate.environment != null)
        {
            var entity = _delegate.environment.EntityWithObjectId(tileObjectId);
            if (entity != null)
            {
                entity.GetComponent<ContainerComponent>().UpdateContainmentParticles();
            }
        }
    }
    
    /// <summary>
    /// Carries the entity name and its new count.
    /// </summary>
    public class EntityCountEvent : UnityEvent<string, int>
    {
    }
}
