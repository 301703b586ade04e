/*
 * Reports true only for a non-null entity with solid ground type and positional movement.
 */
using UnityEngine;

public static class DecalApplicatorExtensions
{
    public static bool ShouldReuseDecals(this LevelEntity self)
    {
        return self != null && self.GroundType() == GroundComponent.Type.Solid
            && self.HasPositionalMovement();
    }
}
