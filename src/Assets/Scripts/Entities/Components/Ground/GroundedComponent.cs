/*
 * Holds the ground entity this entity is centered on and keeps that ground's occupant set in step
 * with the link. GroundTo removes the entity from the old ground before adding it to the new one.
 * UngroundFrom removes the entity from the given ground's set even when that ground is not the
 * current link. GroundedDelegateComponent lets an entity without its own grounded component use
 * another entity's ground through the extension method.
 */
using UnityEngine.Networking;

public class GroundedComponent : EntityComponent
{
    public LevelEntity groundEntityToCenterTo { get; private set; }

    public override void OnPool()
    {
        base.OnPool();
        groundEntityToCenterTo = null;
    }

    /// <summary>
    /// Passing null only ungrounds the entity; passing the current ground removes the entity and
    /// adds it back, which leaves the set unchanged.
    /// </summary>
    public void GroundTo(LevelEntity groundEntity)
    {
        if(groundEntityToCenterTo != null)
        {
            groundEntityToCenterTo.groundComponent.UngroundEntity(entity);
        }
        groundEntityToCenterTo = groundEntity;
        if(groundEntity != null)
        {
            groundEntity.groundComponent.GroundEntity(entity);
        }
    }

    public void UngroundFrom(LevelEntity groundEntity)
    {
        // The link is cleared only when it points at groundEntity.
        if(groundEntityToCenterTo != null && groundEntityToCenterTo == groundEntity)
        {
            groundEntityToCenterTo = null;
        }
        if(groundEntity != null)
        {
            groundEntity.groundComponent.UngroundEntity(entity);
        }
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
}

public static class GroundedComponentExtensions
{
    /// <summary>
    /// Uses the delegate only when there is no grounded component and includeGroundedDelegate is
    /// true. The delegate's own lookup uses the default false, so only one hop is followed.
    /// </summary>
    public static LevelEntity GroundEntityToCenterTo(this LevelEntity self, bool includeGroundedDelegate = false)
    {
        if(self.groundedComponent == null)
        {
            if(includeGroundedDelegate && self.groundedDelegateComponent != null)
            {
                return self.groundedDelegateComponent.GroundEntityToCenterTo();
            }
            return null;
        }
        return self.groundedComponent.groundEntityToCenterTo;
    }

    public static bool IsGrounded(this LevelEntity self)
    {
        // A component disabled by BecomeGround reports false even while its link remains.
        return self.groundedComponent?.groundEntityToCenterTo != null && self.groundedComponent.enabled;
    }
}

public class GroundedDelegateComponent : EntityComponent
{
    public LevelEntity groundedDelegate;
    
    public LevelEntity GroundEntityToCenterTo()
    {
        return groundedDelegate?.GroundEntityToCenterTo();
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
}
