/// <summary>
/// An unlock trigger that only the local player entity can fire, and only while neither it nor the
/// lock is destroyed. When ticksSinceTrigger equals unlockDurationInTicks, the lock destroys itself
/// if its destroy component is enabled; otherwise it stays in place.
/// </summary>
public class LockTriggerComponent : TriggerComponent, ISyncedUpdatable
{
    public int unlockDurationInTicks;

    //------------
    // TRIGGERS
    //------------

    public override bool ShouldTriggerByEntity(LevelEntity otherEntity)
    {
        return base.ShouldTriggerByEntity(otherEntity)
            && !entity.IsDestroyed()
            && !otherEntity.IsDestroyed()
            && otherEntity == RabbitComponent.localPlayerEntity;
    }

    //------------
    // DESTROY
    //------------

    public override void SyncedUpdate(int gameplayTick, float delta)
    {
        base.SyncedUpdate(gameplayTick, delta);

        if (isTriggered && ticksSinceTrigger == unlockDurationInTicks)
        {
            OnUnlockComplete();
        }
    }

    private void OnUnlockComplete()
    {
        if (entity.IsDestroyComponentEnabled())
        {
            entity.destroyComponent.DestroyByEntity(entity);
        }
    }
}
