using System.Collections.Generic;
using BravoNo;
using Spine.Unity;
using Spine.Unity.Modules;
using UnityEngine;
using UnityEngine.Events;
using System.Linq;

/// <summary>
/// Base of a rotating saw. It owns a separate Saw entity on the tile next to it in its start
/// direction, and moves that saw around its own center as it rotates.
/// </summary>
public class RotatingSaw : EntityComponent, ISortedRendererListener, IEnvironmentAddListener,
        IEnvironmentRemoveListener, IBuilderCallbacks, IColorable, IRotateOption
{
    public LevelEntity sawEntity { get; private set; }

    public override void OnUnpooled()
    {
        base.OnUnpooled();

        // Saw should only be unpooled if it comes from the editor
        // and not added to a real LevelEnvironment yet
        if (entity.environment == null)
        {
            CreateSawEntity();
            sawEntity.transform.parent = transform;

            // We need to listen for the base's layer changes to update the internal saw's layer
            entity.sorter.onSortingLayerUpdated.AddListener(OnSortingLayerUpdated);
            entity.sorter.onObjectLayerUpdated.AddListener(OnObjectLayerUpdated);
        }
    }

    public override void OnPool()
    {
        base.OnPool();

        // Only a saw created by the editor path is removed here. One living in an environment is
        // removed through OnEnvironmentWillRemove.
        if (entity.environment == null)
        {
            RemoveSaw();
        }

        entity.sorter.onSortingLayerUpdated.RemoveListener(OnSortingLayerUpdated);
        entity.sorter.onObjectLayerUpdated.RemoveListener(OnObjectLayerUpdated);
    }

    private void OnSortingLayerUpdated(string sortingLayerName)
    {
        sawEntity.sorter.UpdateSortingLayer(sortingLayerName);
    }

    private void OnObjectLayerUpdated(Constants.Layer objectLayer)
    {
        sawEntity.sorter.UpdateObjectLayer(objectLayer);
    }
    /// <summary>
    /// Builds the saw's tile object from the Saw obstacle with the base's skin. Its id is the base
    /// id plus "-saw", so "b7" gives "b7-saw". This overwrites sawEntity, so any earlier saw must
    /// already be removed.
    /// </summary>
    private LevelEntity CreateSawEntity()
    {
        TileObject sawTileObject = TileObjectManager.GetObstacleObject(ObstacleComponent.Type.Saw, entity.tileObject.SkinType);
        sawTileObject.id = entity.tileObject.id + "-saw";
        sawTileObject.startCoordinate = SawStartCoordinate();
        sawTileObject.StartFeatureMask = entity.tileObject.StartFeatureMask;

        sawEntity = LevelEntityFactory.Instance.UnpoolEntity(sawTileObject, entity.environment);

        // Make our saw's rotational movement component also control the saw based on the new rotating saw component rotational movement.
        sawEntity.rotationalMovementComponent = entity.rotationalMovementComponent;
        // Back-reference that lets Saw.SyncedUpdate call UpdateSawPosition every tick.
        sawEntity.GetComponent<Saw>().sawBase = this;

        // Kind of a hack to prevent weirdness when enemies fall off the saw
        sawEntity.groundedDelegateComponent.groundedDelegate = entity;


        // Put the saw in the saw position (it is initially placed in the center)
        sawEntity.transform.position = DesiredSawPosition(entity.tileObject.StartRotation);

        // We want to track the saw's position rather than requiring those checking
        // for the saw to handle updates.
        sawEntity.positionTracker.alwaysUpdate = true;

        return sawEntity;
    }

    private Coordinate SawStartCoordinate()
    {
        // The saw's tile is the one next to the base in the base's start direction.
        return entity.tileObject.startCoordinate.CoordinateInDirection(entity.StartDirection);
    }

    private void RemoveSaw()
    {
        // Does nothing when there is no saw, so repeated calls have no effect.
        if (sawEntity != null)
        {
            if (entity.environment == null)
            {
                // Wasn't added to an environment via the builder, pool the entity instead.
                LevelEntityFactory.Instance.PoolEntity(sawEntity);
            }
            else
            {
                entity.environment.RemoveEntity(sawEntity);
            }
            // Cleared so UpdateSawPosition, UpdateColor and the sort closure fall back to no-saw
            // behaviour.
            sawEntity = null;
        }

    }

    public void UpdateSawPosition()
    {
        if (sawEntity != null)
        {
            sawEntity.positionTracker.UpdatePosition(DesiredSawPosition(entity.rotationalMovementComponent.rotation));
        }
    }

    /// <summary>
    /// Places the saw one scaled tile from the base center, turned by -rotation. With TileSize 1,
    /// localScale.y 2 and rotation 0 the saw sits 2 units straight above the center.
    /// </summary>
    private Vector2 DesiredSawPosition(float rotation)
    {
        // LevelEntityFactory.UnpoolEntity scales entity sizes by LevelEnvironment.TileSize on load.
        var extraWidthScaling = LevelEnvironment.TileSize * transform.localScale.y;

        // Get the center of the original TileObject, then position it at
        // the appropriate point around the base so the saw rotates around the base.
        Vector2 objectOffset = new Vector2(0f, extraWidthScaling).Rotate(-rotation);
        return entity.WorldCenter() + objectOffset;
    }

    void ISortedRendererListener.OnSortedRenderersDidUpdate(Dictionary<Renderer, SortedRenderer> sortedRendererByRenderer)
    {
        // Replaces each part renderer's sort order with a closure evaluated at sort time. Part 0
        // always draws below the saw, and the other parts stack above the base. With base order
        // 100 and saw order 103, part 0 gets min(102, 100) = 100 and part 2 gets 102. With saw
        // order 98, part 0 gets 97.
        var separator = entity.skeletonAnimationComponent.skeletonRenderSeparator;

        var meshRenderers = separator.partsRenderers.Select((pr) => pr.MeshRenderer).ToList();

        for (var i = 0; i < separator.partsRenderers.Count; ++i)
        {
            var meshRenderer = separator.partsRenderers[i].MeshRenderer;
            // Every part renderer must already be a key in the map, or the indexer throws.
            var sortedRenderer = sortedRendererByRenderer[meshRenderer];

            sortedRenderer.CustomSortOrder = (theRenderer) =>
            {
                var theMeshRenderer = theRenderer as MeshRenderer;
                // A renderer not found in the list gets index -1, which puts it one below the base
                // order.
                var rendererIndex = meshRenderers.IndexOf(theMeshRenderer);
                var sawBaseSortingOrder = entity.sorter.sortingOrder;

                // If there's no internal saw, fall back to the base saw entity's sorting order.
                if (sawEntity == null)
                {
                    return sawBaseSortingOrder + rendererIndex;
                }

                // Otherwise, include the saw in the ordering relative to the position of the saw.

                // We call this in here since the order updates so frequently, and we want to
                // avoid issues with sorting using the old saw position.
                sawEntity.sorter.UpdateSortingOrder();

                const int FORCE_UNDER_LIMIT = 1;

                if (rendererIndex == 0) {
                    return Mathf.Min(sawEntity.sorter.sortingOrder - FORCE_UNDER_LIMIT,
                        sawBaseSortingOrder);
                }
                else
                {
                    return sawBaseSortingOrder + rendererIndex;
                }
            };
        }

    }

    void IEnvironmentAddListener.OnEnvironmentDidAdd()
    {
        // The saw joins the environment together with the base. It is then excluded from colliding
        // with the base.
        entity.environment.AddLevelEntity(CreateSawEntity());

        // Should not collide with the base
        entity.environment.collisionSystem.IgnoreCollision(entity.collider2D, sawEntity.collider2D);
    }

    void IEnvironmentRemoveListener.OnEnvironmentWillRemove()
    {
        RemoveSaw();
    }

    void IBuilderCallbacks.ApplyTileObjectDefaults()
    {
        // No changes, currently.
    }

    void IBuilderCallbacks.EntityMoverUpdate(BuilderManager builderManager, Coordinate coordinate)
    {
        // Only on an actual move, the first direction whose neighbouring tile has no solid Middle
        // entity becomes the start direction. If none is free the direction is unchanged. The saw
        // is repositioned either way.
        if (coordinate != entity.tileObject.startCoordinate)
        {
            foreach (var nextDirection in DirectionHelper.Enumerator(entity.StartDirection, true))
            {
                var sawCoordinate = coordinate.CoordinateInDirection(nextDirection);

                if (!CoordinateContainsSolidSawLayerEntity(builderManager, sawCoordinate))
                {
                    entity.tileObject.StartDirection = nextDirection;
                    entity.rotationalMovementComponent.RotateTo(entity.tileObject.StartRotation);

                    break;
                }
            }
        }

        UpdateSawPosition();
    }

    private bool CoordinateContainsSolidSawLayerEntity(BuilderManager builderManager, Coordinate coordinate)
    {
        var entityInCoordinate = builderManager.environment.SolidEntityWithStartCoordinate(coordinate, Tile.Layer.Middle);
        // The base's own saw never counts as an obstacle.
        return entityInCoordinate != null && entityInCoordinate != sawEntity;
    }

    bool IBuilderCallbacks.IsValidPlacement(BuilderManager builderManager, Coordinate coordinate)
    {
        // The base cannot be placed where its saw's tile is occupied.
        var sawCoordinate = coordinate.CoordinateInDirection(entity.StartDirection);
        return !CoordinateContainsSolidSawLayerEntity(builderManager, sawCoordinate);
    }

    void IColorable.UpdateColor(Color color)
    {
        if (sawEntity != null)
        {
            (sawEntity as IColorable).UpdateColor(color);
        }
    }

    Color IColorable.CurrentColor()
    {
        // The base's color is the reference value. UpdateColor only forwards it to the saw.
        return (entity as IColorable).CurrentColor();
    }

    void IRotateOption.OnStartRotationUpdated(float rotation)
    {
        entity.rotationalMovementComponent.RotateTo(rotation);

        var sawCoordinate = SawStartCoordinate();
        // Re-registers the saw under the coordinate for the new start direction.
        entity.environment.UpdateStartCoordinate(sawEntity, sawCoordinate);

    }

    /// <summary>
    /// Returns the first free direction stepping one past the current one in the movement's
    /// rotation sense. It returns null when the search wraps back to the current direction or runs
    /// out.
    /// </summary>
    Direction? IRotateOption.NextPossibleRotationDirection(BuilderManager builderManager)
    {
        var coordinate = entity.tileObject.startCoordinate;
        var clockwise = entity.tileObject.rotationalMovement.IsClockwise;

        Direction nextBaseDirection = entity.StartDirection.Rotate(clockwise);

        foreach (var nextDirection in DirectionHelper.Enumerator(nextBaseDirection, clockwise))
        {
            if (nextDirection == entity.StartDirection)
            {
                // Wrapped around completely; nothing to use
                return null;
            }

            var sawCoordinate = coordinate.CoordinateInDirection(nextDirection);

            // If there's a middle-layer entity in the way, skip this option.
            if (CoordinateContainsSolidSawLayerEntity(builderManager, sawCoordinate))
            {
                continue;
            }

            return nextDirection;
        }

        return null;
    }

}
