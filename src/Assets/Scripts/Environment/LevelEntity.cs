/*
 * Ties one placed level piece (its tile data, display object and sibling components) into the
 * level environment for both offline play and networked clients. On a client, the tile object
 * arrives as a synced JSON string in OnStartClient, and ReplaceInEnvironment swaps it in and
 * registers the entity again. Each synced tick keeps a resting entity centred on a moving ground
 * entity. Once spawning completes, scripted rotation or positional movement is started for
 * entities that begin on. The entity also gives its renderers to LevelEntitySorter, spreads tint
 * colours to its visuals and folds its components into one state hash.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using BravoNo;
using Spine.Unity;

[RequireComponent(typeof(PositionTracker))]
[RequireComponent(typeof(FollowCostComponent))]
[RequireComponent(typeof(LevelEntitySorter))]
[RequireComponent(typeof(EasingComponent))]
[ExecuteInEditMode]
public partial class LevelEntity : ComponentBehavior, ISyncedUpdatable, IEnvironmentSpawnListener, ISortedRendererProvider, IColorable
{
    /// <summary>
    /// Tells where the transform sits within its tile. With Center the transform is the tile
    /// centre; with TopLeft it is the top-left corner, and WorldCenter and AlignedPosition shift by
    /// half a tile to convert between the two.
    /// </summary>
    public enum AssetAlignment
    {
        Center = 0,
        TopLeft = 1,
    }

    public string entityName;
    [Tooltip("True if the entity name can be themed. i.e. wall_metal_forest.")]
    public bool themable;
    public AssetAlignment alignment;
    public GameObject display;
    public bool ignoresAnimationPause;
    public int defaultStartRotation;

    /// <summary>
    /// Set as JSON so that the SyncVar can carry it to clients; OnStartClient rebuilds tileObject
    /// from it when it is not empty.
    /// </summary>
    [ReadOnly]
    [SyncVar]
    public string jsonTileObject;
    [ReadOnly]
    public TileObject tileObject;
    [SyncVar]
    [ReadOnly]
    public int connectionId;
    [NonSerialized]
    public EntityMessageDisplay activeMessageDisplay;

    /// <summary>
    /// Last colour given through IColorable.UpdateColor, returned by CurrentColor.
    /// </summary>
    private Color _color;
    private SpriteRenderer _spriteRenderer;

    private void Awake()
    {
        CacheComponents();
    }

    private void Start()
    {
        StartCommon();
    }

    /// <summary>
    /// True unless BeginsInOffState, so it follows the same precedence of positional-movement data
    /// over tile start features.
    /// </summary>
    public bool StartsOn
    {
        get
        {
            return !BeginsInOffState();
        }
    }

    public Direction StartDirection
    {
        get
        {
            return tileObject.StartDirection;
        }
    }

    public string Description
    {
        get
        {
            // Builds a debug line of the upper-cased name and short id, the start coordinate, the
            // bracketed world centre and any current operation's description; a missing tileObject
            // leaves the coordinate blank instead of throwing.
            var center = WorldCenter();
            var othersCenters = " ";
            var op = this.CurrentOperation();
            if (op != null)
            {
                othersCenters += op.Description;
            }
            var coordStr = tileObject?.startCoordinate.Description;
            return DescriptionShort + " " + coordStr + (center.x + ", " + center.y).Bracketed() + othersCenters;
        }
    }

    public string DescriptionShort
    {
        get
        {
            return entityName?.ToUpper() + " " + tileObject?.ShortId;
        }
    }

    public SpriteRenderer spriteRenderer
    {
        get
        {
            // Looked up lazily and cached; while display is null, every read returns null and
            // tries again next time.
            if (_spriteRenderer == null && display != null)
            {
                _spriteRenderer = display.GetComponent<SpriteRenderer>();
            }
            return _spriteRenderer;
        }
    }

    /// <summary>
    /// Runs from Start and from OnStartClient, so the pause listener is added on each path that
    /// reaches it; environment may be null, which skips the subscription.
    /// </summary>
    private void StartCommon()
    {
        environment?.onAnimationsPauseUpdated.AddListener(UpdateAnimationPause);
    }

    public override void OnStartClient()
    {
        base.OnStartClient();
        // Only a server-filled SyncVar holds JSON here; with an empty string the existing
        // tileObject is kept as it is.
        if (!StringExtensions.IsEmpty(jsonTileObject))
        {
            ReplaceInEnvironment(jsonTileObject.FromJSON<TileObject>());
        }
        StartCommon();
    }

    /// <summary>
    /// An entity with a character component gets its tile object's start rotation set to 180
    /// degrees each time it is enabled; this needs tileObject to be non-null.
    /// </summary>
    private void OnEnable()
    {
        if (characterComponent != null)
        {
            tileObject.StartRotation = 180.0f;
        }
    }

    /// <summary>
    /// Stops any running message coroutines and hides the display, so a message does not keep
    /// animating over a disabled entity.
    /// </summary>
    private void OnDisable()
    {
        if (activeMessageDisplay != null)
        {
            activeMessageDisplay.StopAllCoroutines();
            activeMessageDisplay.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Keeps the environment's entity registry in step when the networked object is destroyed.
    /// </summary>
    public override void OnNetworkDestroy()
    {
        base.OnNetworkDestroy();
        environment.RemoveEntity(this);
    }

    /// <summary>
    /// As a Command this runs on the server when called from the owning client; the netId lookup
    /// skips destroying an object the server no longer tracks.
    /// </summary>
    [Command]
    public void CmdServerDestroy()
    {
        if (NetworkServer.FindLocalObject(this.netId) != null)
        {
            this.Log("Invoking NetworkServer.Destroy on " + this.gameObject);
            NetworkServer.Destroy(this.gameObject);
        }
    }

    /// <summary>
    /// Requires a current tileObject, because its id is read before the swap. The entity is taken
    /// out without being destroyed, the tile object is replaced, and the entity is added back.
    /// </summary>
    public void ReplaceInEnvironment(TileObject newTileObject)
    {
        var originalId = this.tileObject.id;
        environment.RemoveEntityWithoutDestroy(this);
        this.tileObject = newTileObject;
        environment.AddLevelEntity(this, true);
        // In build mode, the builder's level definition still holds the old id, so that entry is
        // renamed to the new id to keep the editor data pointing at this entity.
        if (LevelContext.Instance.isBuildMode)
        {
            var builderManager = GameObject.FindObjectOfType<BuilderManager>();
            var originalTileObject = builderManager.levelDefinition.TileObjectWithId(originalId);
            originalTileObject.id = newTileObject.id;
        }
    }

    /// <summary>
    /// Pauses or resumes every particle system and Spine skeleton under this object; entities
    /// flagged with ignoresAnimationPause keep animating.
    /// </summary>
    public void UpdateAnimationPause(bool isPaused)
    {
        if (ignoresAnimationPause)
        {
            return;
        }
        var particleSystems = GetComponentsInChildren<ParticleSystem>();
        foreach (var particleSystem in particleSystems)
        {
            particleSystem.SetPaused(isPaused);
        }
        var skeletonAnimations = GetComponentsInChildren<SkeletonAnimation>();
        foreach (var skeleton in skeletonAnimations)
        {
            skeleton.SetPaused(isPaused);
        }
    }

    public void SetVulnerable(bool vulnerable)
    {
        // These are the components that let the entity be hurt or moved by effects; any the entity
        // lacks are null and skipped.
        var vulnerableComponents = new List<EntityComponent>() { destroyComponent, poisonableComponent, freezableComponent, burnableComponent, charmableComponent, movementComponent };
        foreach (EntityComponent component in vulnerableComponents)
        {
            if (component != null)
            {
                component.enabled = vulnerable;
            }
        }
    }

    /// <summary>
    /// Flips each kind of scripted movement the entity has: positional movement resumes toward its
    /// next waypoint or pauses, and rotation starts or stops. It does nothing in build mode, so the
    /// editor shows entities at rest.
    /// </summary>
    public void ToggleScriptedMovement()
    {
        if (LevelContext.Instance.isBuildMode)
        {
            return;
        }
        if (this.HasPositionalMovement())
        {
            if (positionalMovementComponent.isPaused)
            {
                positionalMovementComponent.StartMovementTowardsNextWaypoint();
            }
            else
            {
                positionalMovementComponent.Pause();
            }
        }
        if (this.HasRotationalMovement())
        {
            if (rotationalMovementComponent.isRotating)
            {
                rotationalMovementComponent.StopRotation();
            }
            else
            {
                rotationalMovementComponent.StartRotation();
            }
        }
    }

    #region - ISyncedUpdatable - 

    void ISyncedUpdatable.SyncedUpdate(int gameplayTick, float delta)
    {
        // An entity resting on a ground entity copies that ground's motion only while it is not
        // moving itself; otherwise its own movement controls its position.
        var groundEntity = this.GroundEntityToCenterTo();
        // Assumes entities on the ground that can move will have a MovementComponent or a PositionalMovementComponent.
        // ** See GroundedComponentExtensions.GroundEntityToCenterTo()
        if (groundEntity != null && !IsMoving())
        {
            if (groundEntity.IsMoving())
            {
                // The ground's centre is turned back into this entity's own alignment before
                // tracking, so TopLeft-aligned entities stay centred on the ground.
                positionTracker.UpdatePosition(AlignedPosition(groundEntity.WorldCenter()));
            }

            // The display is offset from the transform by the ground's requested offset on every
            // tick, even when the ground is still.
            display.transform.position = transform.position + (Vector3)groundEntity.groundComponent.DesiredDisplayOffset(this);
        }
    }

    bool ISyncedUpdatable.ShouldStopUpdates()
    {
        var groundEntity = this.GroundEntityToCenterTo();
        // Updates stop when there is no grounded component, or when nothing can move: the entity
        // has no movement component and its ground has no positional movement. With no ground and
        // no movement component, updates continue.
        return groundedComponent == null || (movementComponent == null && groundEntity != null && !groundEntity.HasPositionalMovement());
    }

    #endregion

    #region - Tracking - 

    /// <summary>
    /// For TopLeft alignment, the centre is half a tile right and half a tile down from the
    /// transform; AlignedPosition applies the opposite shift, so a round trip returns the same
    /// point.
    /// </summary>
    public Vector2 WorldCenter()
    {
        if (alignment == AssetAlignment.TopLeft)
        {
            return transform.position + new Vector3(LevelEnvironment.TileSize / 2, LevelEnvironment.TileSize / -2);
        }
        else
        {
            return transform.position;
        }
    }

    public Vector2 AlignedPosition(Vector2 worldCenterPosition)
    {
        if (alignment == AssetAlignment.TopLeft)
        {
            return worldCenterPosition + new Vector2(LevelEnvironment.TileSize / -2, LevelEnvironment.TileSize / 2);
        }
        else
        {
            return worldCenterPosition;
        }
    }

    public Direction DirectionTowards(LevelEntity otherEntity)
    {
        return DirectionTowards(otherEntity.WorldCenter());
    }

    public Direction DirectionTowards(Vector2 position)
    {
        return WorldCenter().DirectionTowards(position);
    }

    public float DistanceTo(LevelEntity otherEntity)
    {
        return DistanceTo(otherEntity.WorldCenter());
    }

    public float DistanceTo(Vector2 position)
    {
        return Vector2.Distance(WorldCenter(), position);
    }

    /// <summary>
    /// Counts as moving if any of three sources is active: the movement component, active
    /// positional movement, or easing into position.
    /// </summary>
    public bool IsMoving()
    {
        return (movementComponent != null && movementComponent.IsMoving()) || this.HasActivePositionalMovement() || this.IsEasingIntoPosition();
    }

    public bool IsMovingTowards(LevelEntity otherEntity)
    {
        LevelEntity otherProjectedLanding = otherEntity.ProjectedLandingEntity();
        // Two entities that are projected to land on the same entity count as moving toward each
        // other whatever their directions; otherwise the moving direction must match the direction
        // to the other's centre.
        if (otherProjectedLanding != null && this.ProjectedLandingEntity() == otherProjectedLanding)
        {
            return true;
        }
        return MovingDirection() == DirectionTowards(otherEntity);
    }

    public bool IsMovingTowards(Vector2 position)
    {
        return MovingDirection() == DirectionTowards(position);
    }

    /// <summary>
    /// Sources are checked in a fixed priority: the current operation's position easer, easing,
    /// positional movement, a piston paddle, and last the tracker's translation. The first that
    /// applies decides the direction, and None is returned when none applies.
    /// </summary>
    public Direction MovingDirection()
    {
        // Do not assume these states are mutual exclusion.
        // Example order priority: MovementComponent vs. levelEntity.easingComponent

        if (movementComponent != null && movementComponent.IsMoving())
        {
            var operation = this.CurrentOperation();
            if (operation != null)
            {
                return operation.positionEaser.Direction();
            }
        }

        if (this.IsEasingIntoPosition())
        {
            return this.EaseDirection();
        }

        if (this.HasActivePositionalMovement())
        {
            return positionalMovementComponent.CurrentDirection();
        }

        var piston = GetComponent<Piston>();
        if (piston != null && piston.paddlePositioner != null)
        {
            return piston.paddlePositioner.Direction();
        }

        return positionTracker.HasTranslation() ? positionTracker.TranslationDirection() : Direction.None;
    }

    public bool IsTowards(Direction direction, LevelEntity otherEntity)
    {
        return direction == DirectionTowards(otherEntity);
    }

    public bool ShouldEntitySlip(LevelEntity otherEntity)
    {
        return false;
    }

    #endregion

    #region - Startup Methods -

    /// <summary>
    /// Valid positional-movement data overrides the tile object's OffState start feature.
    /// </summary>
    public bool BeginsInOffState()
    {
        PositionalMovement positionalMovement = this.PositionalMovement();
        if (positionalMovement.IsValid())
        {
            return positionalMovement.StartsOff;
        }
        else
        {
            return tileObject.HasStartFeature(TileObject.StartFeatureAttributes.OffState);
        }
    }

    /// <summary>
    /// Entities on non-solid ground, or with positional movement, can change position during play,
    /// so they are the ones reset with the environment.
    /// </summary>
    public bool ShouldResetOnEnvironmentReset()
    {
        return (this.GroundType() != GroundComponent.Type.Solid) || this.HasPositionalMovement();
    }

    void IEnvironmentSpawnListener.OnEnvironmentSpawnComplete()
    {
        // Entities that begin on have rotation started once spawning ends, unless it is already
        // running.
        if (!BeginsInOffState() && this.HasRotationalMovement() && !rotationalMovementComponent.isRotating)
        {
            ToggleScriptedMovement();
        }

        PositionalMovement positionalMovement = this.PositionalMovement();
        // Positional movement is resumed only when its data is valid, does not start off, and is
        // currently paused.
        if (positionalMovement.IsValid() && !positionalMovement.StartsOff && positionalMovementComponent.isPaused)
        {
            ToggleScriptedMovement();
        }
    }

    #endregion

    #region - ISortedRendererProvider -

    /// <summary>
    /// Skeleton renderers are used in place of display children whenever a skeleton animation
    /// component exists; with neither source, the list is empty.
    /// </summary>
    List<SortedRenderer> ISortedRendererProvider.SortedRenderers()
    {
        var toReturn = new List<SortedRenderer>();
        if (skeletonAnimationComponent != null)
        {
            foreach (var skeleton in skeletonAnimationComponent.skeletons)
            {
                toReturn.Add(new SortedRenderer(skeleton.GetComponent<Renderer>(), SortedRenderer.Priority.Default));
            }
        }
        else if (display != null)
        {
            var children = display.GetComponentsInChildren<Renderer>();
            foreach (var renderer in children)
            {
                toReturn.Add(new SortedRenderer(renderer, SortedRenderer.Priority.Default));
            }
        }
        return toReturn;
    }

    #endregion

    #region - IColorable -

    /// <summary>
    /// Applies the colour to each particle material and its trail material, to each Spine skeleton
    /// and to each sprite renderer under this object. Reading a renderer's material gives that
    /// renderer its own material instance.
    /// </summary>
    void IColorable.UpdateColor(Color color)
    {
        _color = color;
        var particleSystems = GetComponentsInChildren<ParticleSystem>();
        foreach (var particleSystem in particleSystems)
        {
            var particleSystemRenderer = particleSystem.GetComponent<ParticleSystemRenderer>();
            particleSystemRenderer.material.SetColor("_Color", color);
            if (particleSystemRenderer.trailMaterial != null)
            {
                particleSystemRenderer.trailMaterial.SetColor("_Color", color);
            }
        }
        var skeletonAnimations = GetComponentsInChildren<SkeletonAnimation>();
        foreach (var skeleton in skeletonAnimations)
        {
            skeleton.Skeleton.SetColor(color);
        }
        var spriteRenderers = GetComponentsInChildren<SpriteRenderer>();
        foreach (var spriteRenderer in spriteRenderers)
        {
            spriteRenderer.color = color;
        }
    }

    Color IColorable.CurrentColor()
    {
        return _color;
    }

    #endregion

    #region - IStateHashable -

    /// <summary>
    /// XOR merges the component hashes regardless of their order, then mixes in the tile object id
    /// so that entities with the same state still differ.
    /// </summary>
    public int StateHash()
    {
        var descriptionHash = 0;
        foreach (var stateHash in stateHashableComponents)
        {
            if (stateHash != null)
            {
                descriptionHash ^= stateHash.StateHash();
            }
        }
        descriptionHash ^= tileObject.id.GetHashCode();
        return descriptionHash;
    }

    public string StateDescription()
    {
        var descriptionHash = StateHash();
        string toReturn = StringExtensions.Bracketed(descriptionHash) + " " + Description + "\n";
        foreach (var stateHash in stateHashableComponents)
        {
            // Skips the entry that is this component itself, leaving only the other components,
            // each on its own tab-indented line.
            if ((stateHash as Component) != this)
            {
                toReturn += "\t" + (StringExtensions.Bracketed(stateHash.GetType())) + " " + stateHash.StateDescription() + "\n";
            }
        }
        return toReturn;
    }

    /// <summary>
    /// Fetched fresh on every access, so it reflects components added or removed at runtime.
    /// </summary>
    public IStateHashable[] stateHashableComponents { get { return GetComponents<IStateHashable>(); } }

    #endregion

    #region - IComparable - 

    /// <summary>
    /// Delegates to the tile objects, so entities are ordered by their tile placement rather than
    /// their current position.
    /// </summary>
    public int CoordinateSortResult(LevelEntity otherEntity)
    {
        return tileObject.CoordinateSortResult(otherEntity.tileObject);
    }

    #endregion
}

public static class LevelEntityExtensions
{
    /// <summary>
    /// Assumes the object carries a LevelEntity; without one, the component lookup gives null
    /// before the name is read.
    /// </summary>
    public static string GetEntityName(this GameObject self)
    {
        return self.GetComponent<LevelEntity>().entityName;
    }
}
