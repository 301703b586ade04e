/*
 * Spawns a level entity's contained object, but only if it has both a container component and a
 * contained object.
 */
using UnityEngine;

public static class ContainerComponentExtensions
{
    public static void SpawnContainedObjectIfPossible(this LevelEntity self)
    {
        if (self.containerComponent != null && self.tileObject.HasContainedObject())
            self.containerComponent.SpawnContainedEntity();
    }
}
