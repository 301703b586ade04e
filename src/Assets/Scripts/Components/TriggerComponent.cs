/// <summary>
/// Base trigger state shared by the trigger subclasses: ShouldTriggerByEntity allows a trigger only
/// while not yet triggered, and TriggerByEntity records the triggerer and restarts the tick count.
/// SyncedUpdate then counts ticks after the trigger, skipping ticks while the entity's freezable
/// component reports it affected. Subclasses compare ticksSinceTrigger against their own durations,
/// and OnPool resets all three fields for reuse.
/// </summary>
public class TriggerComponent : EntityComponent, ISyncedUpdatable
{
    [ReadOnly]
    public bool isTriggered;

    [ReadOnly]
    public LevelEntity triggerer;

    public int ticksSinceTrigger { get; private set; }

    public override void OnPool()
    {
        base.OnPool();

        isTriggered = false;
        triggerer = null;
        ticksSinceTrigger = 0;
    }

    //------------
    // TRIGGERS
    //------------

    public virtual bool ShouldTriggerByEntity(LevelEntity otherEntity)
    {
        return !isTriggered;
    }

    public virtual void TriggerByEntity(LevelEntity otherEntity)
    {
        isTriggered = true;
        triggerer = otherEntity;
        ticksSinceTrigger = 0;
    }

    public virtual void SyncedUpdate(int gameplayTick, float delta)
    {
        if (!isTriggered)
        {
            return;
        }

        // Do not update ticksSinceTrigger, effectively deferring triggers
        // when an entity is frozen.
        if (entity.freezableComponent == null || !entity.freezableComponent.isAffected)
        {
            ticksSinceTrigger++;
        }
    }

    public virtual bool ShouldStopUpdates()
    {
        return false;
    }
}
