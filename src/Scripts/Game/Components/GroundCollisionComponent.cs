/*
 * Ignores stay events from entities centring on this ground; otherwise the base checks apply.
 */
using UnityEngine;

public class GroundCollisionComponent : CollisionComponent
{

    public override bool ShouldHandleCollisionStay(LevelEntity otherEntity)
    {
        return otherEntity?.groundedComponent?.groundEntityToCenterTo != this.entity && base.ShouldHandleCollisionStay(otherEntity);
    }
}
