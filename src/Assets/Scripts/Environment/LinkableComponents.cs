/*
 * Keeps links between level entities, such as a switch and the entities it drives. The base
 * component holds a runtime set of linked entities and clears back-references on both sides when
 * unlinking. The ground variant instead reads links from the level definition by tile-object id,
 * looks up the live entities on each enumeration, and gives the level builder an undoable
 * operation to toggle a link.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using BravoNo;

// For matching ground entities to those with spawn features, like a switch.
public class GroundLinkableComponent : LinkableComponent, IBuilderLinkable
{
    /// <summary>
    /// Built lazily from the level definition each time it is enumerated; ids with no live entity
    /// are skipped, and the runtime set filled by LinkEntity plays no part here.
    /// </summary>
    public override IEnumerable<LevelEntity> LinkedEntities
    {
        get
        {
            LevelDefinition levelDefinition = entity.environment.gameState.levelDefinition;
            var linkedObjectIds = levelDefinition.LinkedTileObjectIds(entity.tileObject);
            if (!linkedObjectIds.IsEmpty())
            {
                foreach (var groundObjectId in linkedObjectIds)
                {
                    LevelEntity groundEntity = entity.environment.EntityWithObjectId(groundObjectId);
                    if (groundEntity != null)
                    {
                        yield return groundEntity;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Only ground entities can be chosen as link targets in the builder.
    /// </summary>
    bool IBuilderLinkable.CanLink(LevelEntity entity)
    {
        return entity.IsGround();
    }

    List<IUndoableOperation> IBuilderLinkable.ToggleLinkOperations(TileObject otherTileObject)
    {
        List<IUndoableOperation> operations = new List<IUndoableOperation>();
        PositionalMovement positionalMovement = entity.environment.PositionalMovement(entity.tileObject);
        // One operation records this entity's id against the other tile object, together with this
        // entity's positional movement.
        operations.Add(new ToggleLinkedGroundIdsOperation(otherTileObject, entity.tileObject.id, positionalMovement));
        return operations;
    }
}

public class LinkableComponent : EntityComponent
{
    private HashSet<LevelEntity> _linkedEntities = new HashSet<LevelEntity>();

    public virtual IEnumerable<LevelEntity> LinkedEntities
    {
        get
        {
            foreach (var entity in _linkedEntities)
            {
                yield return entity;
            }
        }
    }

    public override void OnPool()
    {
        base.OnPool();
        _linkedEntities.Clear();
    }

    /// <summary>
    /// Returns the first entity that LinkedEntities yields, or null when there is none; with the
    /// base HashSet, which entity comes first is not defined.
    /// </summary>
    public LevelEntity NextLinkedEntity()
    {
        LevelEntity toReturn = null;
        foreach (var linkedEntity in LinkedEntities)
        {
            toReturn = linkedEntity;
            break;
        }
        return toReturn;
    }

    public void LinkEntity(LevelEntity otherEntity)
    {
        _linkedEntities.Add(otherEntity);
    }

    public void UnlinkEntity(LevelEntity otherEntity)
    {
        _linkedEntities.Remove(otherEntity);
    }

    private bool IsLinked(LevelEntity otherEntity)
    {
        return _linkedEntities.Contains(otherEntity);
    }

    public bool HasLinkedEntity()
    {
        return _linkedEntities.Count > 0;
    }

    /// <summary>
    /// Each linked entity first drops its link back to this entity and this entity from its switch
    /// list, so no one-sided links remain after the set is cleared.
    /// </summary>
    public void UnlinkAll()
    {
        foreach (var entity in _linkedEntities)
        {
            if (entity.linkableComponent != null && entity.linkableComponent.IsLinked(this.entity))
            {
                entity.linkableComponent.UnlinkEntity(this.entity);
            }
            if (entity.toggleComponent != null && entity.toggleComponent.linkedSwitches.Contains(this.entity))
            {
                entity.toggleComponent.linkedSwitches.Remove(this.entity);
            }
        }
        _linkedEntities.Clear();
    }
}

public static class LinkableComponentExtensions
{
    /// <summary>
    /// Compares tile object ids instead of references, so an entity that has been rebuilt with the
    /// same id still matches.
    /// </summary>
    public static bool IsLinkedTo(this LevelEntity self, LevelEntity otherGroundEntity)
    {
        if (self.linkableComponent == null)
        {
            return false;
        }

        foreach (var linkedEntity in self.linkableComponent.LinkedEntities)
        {
            if (linkedEntity.tileObject.id.Equals(otherGroundEntity.tileObject.id))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Reads the component's runtime set, so for the ground variant it reflects LinkEntity calls
    /// and not the level-definition links.
    /// </summary>
    public static bool HasLinkedEntity(this LevelEntity self)
    {
        return self.linkableComponent != null && self.linkableComponent.HasLinkedEntity();
    }
}
