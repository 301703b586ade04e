/*
 * Handles what happens when level entities are destroyed, and batches their removal.
 * EntityWillDestroy does the immediate work. It unlinks the entity, plays sound and clouds and
 * triggers explosions. It also shows particles, decals and blood through DisplayDestruction,
 * releases entities grounded on it and disables its components. EntityDidDestroy only queues the
 * entity; SyncedUpdate later raises onEntityDidDestroy, refreshes the tilesets around destroyed
 * tileset entities in one call, and removes entities directly when no network is active. Decal
 * pixel data is cached per entity name and ground pixels per theme, and decals spanning several
 * surfaces are cut per tile from both caches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using KR2.Networking;
using BravoNo;
using UnityEngine;
using UnityEngine.Events;

public class DestroySystem : MonoBehaviour, ISyncedUpdatableSystem
{
    /// <summary>
    /// Decal objects created by DisplayDestroyDecal are named with this prefix, followed by the
    /// destroyed entity's name and the decal sprite's name.
    /// </summary>
    public const string DESTROY_DECAL_PREFIX = "Decal-Destroy";
    /// <summary>
    /// Row offset into the ground-clipping texture: ClipDecalSliceSprite reads the surface pixel
    /// for slice row rj from texture row rj plus this value.
    /// </summary>
    private const int GROUND_CLIPPING_SPRITE_Y_OFFSET = 60;
    
    public bool debugLog;
    
    private LevelEnvironment _environment;
    /// <summary>
    /// Resolved from the same GameObject on first access and cached; the null check also fetches it
    /// again if the cached component has been destroyed.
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

    /// <summary>
    /// Decal data per entity name, filled up front by CacheDestroyDecalInfo or on a cache miss in
    /// DisplayDestroyDecal; all entities with the same name share one entry.
    /// </summary>
    private Dictionary<string, DestroyDecalInfo[]> _destroyDecalInfosByEntityName = new Dictionary<string, DestroyDecalInfo[]>();
    
    private void DebugLog(string message)
    {
        if (debugLog)
        {
            this.Log(message);
        }
    }

    public GameObject destroyCloudParticlesPrefab;
    
    public LevelEntityEvent onEntityDidDestroy = new LevelEntityEvent();

    /// <summary>
    /// Entities reported by EntityDidDestroy, held until the next SyncedUpdate; being a set, an
    /// entity reported twice in one tick is processed once.
    /// </summary>
    private HashSet<LevelEntity> _queuedEntitiesToRemove = new HashSet<LevelEntity>();
    /// <summary>
    /// Tileset coordinates gathered during SyncedUpdate so that all affected tilesets are refreshed
    /// in a single call.
    /// </summary>
    private HashSet<Coordinate> _queuedTilesetCoordinatesToUpdate = new HashSet<Coordinate>();

    /// <summary>
    /// Static, so one loaded decal prefab is shared by every DestroySystem; Awake loads it only
    /// while it is still null.
    /// </summary>
    private static GameObject _DecalPrefab;

    private void Awake()
    {
        if (_DecalPrefab == null)
        {
            _DecalPrefab = Resources.Load<GameObject>("Prefabs/Gameplay/Decal");
        }
    }

    /// <summary>
    /// Ground texture pixels keyed by sprite name; ClipDecalSliceSprite looks them up by a
    /// surface's tileset directions string, so those strings must match the sprite names stored
    /// here.
    /// </summary>
    private Dictionary<string, Color[]> _groundClippingDecalPixelsByCardinality;

    /// <summary>
    /// Replaces the whole cache with every ground sprite of the theme. It must run before a decal
    /// that spans several surfaces is drawn, because the lookup in ClipDecalSliceSprite throws on a
    /// missing key.
    /// </summary>
    public void CacheGroundClippingDecalPixels(Level.Theme theme)
    {
        _groundClippingDecalPixelsByCardinality = new Dictionary<string, Color[]>();

        Sprite[] groundSprites = Resources.LoadAll<Sprite>($"Sprites/Grounds/{Level.AssetNameForTheme(theme)}/");
        foreach (Sprite sprite in groundSprites)
        {
            _groundClippingDecalPixelsByCardinality[sprite.name] = sprite.texture.GetPixels();
        }
    }

    /// <summary>
    /// Builds decal info once per entity name, using the first pooled instance to stand for all
    /// instances with that name. Names whose first entity has no destroy component are skipped, and
    /// every list must be non-empty because First throws otherwise.
    /// </summary>
    public void CacheDestroyDecalInfo(Dictionary<string, List<LevelEntity>> pooledEntitiesByName)
    {
        foreach (var item in pooledEntitiesByName)
        {
            var firstEntity = item.Value.First();
            if (firstEntity.destroyComponent != null)
            {
                CacheDestroyDecalInfoForEntity(firstEntity);
            }
        }
    }
    
    /// <summary>
    /// Converts each destroy decal sprite into the pixel data the slicing code needs, overwriting
    /// any existing entry for the entity's name.
    /// </summary>
    private void CacheDestroyDecalInfoForEntity(LevelEntity entity)
    {
        var sprites = entity.destroyComponent.destroyDecalSprites;
        int count = sprites.Count;
        DestroyDecalInfo[] infos = new DestroyDecalInfo[count];
        for (int i = 0; i < count; i++)
        {
            Sprite sprite = sprites[i];

            // size is in pixels: bounds of 2×1 units at 32 pixels per unit give 64×32.
            // ClipDecalSliceSprite indexes pixels with size.x as the row width, so it relies on
            // the whole texture having the sprite's pixel size.
            DestroyDecalInfo destroyDecalInfo = new DestroyDecalInfo()
            {
                name = sprite.name,
                pixels = sprite.texture.GetPixels(),
                size = sprite.bounds.size * sprite.pixelsPerUnit,
                worldSize = sprite.bounds.size,
                sprite = sprite
            };
            infos[i] = destroyDecalInfo;
        }
        _destroyDecalInfosByEntityName[entity.entityName] = infos;
    }

    /// <summary>
    /// Runs the immediate side of a destruction: effects, unlinking, sound, clouds, explosion,
    /// visuals, ground handling and contained objects. The entity is removed later through
    /// EntityDidDestroy and SyncedUpdate. A null destroyer only logs a warning.
    /// </summary>
    public void EntityWillDestroy(LevelEntity destroyer, LevelEntity entityToDestroy)
    {
        DebugLog($"{nameof(EntityWillDestroy).Bracketed()} <b>destroyer:</b> {(destroyer == null ? string.Empty : destroyer.DescriptionShort)} <b>entityToDestroy:</b> {(entityToDestroy == null ? string.Empty : entityToDestroy.DescriptionShort)}");
        if (destroyer == null)
        {
            if (entityToDestroy == null)
            {
                this.LogWarning("Missing entityToDestroy");
            }
            else
            {
                this.LogWarning($"Missing destroyer for {entityToDestroy.Description}");
            }
            return;
        }

        // Note: This is called on the player destroying an object, since nobody
        // else in the game can call WillDestroy - aka this WILL be the local player!
        if (entityToDestroy.isLocalPlayer)
        {
            KRNetworkManager.Instance.SendDisplayDestructionMessage(
                destroyer?.tileObject.id, 
                entityToDestroy.tileObject.id);
        }

        entityToDestroy.ClearEffects();
        // Unlinking comes before components are disabled: a switch that is on gets switched by the
        // entity itself, and linkable and toggle links are dropped so no other entity stays tied
        // to this one.
        UnlinkEntity(entityToDestroy);
        entityToDestroy.PlayDestroySoundIfNeeded();
        entityToDestroy.DisplayDestroyCloudsIfNeeded(destroyCloudParticlesPrefab);
        entityToDestroy.ExplodeIfNeeded(destroyer);
        DisplayDestruction(destroyer, entityToDestroy);
        HandleGroundDestroyedIfNeeded(entityToDestroy);
        entityToDestroy.SpawnContainedObjectIfPossible();
        // DisableComponents comes after every step above that still uses the entity's components;
        // the lines below then turn the destroy component back on, and for sinkable entities the
        // sinkable component too.
        entityToDestroy.DisableComponents();

        entityToDestroy.destroyComponent.enabled = true;
        if (entityToDestroy.IsSinkable())
        {
            entityToDestroy.sinkableComponent.enabled = true;
        }
    }

    private void UnlinkEntity(LevelEntity entity)
    {
        if (entity.switchComponent != null && entity.switchComponent.isOn)
        {
            entity.switchComponent.SwitchByEntity(entity);
        }
        if (entity.linkableComponent != null)
        {
            entity.linkableComponent.UnlinkAll();
        }
        if (entity.toggleComponent != null)
        {
            entity.toggleComponent.UnlinkFromSwitches();
        }
    }

    /// <summary>
    /// Each entity standing on destroyed ground loses its grounding and its landing reference, and
    /// movers that should react get their off-ground handling at once.
    /// </summary>
    private void HandleGroundDestroyedIfNeeded(LevelEntity entityToDestroy)
    {
        if (entityToDestroy.IsGround())
        {
            foreach (LevelEntity entity in entityToDestroy.groundComponent.GroundedEntities)
            {
                entity.groundedComponent.UngroundFrom(entityToDestroy);

                if (entity.movementComponent != null)
                {
                    entity.movementComponent.currentLanding.entity = null;

                    if (entity.movementComponent.ShouldHandleOffGroundInteraction())
                    {
                        entity.movementComponent.HandleOffGroundInteraction();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Picks the visuals by destroyer kind. An off-ground destroyer only spawns its splash
    /// particles and a Fire obstacle shows nothing here. Any other destroyer gets particles and the
    /// destroy decal, plus blood on the destroyer when the destroyed entity is bloody. A null
    /// destroyer shows nothing.
    /// </summary>
    public void DisplayDestruction(LevelEntity destroyer, LevelEntity entityToDestroy)
    {
        if (destroyer == null)
        {
            return;
        }
        if (destroyer.IsOffGroundObject())
        {
            destroyer.offGroundComponent.SpawnSplashParticles();
        }
        else if (destroyer.ObstacleType() != ObstacleComponent.Type.Fire)
        {
            DisplayDestroyParticles(destroyer, entityToDestroy);
            DisplayDestroyDecal(entityToDestroy);
            if (entityToDestroy.HasBloodyMaterial())
            {
                DisplayBlood(destroyer);
            }
        }
    }

    private void DisplayDestroyParticles(LevelEntity destroyer, LevelEntity entityToDestroy)
    {
        if (entityToDestroy.destroyComponent.destroyParticlesPrefabPath.IsEmpty())
        {
            return;
        }
        // The destroyer's movement over the last frame is passed on, so the particles start with
        // the destroyer's motion.
        Vector2 destroyerTranslation = destroyer.positionTracker.LastFrameTranslation();
        GameObject particlesObject = entityToDestroy.destroyComponent.SpawnDestroyParticles(destroyerTranslation);
        ParticleSystem particles = particlesObject.GetComponent<ParticleSystem>();

        // In order to simulate some velocity continuity betwee the destroyer and the
        // destroyer particles, we use the destroyer translation above.
        // But when handling combo explosions or any TileObject with an ObstacleComponent 
        // of Type.Explosion, we need to simulate an effect where the motion energy is 
        // carried on from the entity that caused the explosion towards the nearby entities 
        // destroyed by it, so here we add an additional velocity on top from that.
        if (destroyer.IsExploded() || 
            destroyer.ObstacleType() == ObstacleComponent.Type.Explosion)
        {
            Direction directionToExplosion = destroyer.DirectionTowards(entityToDestroy);
            if (directionToExplosion != Direction.None)
            {
                float distanceToExplosion = destroyer.DistanceTo(entityToDestroy);
                // Speed falls off with distance as 2 divided by distance: an entity 2 units away
                // gets magnitude 1, and one 0.5 units away gets 4, along the direction from the
                // explosion to it.
                Vector2 velocity = directionToExplosion.ToVector2() * 2f * (1f / distanceToExplosion);
                ParticleSystem.VelocityOverLifetimeModule lifetime = particles.velocityOverLifetime;
                // Each axis is replaced by a constant curve built from the prefab's constant
                // value; the velocity is added on x and subtracted on y.
                lifetime.x = new ParticleSystem.MinMaxCurve(lifetime.x.constant + velocity.x);
                lifetime.y = new ParticleSystem.MinMaxCurve(lifetime.y.constant - velocity.y);
            }
        }
    }

    /// <summary>
    /// Stamps a randomly chosen destroy decal onto the ground under the destroyed entity. The
    /// decal's world rect is centred on the entity, and every ground entity overlapping that rect
    /// is a candidate surface.
    /// </summary>
    public void DisplayDestroyDecal(LevelEntity entity)
    {
        if (!entity.destroyComponent.destroyDecalSprites.IsEmpty())
        {
            if (!_destroyDecalInfosByEntityName.ContainsKey(entity.entityName))
            {
                this.LogWarning($"Cache miss on destroy decal info for {entity.entityName}");
                // A miss is filled on the spot, so the lookup below always finds an entry.
                CacheDestroyDecalInfoForEntity(entity);
            }
            Vector2 entityWorldCenter = entity.WorldCenter();
            DestroyDecalInfo decalInfo = _destroyDecalInfosByEntityName[entity.entityName].RandomObject();
            // Example: centre (5, 3) and worldSize (2, 1) give a rect from (4, 2.5) to (6, 3.5).
            Rect decalSpriteRectWorld = new Rect(entityWorldCenter - decalInfo.worldSize / 2f, decalInfo.worldSize);

            List<LevelEntity> surfaceEntities = environment.EntitiesWithinRect<GroundComponent>(
                decalSpriteRectWorld, GroundComponentExtensions.IsGround);

            if (!surfaceEntities.IsEmpty())
            {
                Rect[] surfaceRects = SurfaceRectsForEntities(surfaceEntities);
                
                // Note: adding a common suffix string for additional checks per decal group - 
                // the suffix allows to differentiate between object+surface pairs
                string commonSuffix = surfaceEntities.Count > 1 ? 8.RandomAlphaNumericString() : null;
                
                bool entityIsBloody = entity.HasBloodyMaterial();
                for (int i = 0; i < surfaceEntities.Count; i++)
                {
                    LevelEntity surfaceEntity = surfaceEntities[i];
                    if (surfaceEntity.groundComponent.type == GroundComponent.Type.Solid)
                    {
                        // With several surfaces, each slice is placed at its surface tile's
                        // bottom-left corner, which matches the zero pivot of the sprite built by
                        // ClipDecalSliceSprite.
                        Vector2 decalPosition = surfaceRects[i].position;

                        Sprite decalSprite = null;
                        // A single surface takes the whole unclipped sprite, centred on that tile.
                        if (surfaceEntities.Count == 1)
                        {
                            decalPosition = surfaceRects[i].center;
                            decalSprite = decalInfo.sprite;
                        }
                        else
                        {
                            // The tile's directions string picks the ground-clipping texture, and
                            // the decal rect's corner relative to the tile's corner decides which
                            // part of the decal lands in this slice; null means no visible pixel
                            // landed on this tile.
                            decalSprite = ClipDecalSliceSprite(decalInfo, surfaceEntity.tilesetComponent.directionsString, decalSpriteRectWorld.position, decalPosition);
                        }

                        if (decalSprite != null)
                        {
                            // Parented to the surface entity so that the decal moves with it.
                            GameObject decalObject = Instantiate(
                                _DecalPrefab, 
                                decalPosition, 
                                Quaternion.identity, 
                                surfaceEntity.transform);
                            decalObject.name = $"{DESTROY_DECAL_PREFIX}-{entity.entityName}-{decalInfo.name}";
                            decalObject.GetComponent<SpriteRenderer>().sprite = decalSprite;
                            decalObject.GetComponent<Decal>().AttachToParentEntity(surfaceEntity, commonSuffix);
                            // Decals from bloody entities stay inactive unless the current user
                            // has blood enabled; all other decals are active.
                            decalObject.SetActive(!entityIsBloody || User.Current.userData.bloodEnabled);
                        }
                    }

                    // Blood marking runs for every surface, solid or not: a surface closer than
                    // 0.7 to the destroyed entity turns bloody, and the surface's bottom layer
                    // object turns bloody at any distance.
                    if (entityIsBloody)
                    {
                        if (surfaceEntity.bloodDisplayComponent != null &&
                            surfaceEntity.DistanceTo(entity) < 0.7)
						{
                            surfaceEntity.bloodDisplayComponent.SetBloody(true);
						}
                        
                        LevelEntity bottom = surfaceEntity.groundComponent.BottomLayerObject();
                        if (bottom != null && bottom.bloodDisplayComponent != null)
                        {
                            bottom.bloodDisplayComponent.SetBloody(true);
                        }
                    }
                }
                // Hack to clean excess limited objects on level that may have been destroyed after spawning decals
                environment.decalTracker.CleanExcessLimitedObjects(null);
            }
        }
    }

    /// <summary>
    /// Cuts one tile-sized slice from a decal, keeping only pixels where the decal is fully opaque
    /// and the ground-clipping texture has alpha above 0.8. It returns a sprite with a bottom-left
    /// pivot, or null if no pixel survived. Example: with 32 pixels per tile and the decal rect
    /// starting 0.25 tiles right of the tile corner, the offset is 8, so slice column 10 reads
    /// decal column 2 and columns 0 to 7 stay transparent.
    /// </summary>
    private Sprite ClipDecalSliceSprite(DestroyDecalInfo decalInfo, string clippingSpriteName, Vector2 decalPosition, Vector2 anchorPosition)
    {
        int pixelsPerTile = (int)LevelEnvironment.PixelsPerTile;
        int width = pixelsPerTile;
        int height = pixelsPerTile;
        Vector2 localPixelOffset = (decalPosition - anchorPosition) * pixelsPerTile;
        Color[] groundClippingSpritePixels = _groundClippingDecalPixelsByCardinality[clippingSpriteName];

        bool emptySlice = true;
        // Entries left unset keep the default Color, which is fully transparent.
        Color[] pixels = new Color[(width * height)];
        for (int ri = 0; ri < width; ri++)
        {
            for (int rj = 0; rj < height; rj++)
            {
                // Row-major from the bottom row, the layout SetPixels expects for a width×height
                // texture.
                int rix = width * rj + ri;
                int ox = (int)(ri - localPixelOffset.x);
                int oy = (int)(rj - localPixelOffset.y);
                if (ox >= 0 && oy >= 0 && ox < (int)decalInfo.size.x && oy < (int)decalInfo.size.y)
                {
                    int oix = (int)decalInfo.size.x * oy + ox;
                    Color decalPixel = decalInfo.pixels[oix];
                    
                    int surfaceX = ri;
                    int surfaceY = rj;
                    // Surface rows use the tile width as their row length and start
                    // GROUND_CLIPPING_SPRITE_Y_OFFSET rows up; column ri maps straight across.
                    int six = width * (surfaceY + GROUND_CLIPPING_SPRITE_Y_OFFSET) + surfaceX;
                    Color surfacePixel = groundClippingSpritePixels[six];

                    // We only want to check if the object decal pixel is completely opaque, and if
                    // the grass pixel is mostly so. We don't really need to blend other combinations
                    if (decalPixel.a == 1f && surfacePixel.a > 0.8f)
                    {
                        emptySlice = false;
                        pixels[rix] = decalPixel;
                    }
                }
            }
        }
        // Don't make empty textures
        if (emptySlice)
        {
            return null;
        }
        Texture2D texture2D = new Texture2D(width, height, TextureFormat.RGBA32, false)
        {
            filterMode = FilterMode.Point,
            wrapMode = TextureWrapMode.Clamp
        };
        texture2D.SetPixels(pixels);
        texture2D.Apply();
        Rect rect = new Rect(Vector2.zero, new Vector2(pixelsPerTile, pixelsPerTile));
        // Pixels per unit equal pixels per tile, so the slice covers exactly one world unit, and
        // the zero pivot anchors it at its bottom-left corner.
        return Sprite.Create(texture2D, rect, Vector2.zero, pixelsPerTile, 0, SpriteMeshType.FullRect);
    }
    
    /// <summary>
    /// Treats each surface as a 1×1 world-unit tile around its world centre: centre (3.5, 2.5)
    /// gives a rect from (3, 2) to (4, 3). Array indexes match the entity list.
    /// </summary>
    private Rect[] SurfaceRectsForEntities(List<LevelEntity> entities)
    {
        Rect[] rects = new Rect[entities.Count];

        for (int i = 0; i < entities.Count; i++)
        {
            LevelEntity entity = entities[i];

            Vector2 center = entity.WorldCenter();
            Vector2 min = center - new Vector2(0.5f, 0.5f);

            rects[i] = new Rect(min, Vector2.one);
        }
        return rects;
    }

    /// <summary>
    /// Marks the destroyer, not the destroyed entity, as bloody when it can show blood.
    /// </summary>
    private void DisplayBlood(LevelEntity destroyer)
    {
        if (destroyer.bloodDisplayComponent != null)
        {
            destroyer.bloodDisplayComponent.SetBloody(true);
        }
    }

    /// <summary>
    /// Only queues the entity; the event, the tileset refresh and the removal happen in the next
    /// SyncedUpdate.
    /// </summary>
    public void EntityDidDestroy(LevelEntity destroyer, LevelEntity destroyedEntity)
    {
        DebugLog($"{nameof(EntityDidDestroy).Bracketed()}{destroyedEntity.DescriptionShort.Bracketed()}");
        _queuedEntitiesToRemove.Add(destroyedEntity);
    }
    
    /// <summary>
    /// Per-sprite data cached for decal slicing: pixels and size are in texture pixels, worldSize
    /// is in world units.
    /// </summary>
    public class DestroyDecalInfo
    {
        public string name;
        public Color[] pixels;
        public Vector2 size;
        public Vector2 worldSize;
        public Sprite sprite;
    }

    /// <summary>
    /// Drops pending work without raising onEntityDidDestroy or touching tilesets.
    /// </summary>
    void ISyncedUpdatableSystem.ResetSystem()
    {
        _queuedEntitiesToRemove.Clear();
        _queuedTilesetCoordinatesToUpdate.Clear();
    }

    void ISyncedUpdatableSystem.SyncedUpdate()
    {
        foreach (LevelEntity queuedEntity in _queuedEntitiesToRemove)
        {
            // Listeners are notified before the entity is removed.
            onEntityDidDestroy.Invoke(queuedEntity);
            if (queuedEntity.tilesetComponent != null)
            {
                // The destroyed tile and its eight neighbours are queued. The set keeps shared
                // neighbours only once, so two side-by-side tiles give 12 coordinates rather than
                // 18.
                Coordinate coordinate = queuedEntity.tileObject.startCoordinate.Clone();
                _queuedTilesetCoordinatesToUpdate.Add(coordinate);
                _queuedTilesetCoordinatesToUpdate.UnionWith(coordinate.AdjacentCoordinate8s());
            }

            // If we're not in a networked level, then this is a singleplayer game,
            // remove the entity directly.
            if (!KRNetworkManager.IsNetworkActive)
            {
                // In a networked game the entity is not removed here.
                environment.RemoveEntity(queuedEntity);
            }
        }
        if (_queuedTilesetCoordinatesToUpdate.Any())
        {
            // One batched refresh covers every destroyed tileset entity of the tick.
            environment.tilesetSystem.UpdateTilesetsAtCoordinates(_queuedTilesetCoordinatesToUpdate);
        }

        _queuedEntitiesToRemove.Clear();
        _queuedTilesetCoordinatesToUpdate.Clear();
    }
}
