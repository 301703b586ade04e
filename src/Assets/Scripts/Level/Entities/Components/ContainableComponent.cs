using System;
using UnityEngine;

public class ContainableComponent : EntityComponent
{
    /// <summary>
    /// SpawnContainedEntity calls this after adding the entity to the environment. The container is
    /// passed so a bomb's destruction is attributed to it.
    /// </summary>
    public void OnReleaseFromContainer(LevelEntity containerEntity)
    {
        // Ease into the nearest coordinate if there is no ground entity to center to
        if (entity.GroundEntityToCenterTo() == null)
            entity.EaseIntoNearestCoordinate();

        // If the entity is a bomb, destroy it immediately if the container would have destroyed it
        if (entity.ObstacleType() == ObstacleComponent.Type.Bomb &&
            entity.destroyComponent.ShouldDestroyByEntity(containerEntity))
            entity.destroyComponent.DestroyByEntity(containerEntity);
    }
}
