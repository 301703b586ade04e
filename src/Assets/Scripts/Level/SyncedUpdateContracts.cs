using System.Collections.Generic;
using UnityEngine;

// The contracts the LevelEnvironment and the GameplayManager drive their entities and systems through.

// A component the environment updates once per gameplay tick, in the order of syncedUpdateComponentOrderStrings.
public interface ISyncedUpdatable
{
    void SyncedUpdate(int gameplayTick, float delta);
    bool ShouldStopUpdates();
}

// A synced-updatable component that also runs while the entities spawn (before SPAWN_COMPLETE_TICK).
public interface IPreSpawnSyncedUpdatable
{
}

// An environment system updated after the components each tick, in the order of syncedUpdateSystemOrderStrings.
public interface ISyncedUpdatableSystem
{
    void SyncedUpdate();
    void ResetSystem();
}

// A component whose state goes into the replay's state hash.
public interface IStateHashable
{
    int StateHash();
    string StateDescription();
}

// A component that belongs to a LevelEntity.
public interface IEntityComponent
{
    LevelEntity entity { get; set; }
}

// Told when the environment has added the entity.
public interface IEnvironmentAddListener
{
    void OnEnvironmentDidAdd();
}

// Told before the environment removes the entity.
public interface IEnvironmentRemoveListener
{
    void OnEnvironmentWillRemove();
}

// Told when the environment's set-up is complete (gameplay tick 0).
public interface IEnvironmentSetUpListener
{
    void OnEnvironmentSetUpComplete();
}

// Told when the entities have finished spawning (SPAWN_COMPLETE_TICK).
public interface IEnvironmentSpawnListener
{
    void OnEnvironmentSpawnComplete();
}

public interface IRoundStartListener
{
    void OnRoundStart();
}

public interface IRoundEndListener
{
    void OnRoundEnd(RoundResult.EndResult endResult);
}

// An entity whose tile layer changes during play (spikes up or down).
public interface IDynamicLayer
{
    Tile.Layer DynamicLayer();
}

// Provides the renderers the LevelEntitySorter orders.
public interface ISortedRendererProvider
{
    List<SortedRenderer> SortedRenderers();
}

public interface ISortedRendererListener
{
    void OnSortedRenderersDidUpdate(Dictionary<Renderer, SortedRenderer> sortedRendererByRenderer);
}

// A ground that moves the display of the entity standing on it.
public interface IDisplayPositioner
{
    Vector2 DesiredDisplayOffset(LevelEntity otherEntity);
}

// A ground that scales the display of the entity standing on it.
public interface IDisplayScaler
{
    float DesiredDisplayScale(LevelEntity otherEntity);
}

// A debris piece or decal the LimitedObjectDestroyer keeps within its limits.
public interface ILimitedObject
{
    string parentEntityId { get; }
    string groupId { get; }
    void FadeAndDestroy();
}

// A container's configuration: the entity names it may hold.
public interface IContainerConfig
{
    string[] ContainableEntityNamesToAdd();
    string[] ContainableEntityNamesToRemove();
}
