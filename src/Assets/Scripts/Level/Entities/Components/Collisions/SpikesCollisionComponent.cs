/// <summary>
/// Recoils colliding entities by the base rule, except those centered on the same ground entity as
/// the spikes.
/// </summary>
public class SpikesCollisionComponent : CollisionComponent
{
    public override bool ShouldRecoilCollidingEntity(LevelEntity otherEntity)
    {
        return otherEntity.GroundEntityToCenterTo() != entity.GroundEntityToCenterTo() &&
               base.ShouldRecoilCollidingEntity(otherEntity);
    }
}
