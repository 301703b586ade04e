/*
 * Keeps a scene-wide pool of level entities keyed by entity name, built from the prefabs that
 * Resources holds under "Prefabs/Entities". Each prefab is indexed by the entityName of its
 * LevelEntity. Each instance is kept in a per-name list and parked inactive under reservedEntities
 * while free. UnpoolEntity finds an inactive instance, adding one when none is free, then binds it
 * to a TileObject and environment, places it and activates it; PoolEntity reverses this.
 * PrePoolObjectCountByName instantiates ahead of time, including the secondary entities
 * (projectiles, effects, saws, paddles) that a pooled entity can spawn.
 */
using BravoNo;
using Spine;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// ExecuteInEditMode makes Awake run in the editor too, so the prefab map is filled outside play
/// mode as well.
/// </summary>
[ExecuteInEditMode]
public class LevelEntityFactory : MonoBehaviour
{
    /// <summary>
    /// Set by Awake, or lazily by the Instance getter when it is read before any Awake has run.
    /// </summary>
    private static LevelEntityFactory _Instance;

    public bool debugLog;

    [ReadOnly]
    public Level.Theme theme;
    [ReadOnly]
    public GameObject[] entityPrefabs;
    public GameObject reservedEntities;

    /// <summary>
    /// Filled by LoadPrefabs; when two prefabs share an entityName, the later one loaded replaces
    /// the earlier.
    /// </summary>
    private Dictionary<string, GameObject> _entityPrefabByName = new Dictionary<string, GameObject>();
    /// <summary>
    /// Holds every instance ever created for a name, whether active or not; an entry counts as free
    /// only while its GameObject is inactive in the hierarchy. A name gets a key only through
    /// PrePoolEntityCount, and PoolEntity rejects names that have none.
    /// </summary>
    private Dictionary<string, List<LevelEntity>> _pooledEntitiesByName = new Dictionary<string, List<LevelEntity>>();

    public static LevelEntityFactory Instance
    {
        get
        {
            if (_Instance == null)
            {
                // Prefabs are loaded straight away so EntityPrefab and EntityNames work on first
                // access.
                _Instance = FindObjectOfType<LevelEntityFactory>();
                _Instance.LoadPrefabs();
            }

            return _Instance;
        }
    }

    #region Log
    private void DebugLog(string message)
    {
        if (debugLog) this.Log(message);
    }
    #endregion

    #region Lifecycle
    private void Awake()
    {
        _Instance = this;
        LoadPrefabs();
    }

    public void LoadPrefabs()
    {
        // Every loaded prefab must carry a LevelEntity, because the result of GetComponent is
        // dereferenced without a check.
        entityPrefabs = Resources.LoadAll<GameObject>("Prefabs/Entities");
        foreach (var prefab in entityPrefabs)
        {
            var entity = prefab.GetComponent<LevelEntity>();
            _entityPrefabByName[entity.entityName] = prefab;
        }
    }
    #endregion

    #region Gets
    public GameObject EntityPrefab(string entityName)
    {
        // Returns null after logging instead of throwing; PrePoolEntityCount relies on this null
        // to stop.
        if (!_entityPrefabByName.ContainsKey(entityName))
        {
            this.LogError("Missing prefab for entity name: " + entityName);
            return null;
        }

        return _entityPrefabByName[entityName];
    }

    /// <summary>
    /// Hell theme gives "lava", any other theme "water"; this is the name pooled for entities that
    /// have a movement component.
    /// </summary>
    public string OffGroundEntityName() => (theme == Level.Theme.Hell) ? "lava" : "water";

    public string[] EntityNames()
    {
        var keys = _entityPrefabByName.Keys;
        // Returns a new array in dictionary key order, so callers can't change the map through it.
        return Enumerable.ToArray(keys);
    }
    #endregion

    #region Pool
    public void PrePoolObjectCountByName(Dictionary<string, int> objectCountByName)
    {
        if (objectCountByName == null) return;

        // Pool the main entities
        foreach (var keyPair in objectCountByName)
        {
            // PrePoolEntityCount skips a count of 0, but GetPooledEntity then creates one instance
            // for a name that has no pool yet; e.g. {"saw": 0} still yields one saw.
            PrePoolEntityCount(keyPair.Key, keyPair.Value);
            var entity = GetPooledEntity(keyPair.Key);
            // The free instance returned just above serves only as a template for reading
            // components; it stays inactive and in the pool.
            PrePoolEntitiesForEntity(entity, keyPair.Value);
        }

        if (objectCountByName.ContainsKey("piston"))
        {
            // Each piston spawns one paddle entity, so the paddle count follows the piston count.
            PrePoolEntityCount("paddle", objectCountByName["piston"]);
        }

        if (Application.isEditor)
        {
            LogPoolSummary();
        }
    }

    /// <summary>
    /// Pools the entities that the given entity can spawn, scaled by its count; for projectiles and
    /// saws it recurses on their own template so their effects get pooled too.
    /// </summary>
    private void PrePoolEntitiesForEntity(LevelEntity entity, int count)
    {
        var turretAttackComponent = entity.attackComponent as TurretAttackComponent;
        if (turretAttackComponent != null)
        {
            // Pool the projectiles
            var template = TileObjectManager.GetObstacleObject(ObstacleComponent.Type.Projectile, (int)entity.projectileShooterComponent.projectileType);
            // Ten projectiles per shooter: 3 turrets pre-pool 30 projectiles, and the recursive
            // call uses the same 30 for the projectile's own dependents.
            PrePoolEntityCount(template.name, 10 * count);

            // Pool the destroyed projectiles
            PrePoolEntitiesForEntity(GetPooledEntity(template.name), 10 * count);
        }

        if (entity.explosionComponent != null)
        {
            PrePoolEntityCount("explosion", count * 5);  // Some exploders have up to 5 explosions
        }

        if (entity.entityName == "potion_land")
        {
            // Pool projectiles spawned from the potion land entity
            PrePoolEntityCount("ground_potion", count);
        }

        if (entity.burnableComponent != null)
        {
            PrePoolEntityCount("fire", count);
        }

        if (entity.freezableComponent != null)
        {
            PrePoolEntityCount("ice", count);
        }

        if (entity.poisonableComponent != null)
        {
            PrePoolEntityCount("poison", count);
        }

        if (entity.movementComponent != null)
        {
            // Uses the singleton's theme, so movers get lava in Hell levels and water elsewhere.
            PrePoolEntityCount(Instance.OffGroundEntityName(), count);
        }

        // Ordinal prefix match; the saw template is chosen by the skin type of the rotating saw's
        // tile object.
        if (entity.entityName.StartsWith("saw_rotating", System.StringComparison.Ordinal))
        {
            // Pool the saw
            var blade = TileObjectManager.GetTileObject(entity.entityName);
            var template = TileObjectManager.GetObstacleObject(ObstacleComponent.Type.Saw, blade.SkinType);
            PrePoolEntityCount(template.name, count);

            // Pool destroyed saws
            PrePoolEntitiesForEntity(GetPooledEntity(template.name), count);
        }
    }

    private void LogPoolSummary()
    {
        var summaryString = "Pooled entities summary:\n";
        foreach (var keyValue in _pooledEntitiesByName)
        {
            // Counts are totals per name, active and inactive alike.
            summaryString += keyValue.Key.Bracketed() + " " + keyValue.Value.Count + "\n";
        }
        this.Log(summaryString);
    }

    /// <summary>
    /// Returns 0 for names never pooled instead of throwing.
    /// </summary>
    public int PooledEntityCount(string entityName) => !_pooledEntitiesByName.ContainsKey(entityName) ? 0 : _pooledEntitiesByName[entityName].Count;

    public void PrePoolEntityCount(string entityName, int count)
    {
        if (count == 0) return;

        var entityPrefab = EntityPrefab(entityName);
        if (entityPrefab == null)
        {
            this.LogError("Missing prefab for " + entityName);
            return;
        }

        // The list must exist before PoolEntity runs below, since PoolEntity returns early for
        // names without a key.
        if (!_pooledEntitiesByName.ContainsKey(entityName))
        {
            _pooledEntitiesByName[entityName] = new List<LevelEntity>();
        }

        for (var i = 0; i < count; i++)
        {
            var pooledEntityGO = Instantiate(entityPrefab);
            var pooledEntity = pooledEntityGO.GetComponent<LevelEntity>();
            // Stamps the requested name so the instance files back under the same key it was
            // created for.
            pooledEntity.entityName = entityName;

            // PoolEntity deactivates the new instance and parents it under reservedEntities, which
            // marks it free.
            PoolEntity(pooledEntity);

            _pooledEntitiesByName[entityName].Add(pooledEntity);
        }
    }

    /// <summary>
    /// Returns the live dictionary, so changes made by callers affect the pool.
    /// </summary>
    public Dictionary<string, List<LevelEntity>> GetPooledEntitiesByName() => _pooledEntitiesByName;

    // Pool the entity to reuse later
    public void PoolEntity(LevelEntity entity)
    {
        DebugLog("PoolEntity: " + entity.DescriptionShort);
        if (!_pooledEntitiesByName.ContainsKey(entity.entityName))
        {
            this.LogWarning("Cannot pool entity that was not taken from the pool: " + entity.entityName);
            return;
        }

        // Component resets run while the entity is still active and still bound to its
        // environment.
        foreach (var poolableComponent in entity.poolableComponents)
        {
            poolableComponent.OnPool();
        }

        entity.StopAllCoroutines();
        entity.SetColor(Color.white);
        // Deactivation is what marks the entity free for GetPooledEntity; the references cleared
        // below stop a reused instance from keeping its old tile object or environment.
        entity.gameObject.SetActive(false);
        entity.gameObject.transform.parent = reservedEntities.transform;
        entity.tileObject = null;
        entity.environment = null;
    }

    // Spawn an entity and configure it in the environment, setting to active
    public LevelEntity UnpoolEntity(TileObject tileObject, LevelEnvironment environment, UnityAction<LevelEntity> OnActivate = null)
    {
        // Entities spawned from a tile object always leave with an id.
        if (tileObject.id == null) tileObject.AssignRandomId();

        var pooledEntity = GetPooledEntity(tileObject.name);

        Unpool(pooledEntity, tileObject, environment, OnActivate);

        return pooledEntity;
    }

    public LevelEntity UnpoolEntity(string entityName, LevelEnvironment environment, UnityAction<LevelEntity> OnActivate = null)
    {
        // A fresh TileObject filled from reference data, for entities spawned by name rather than
        // from level data.
        var tileObject = new TileObject(entityName);
        TileObjectManager.ApplyReferenceData(tileObject);

        var pooledEntity = GetPooledEntity(entityName);

        Unpool(pooledEntity, tileObject, environment, OnActivate);

        return pooledEntity;
    }

    private LevelEntity GetPooledEntity(string entityName)
    {
        // If no entities exist of this types, pre-pool one
        if (!_pooledEntitiesByName.ContainsKey(entityName))
        {
            // Creating one instance here guarantees the key exists before the indexer below.
            PrePoolEntityCount(entityName, 1);
        }

        var pooledEntities = _pooledEntitiesByName[entityName];

        // Find an inactive entity
        foreach (var entity in pooledEntities)
        {
            // Skips entries whose GameObject has been destroyed.
            if (entity == null) continue;
            if (entity.gameObject.activeInHierarchy == false) return entity;
        }

        // No empty could be found, increase pool size and continue to search
        PrePoolEntityCount(entityName, 1);
        return GetPooledEntity(entityName);
    }

    private void Unpool(LevelEntity entity, TileObject tileObject, LevelEnvironment environment, UnityAction<LevelEntity> OnActivate)
    {
        this.DebugLog("Unpool: " + tileObject.Description);
        entity.tileObject = tileObject;
        entity.environment = environment;
        // With no environment the entity sits at the scene root, at (-1, -1).
        entity.transform.parent = environment == null ? null : environment.transform;
        entity.transform.position = (environment == null) ? Vector2.one * -1 : environment.AlignedPosition(environment.CenterForCoordinate(tileObject.startCoordinate), entity.alignment);

        if (Application.isEditor)
        {
            // Editor-only name built from coordinate, short id and tile name, so hierarchy entries
            // can be told apart.
            entity.gameObject.name = tileObject.startCoordinate.Description + tileObject.ShortId.Bracketed() + tileObject.name.Bracketed();
        }

        // The callback runs while the entity is still inactive, before OnEnable and before any
        // OnUnpooled hook sees it.
        OnActivate?.Invoke(entity);

        entity.gameObject.SetActive(true);

        // Perform any custom component unpooling
        foreach (var poolableComponent in entity.poolableComponents)
        {
            // Component hooks run last, after the entity is active, bound and placed.
            poolableComponent.OnUnpooled();
        }
    }
    #endregion
}
