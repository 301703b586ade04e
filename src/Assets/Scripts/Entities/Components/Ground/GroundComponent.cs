/*
 * Makes an entity act as ground that other entities stand on, tracks which entities stand on it,
 * and sets their display offset and scale from the other entities on the same ground.
 * GroundedComponent adds entities to this component's occupant set and removes them, so the set
 * follows their groundEntityToCenterTo links. BecomeGround turns the entity into fixed terrain by
 * disabling its movement, and OnPool reverses that and restores isGround to its Awake value. While
 * the entity moves, StartMovingFoam creates a foam particle system behind it on first use and
 * retunes it on each call. The extension class answers ground questions for tile objects and
 * entities, and treats None as not ground.
 */
using System.Collections.Generic;
using System.Linq;
using BravoNo;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

/// <summary>
/// BecomeGround writes to entity.flatnessComponent with no null check.
/// </summary>
[RequireComponent(typeof(FlatnessComponent))]
public class GroundComponent : EntityComponent, IDisplayPositioner, ISortedRendererProvider
{
    /// <summary>
    /// Foam start speed is this value times distancePerTick, so distancePerTick 0.05 gives a
    /// startSpeed of -0.3.
    /// </summary>
    private const int _FOAM_START_SPEED_MULTIPLIER = -6;
    /// <summary>
    /// Both the particle cap and the emission rate per second are this value times distancePerTick,
    /// rounded: 0.05 gives 1600 × 0.05 = 80.
    /// </summary>
    private const int _FOAM_MAX_PARTICLES_MULTIPLIER = 1600;

    /// <summary>
    /// Read by the GroundType extension, which treats None as not a ground object.
    /// </summary>
    public Type type;
    /// <summary>
    /// Copied to _defaultIsGround in Awake and restored from it in OnPool, so a change made by
    /// BecomeGround lasts only until the entity is pooled.
    /// </summary>
    public bool isGround = true;
    /// <summary>
    /// Each of these takes the sorter's new sorting layer through OnSortingLayerUpdated.
    /// </summary>
    public Renderer[] mainRenderers;
    public Spine.Unity.SkeletonAnimation cornerSkeleton;
    public SpriteRenderer depthRenderer;
    public bool displaysGrassParticlesOnRun;
    public float movingFoamWidth = 0.4f;
    public UnityEvent onBecomeGround = new UnityEvent();
    /// <summary>
    /// Starting value that DesiredDisplayOffset adds the other occupants' offsets to.
    /// </summary>
    public Vector2 groundedEntityDisplayOffset = Vector2.zero;
    
    /// <summary>
    /// A set, so grounding the same entity twice stores it once, and ungrounding an entity that is
    /// not in it does nothing.
    /// </summary>
    private HashSet<LevelEntity> _groundedEntities = new HashSet<LevelEntity>();

    private bool _defaultIsGround;
    private ParticleSystem _movingFoamParticles;
    
    /// <summary>
    /// Returns a new array on each call, so callers loop over a snapshot; the HashSet gives no
    /// particular order.
    /// </summary>
    public LevelEntity[] GroundedEntities => _groundedEntities.ToArray();

    private void Awake()
    {
        _defaultIsGround = isGround;
    }

    public override void OnUnpooled()
    {
        base.OnUnpooled();
        // Paired with the RemoveListener call in OnPool, so a reused instance never holds two
        // listeners.
        entity.sorter.onSortingLayerUpdated.AddListener(OnSortingLayerUpdated);
    }

    /// <summary>
    /// Undoes what BecomeGround and StartMovingFoam changed and empties the occupant set, so the
    /// next unpool starts from the Awake state.
    /// </summary>
    public override void OnPool()
    {
        base.OnPool();
        StopMovingFoam();
        entity.sorter.onSortingLayerUpdated.RemoveListener(OnSortingLayerUpdated);
        _groundedEntities.Clear();
        isGround = _defaultIsGround;
        
        // Re-enables the components that BecomeGround disabled; like BecomeGround, it assumes an
        // entity with a movement component also has a grounded component.
        if(entity.movementComponent != null)
        {
            entity.movementComponent.enabled = true;
            entity.groundedComponent.enabled = true;
        }
        
        if(depthRenderer != null)
        {
            // Puts the depth renderer back on the Depth sorting layer for the next use.
            depthRenderer.sortingLayerName = "Depth";
        }
    }
    
    private void OnSortingLayerUpdated(string sortingLayerName)
    {
        foreach(Renderer renderer in mainRenderers)
        {
            renderer.sortingLayerName = sortingLayerName;
        }
    }

    public bool WillBeGround()
    {
        // False when the entity has no floatable component; otherwise the floatable component
        // decides.
        return entity.floatableComponent != null && entity.floatableComponent.WillBeGround();
    }

    /// <summary>
    /// Moves the entity to the Terrain layer and resorts, snaps the display onto the entity's
    /// transform to drop any display offset, then disables movement and grounding. With the
    /// grounded component disabled, IsGrounded reports false even though the ground link is kept.
    /// onBecomeGround listeners run last, after all the state has changed.
    /// </summary>
    public void BecomeGround()
    {
        isGround = true;
        entity.flatnessComponent.isFlat = true;
        entity.sorter.UpdateSortingLayer(Tile.Layer.Terrain);
        entity.sorter.ResortRenderers();
        entity.display.transform.position = entity.transform.position;
        
        if(entity.movementComponent != null)
        {
            entity.movementComponent.enabled = false;
            entity.groundedComponent.enabled = false;
        }
        
        onBecomeGround.Invoke();
    }

    public void StartMovingFoam(Direction moveDirection, float distancePerTick)
    {
        // If the tile's direction string lacks the side opposite the movement, no foam shows and
        // any running foam is stopped.
        if(!ShouldStartFoamInDirection(moveDirection))
        {
            StopMovingFoam();
            return;
        }
        
        // Created once as a child of the entity and reused on later calls; the resort lets the
        // sorter pick up its renderer through SortedRenderers.
        if(_movingFoamParticles == null)
        {
            GameObject prefab = Resources.Load<GameObject>("Prefabs/Particles/MovingFoamParticle");
            _movingFoamParticles = Instantiate(prefab, entity.transform).GetComponent<ParticleSystem>();
            entity.sorter.ResortRenderers();
        }
        
        // Places the emitter behind the movement: the world center moved movingFoamWidth against
        // the direction, 0.15 lower, at the entity's z. Moving right with a width of 0.4 puts it
        // 0.4 left of center.
        _movingFoamParticles.transform.position = (Vector3)(entity.WorldCenter() + moveDirection.Opposite().ToVector2() * movingFoamWidth) + new Vector3(0, -0.15f, entity.transform.position.z);
        // The movement angle in degrees rotates the emitter shape; negated and converted to
        // radians, it also sets each particle's start rotation.
        float rotationAngle = moveDirection.ToVector2().ToDegrees();
        
        ParticleSystem.MainModule main = _movingFoamParticles.main;
        main.startSpeed = _FOAM_START_SPEED_MULTIPLIER * distancePerTick;
        main.startRotationZ = -rotationAngle * Mathf.Deg2Rad;
        main.maxParticles = (_FOAM_MAX_PARTICLES_MULTIPLIER * distancePerTick).RoundToInt();
        
        ParticleSystem.ShapeModule shape = _movingFoamParticles.shape;
        shape.rotation = new Vector3(0, 0, rotationAngle);
        shape.scale = new Vector3(movingFoamWidth, 1, 1);
        
        ParticleSystem.EmissionModule emission = _movingFoamParticles.emission;
        // Emission per second equals the particle cap, so faster movement gives denser foam.
        emission.rateOverTime = main.maxParticles;
        
        // Plays only when stopped, so repeated calls retune the running system without restarting
        // it.
        if(!_movingFoamParticles.isPlaying)
        {
            _movingFoamParticles.Play();
        }
    }

    private bool ShouldStartFoamInDirection(Direction direction)
    {
        // True when the entity has no tileset component; otherwise the character for the opposite
        // direction must appear in directionsString.
        return entity.tilesetComponent == null || entity.tilesetComponent.directionsString.Contains(direction.Opposite().ToChar());
    }
    
    public void StopMovingFoam()
    {
        // Does nothing if no foam was ever created.
        _movingFoamParticles?.Stop();
    }
    
    public void GroundEntity(LevelEntity otherEntity)
    {
        _groundedEntities.Add(otherEntity);
    }

    public void UngroundEntity(LevelEntity otherEntity)
    {
        _groundedEntities.Remove(otherEntity);
    }

    /// <summary>
    /// Returns a grounded entity on the Bottom tile layer, or null if there is none; when several
    /// match, the one returned depends on the set's order.
    /// </summary>
    public LevelEntity BottomLayerObject()
    {
        foreach(LevelEntity entity in GroundedEntities)
        {
            if(entity.tileObject.Layer == Tile.Layer.Bottom)
            {
                return entity;
            }   
        }
        return null;
    }
    
    /// <summary>
    /// Returns zero when this entity is not ground at the moment. Otherwise it starts from
    /// groundedEntityDisplayOffset and adds the offset that every IDisplayPositioner on each other
    /// occupant wants for otherEntity. otherEntity is skipped so it does not offset itself.
    /// </summary>
    public Vector2 DesiredDisplayOffset(LevelEntity otherEntity)
    {
        if(!isGround)
        {
            return Vector2.zero;
        }
        
        Vector2 desiredDisplayOffset = groundedEntityDisplayOffset;
        
        foreach(LevelEntity entity in GroundedEntities)
        {
            if(entity != otherEntity)
            {
                IDisplayPositioner[] positioners = entity.GetComponents<IDisplayPositioner>();
                foreach(IDisplayPositioner positioner in positioners)
                {
                    desiredDisplayOffset += positioner.DesiredDisplayOffset(otherEntity);
                }
            }
        }
        return desiredDisplayOffset;
    }

    /// <summary>
    /// Multiplies, starting from 1, the scales that the other occupants' IDisplayScaler components
    /// want for otherEntity; scalers of 0.8 and 0.5 give 0.4. Returns 1 when this entity is not
    /// ground.
    /// </summary>
    public float DesiredDisplayScale(LevelEntity otherEntity)
    {
        if(!isGround)
        {
            return 1;
        }
        
        float desiredDisplayScale = 1f;
        
        foreach(LevelEntity entity in GroundedEntities)
        {
            if(entity != otherEntity)
            {
                IDisplayScaler[] scalers = entity.GetComponents<IDisplayScaler>();
                foreach(IDisplayScaler scaler in scalers)
                {
                    desiredDisplayScale *= scaler.DesiredDisplayScale(otherEntity);
                }
            }
        }
        return desiredDisplayScale;
    }

    /// <summary>
    /// Gives the sorter the corner skeleton, depth renderer and foam renderer, each only when
    /// present, all with a locked sorting layer; the foam renderer appears only after
    /// StartMovingFoam has created it.
    /// </summary>
    public List<SortedRenderer> SortedRenderers()
    {
        List<SortedRenderer> list = new List<SortedRenderer>();
        if(cornerSkeleton != null)
        {
            list.Add(new SortedRenderer(cornerSkeleton.GetComponent<Renderer>(), SortedRenderer.Priority.High, true));
        }
        if(depthRenderer != null)
        {
            list.Add(new SortedRenderer(depthRenderer, SortedRenderer.Priority.Default, true));
        }
        if(_movingFoamParticles != null)
        {
            list.Add(new SortedRenderer(_movingFoamParticles.GetComponent<ParticleSystemRenderer>(), SortedRenderer.Priority.Default, true));
        }
        return list;
    }

    /// <summary>
    /// True if any entity standing here has the given obstacle type; ContainsHole calls this with
    /// Hole.
    /// </summary>
    public bool IsGroundForObstacle(ObstacleComponent.Type obstacleType)
    {
        foreach(LevelEntity entity in _groundedEntities)
        {
            if(entity.ObstacleType() == obstacleType)
            {
                return true;
            }
        }

        return false;
    }
    
    private void UNetVersion()
    {
    }

    public override bool OnSerialize(NetworkWriter writer, bool forceAll)
    {
        return base.OnSerialize(writer, forceAll);
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        base.OnDeserialize(reader, initialState);
    }
    
    public enum Type
    {
        None, // Do not use.
        Solid,
        Breakable,
        Potion
    }
}

public static class GroundComponentExtensions
{
    /// <summary>
    /// A tile object that is not ground gives None; otherwise subType is cast straight to the enum,
    /// so subType values must match the enum numbers (Solid 1, Breakable 2, Potion 3).
    /// </summary>
    public static GroundComponent.Type GroundType(this TileObject self)
    {
        if(!self.IsGround)
        {
            return GroundComponent.Type.None;
        }
        return (GroundComponent.Type)self.subType;
    }
    
    /// <summary>
    /// Reads the component's type and not isGround, so a ground object that is not ground at the
    /// moment still reports its type; IsGround checks the current state.
    /// </summary>
    public static GroundComponent.Type GroundType(this LevelEntity self)
    {
        if(self.groundComponent == null)
        {
            return GroundComponent.Type.None;
        }
        return self.groundComponent.type;
    }
    
    public static bool IsGroundObject(this LevelEntity self)
    {
        return self.GroundType() > GroundComponent.Type.None;
    }

    public static bool IsGround(this LevelEntity self)
    {
        return self.groundComponent != null && self.groundComponent.isGround;
    }

    public static bool ContainsHole(this LevelEntity self)
    {
        return self.groundComponent != null && self.groundComponent.IsGroundForObstacle(ObstacleComponent.Type.Hole);
    }

    /// <summary>
    /// Solid ground for which the level definition has no positional movement.
    /// </summary>
    public static bool IsStaticSolidGround(this TileObject self, LevelDefinition levelDefinition)
    {
        return self.IsSolidGround() && !levelDefinition.HasPositionalMovement(self);
    }
    
    public static bool IsSolidGround(this TileObject self)
    {
        // The same test as GroundType() == Solid, written against subType.
        return self.IsGround && self.subType == (int)GroundComponent.Type.Solid;
    }
}
