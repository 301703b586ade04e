/// <summary>
/// Toggles the entity's toggle component on a timer. While the engine is enabled, each synced
/// update decrements ticksUntilToggle and calls ToggleByEntity with the entity itself once the
/// count reaches zero or below. The engine starts enabled only when the level does not link the
/// tile object to a switch, and the first countdown is the on or off duration plus one. AnimateOn
/// and AnimateOff restart the countdown with the matching duration, and the engine track loops only
/// while the engine is enabled. SetEngineEnabled sets ticksUntilToggle to zero, so enabling the
/// engine toggles on the next update.
/// </summary>
public class ToggleEngineComponent : EntityComponent, IEnvironmentSpawnListener, ISyncedUpdatable, IStartFeatureOption
{
    private const string ANIMATION_NAME_ENGINE_ON = "engine_on";

    public int offDurationInTicks;

    public int onDurationInTicks;

    public int ticksUntilToggle { get; private set; }

    public int animationTick { get; private set; }

    private bool _engineEnabled;

    public override void OnUnpooled()
    {
        base.OnUnpooled();

        if (entity.environment != null)
        {
            _engineEnabled = !entity.environment.gameState.levelDefinition.IsLinkedToSwitch(entity.tileObject.id);
        }

        ticksUntilToggle = (entity.StartsOn ? onDurationInTicks : offDurationInTicks) + 1;

        if (GameplayManager.IsEntitiesSpawnComplete && LevelContext.Instance.isBuildMode)
        {
            entity.skeletonAnimationComponent.onSpawnComplete.AddListener(UpdateEngineAnimation);
        }
    }

    public override void OnPool()
    {
        base.OnPool();

        entity.skeletonAnimationComponent.onSpawnComplete.RemoveListener(UpdateEngineAnimation);

        _engineEnabled = false;
        ticksUntilToggle = 0;
        animationTick = 0;
    }

    private void SetEngineEnabled(bool engineEnabled)
    {
        _engineEnabled = engineEnabled;
        ticksUntilToggle = 0;
        UpdateEngineAnimation();
    }

    public void ToggleEngineEnabled()
    {
        SetEngineEnabled(!_engineEnabled);
    }

    public bool IsAnimating()
    {
        var toggleAnimationTrack = entity.CurrentTrackEntry(Constants.AnimationTrack.Primary);
        var animationDuration = toggleAnimationTrack == null
            ? 0
            : entity.AnimationDurationInTicks(toggleAnimationTrack.Animation.Name);

        return ticksUntilToggle > 0 && animationTick < animationDuration;
    }

    public void AnimateOn(string animationName)
    {
        animationTick = 0;
        ticksUntilToggle = onDurationInTicks;

        var animationTime = ExistingTimeInCurrentAnimation();

        var trackEntry = entity.SetAnimation(Constants.AnimationTrack.Primary, animationName, false, false);
        trackEntry.TrackTime = animationTime;
    }

    private float ExistingTimeInCurrentAnimation()
    {
        var animationTime = 0f;

        var currentTrackEntry = entity.CurrentTrackEntry(Constants.AnimationTrack.Primary);

        if (currentTrackEntry != null && currentTrackEntry.AnimationTime < currentTrackEntry.AnimationEnd)
        {
            animationTime = currentTrackEntry.AnimationEnd - currentTrackEntry.AnimationTime;
        }

        return animationTime;
    }

    public void AnimateOff(string animationName)
    {
        animationTick = 0;
        ticksUntilToggle = offDurationInTicks;

        var animationTime = ExistingTimeInCurrentAnimation();

        var trackEntry = entity.SetAnimation(Constants.AnimationTrack.Primary, animationName, false, false);
        trackEntry.TrackTime = animationTime;
    }

    private void UpdateEngineAnimation()
    {
        var animationTrack = Constants.AnimationTrack.Engine;

        if (_engineEnabled)
        {
            entity.SetAnimation(animationTrack, ANIMATION_NAME_ENGINE_ON, true, false);
        }
        else
        {
            entity.ClearAnimation(animationTrack);
        }
    }

    //------------
    // ISyncedUpdatable
    //------------

    void ISyncedUpdatable.SyncedUpdate(int gameplayTick, float delta)
    {
        if (IsAnimating())
        {
            animationTick++;
        }

        if (_engineEnabled)
        {
            ticksUntilToggle--;

            if (ticksUntilToggle <= 0)
            {
                entity.toggleComponent.ToggleByEntity(entity);
            }
        }
    }

    bool ISyncedUpdatable.ShouldStopUpdates()
    {
        return false;
    }

    //------------
    // IStartFeatureOption / IStartsOnFeature
    //------------

    bool IStartFeatureOption.ShouldEnable(BuilderManager builderManager, TileObject.StartFeatureAttributes feature)
    {
        return true;
    }

    void IStartFeatureOption.OnStartFeatureUpdated()
    {
        SetEngineEnabled(!entity.tileObject.BeginsInEngineOffState());
    }

    //------------
    // IEnvironmentSpawnListener
    //------------

    void IEnvironmentSpawnListener.OnEnvironmentSpawnComplete()
    {
        UpdateEngineAnimation();
    }
}
