/*
 * Reads an entity's positional movement from its environment when it has one, and from its tile
 * object otherwise. Movement only counts as active when a positional movement component exists and
 * reports itself active.
 */
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;
using BravoNo;

public static class PositionalMovementComponentExtensions
{
    public static bool HasPositionalMovement(this LevelEntity self)
    {
        if (self.environment == null)
        {
            return self.tileObject.HasPositionalMovement();
        }
        else
        {
            return self.environment.HasPositionalMovement(self.tileObject);
        }
    }

    public static PositionalMovement PositionalMovement(this LevelEntity self)
    {
        if (self.environment == null)
        {
            return self.tileObject.positionalMovement;
        }
        else
        {
            return self.environment.PositionalMovement(self.tileObject);
        }
    }

    public static bool HasActivePositionalMovement(this LevelEntity self)
    {
        // Short-circuit order means the component is only checked after movement data is found.
        return self.HasPositionalMovement() && self.positionalMovementComponent != null && self.positionalMovementComponent.IsActive();
    }
}
