/*
 * Drives an entity's Spine animation across pooling: on unpool it poses the first spawn frame,
 * plays the spawn once the environment is set up, then hands over to idle. Spawn completion is
 * counted in synced gameplay ticks outside build mode and comes from the Spine Complete callback
 * in build mode. Pausing, clearing and resetting act on every skeleton, while most play calls use
 * only the active one. Renderer sorting layers are captured in Awake and restored on pool. The
 * extension class gives LevelEntity animation helpers that return null or do nothing without a
 * skeleton.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using Spine;
using Spine.Unity;
using Spine.Unity.Modules;
using BravoNo;
using Event = Spine.Event;

public class SkeletonAnimationComponent : EntityComponent, IEnvironmentSetUpListener, ISortedRendererProvider,
    IPreSpawnSyncedUpdatable, ISyncedUpdatable {
    public const string SPAWN_ANIMATION_NAME = "spawn";
    public const string IDLE_ANIMATION_NAME = "idle";
    public const string CELEBRATE_ANIMATION_NAME = "celebrate";

    /// <summary>
    /// PlaySpawnAnimationThenIdle adds StartIdleAnimation here and OnPool removes it, so the
    /// listener does not pile up across reuses.
    /// </summary>
    public UnityEvent onSpawnComplete = new UnityEvent();

    public bool debugLog;
    public bool ignoreSpawn;
    /// <summary>
    /// Playback speed for the spawn outside build mode; it also divides the tick countdown.
    /// </summary>
    public float spawnTimeScale = 2f;

    SkeletonAnimation _skeleton;
    SkeletonRenderSeparator _skeletonRenderSeparator;
    /// <summary>
    /// Synced ticks left until spawn completes; zero means no countdown is running.
    /// </summary>
    [ReadOnly] [SerializeField] int _ticksUntilSpawnComplete;
    /// <summary>
    /// Set after completion fires; ShouldStopUpdates returns it so synced updates can stop.
    /// </summary>
    bool _onSpawnCompleteInvoked;
    /// <summary>
    /// Restored on each OnPool so sorting changes made during play do not carry over to the next
    /// reuse.
    /// </summary>
    RendererSorting[] _defaultSorting;

    public SkeletonAnimation skeleton {
        get {
            // When a directional skeleton component exists it decides the active skeleton, and the
            // cached field is bypassed.
            if (entity.directionalSkeletonComponent != null) return entity.directionalSkeletonComponent.activeSkeleton;
            if (_skeleton == null) _skeleton = entity.display.GetComponent<SkeletonAnimation>();
            return _skeleton;
        }
    }

    /// <summary>
    /// Yields each directional skeleton, then whatever skeleton returns, which with directional
    /// skeletons is activeSkeleton, so one skeleton may be visited twice.
    /// </summary>
    public IEnumerable<SkeletonAnimation> skeletons {
        get {
            if (entity.directionalSkeletonComponent != null) {
                foreach (var directionalSkeleton in entity.directionalSkeletonComponent.skeletons) {
                    yield return directionalSkeleton;
                }
            }
            yield return skeleton;
        }
    }

    public SkeletonRenderSeparator skeletonRenderSeparator {
        get {
            // Looked up again on each access until one is found, then cached.
            if (_skeletonRenderSeparator == null)
                _skeletonRenderSeparator = skeleton.GetComponent<SkeletonRenderSeparator>();
            return _skeletonRenderSeparator;
        }
    }

    public string skeletonHash => skeleton.Skeleton.Data.Hash;
    public string skinName => skeleton.Skeleton.Skin.Name;

    struct RendererSorting {
        public Renderer renderer;
        public int sortingLayerID;
        public string sortingLayerName;
    }

    void DebugLog(string message) {
        if (debugLog) GameplayManager.TickLog(this, message);
    }

    /// <summary>
    /// Records the layer of every skeleton renderer and every separator part renderer before play
    /// can change them.
    /// </summary>
    void Awake() {
        var defaultSorting = new List<RendererSorting>();
        foreach (var skeleton in skeletons) {
            var renderer = skeleton.GetComponent<Renderer>();
            defaultSorting.Add(new RendererSorting {
                renderer = renderer,
                sortingLayerID = renderer.sortingLayerID,
                sortingLayerName = renderer.sortingLayerName
            });
        }
        if (skeletonRenderSeparator != null) {
            foreach (var part in skeletonRenderSeparator.partsRenderers) {
                defaultSorting.Add(new RendererSorting {
                    renderer = part.MeshRenderer,
                    sortingLayerID = part.MeshRenderer.sortingLayerID,
                    sortingLayerName = part.MeshRenderer.sortingLayerName,
                });
            }
        }
        _defaultSorting = defaultSorting.ToArray();
    }

    public override void OnUnpooled() {
        base.OnUnpooled();

        // Poses the first spawn frame right away; the spawn plays now only if the environment is
        // ready, otherwise OnEnvironmentSetUpComplete starts it.
        if (skeleton != null) {
            SetupSpawnAnimation();
            if (GameplayManager.IsEnvironmentSetupComplete) PlaySpawnAnimationThenIdle();
        }
    }

    public override void OnPool() {
        base.OnPool();

        // Without this removal StartIdleAnimation would be added again on each reuse and run
        // several times per spawn.
        onSpawnComplete.RemoveListener(StartIdleAnimation);
        SetPaused(false);
        // Clears all tracks and returns every skeleton to setup pose.
        entity.ResetSkeleton();
        _onSpawnCompleteInvoked = false;
        _ticksUntilSpawnComplete = 0;

        foreach (var defaultSort in _defaultSorting) {
            if (defaultSort.renderer != null) {
                defaultSort.renderer.sortingLayerID = defaultSort.sortingLayerID;
                defaultSort.renderer.sortingLayerName = defaultSort.sortingLayerName;
            }
        }
    }

    void SetupSpawnAnimation() {
        if (entity.environment == null) return;

        var spawnAnimation = SpawnAnimationName();
        if (!spawnAnimation.IsEmpty()) {
            // Sets the spawn, advances zero time and runs LateUpdate so the mesh shows its first
            // frame, then clears the track; the pose stays until the real spawn plays.
            entity.SetAnimation(Constants.AnimationTrack.Primary, spawnAnimation);
            skeleton.Update(0);
            skeleton.LateUpdate();
            entity.ClearAnimation(Constants.AnimationTrack.Primary);
        }
    }

    /// <summary>
    /// Prefers a plain "spawn", then "spawn_" plus the start direction's ToStringLower text;
    /// returns null when ignoreSpawn is set or neither exists.
    /// </summary>
    string SpawnAnimationName() {
        if (ignoreSpawn) return null;

        var direction = entity.tileObject.StartDirection;
        var startDirection = $"{SPAWN_ANIMATION_NAME}_{direction.ToStringLower()}";
        var animationNames = SkeletonInfo.Instance.AnimationNames(entity);
        if (animationNames.Contains(SPAWN_ANIMATION_NAME)) {
            return SPAWN_ANIMATION_NAME;
        } else if (animationNames.Contains(startDirection)) {
            return startDirection;
        } else {
            this.LogWarning($"Missing spawn animation for {entity.Description}");
        }

        return null;
    }

    public void PlaySpawnAnimationThenIdle(bool checkDuration = false) {
        if (skeleton == null) return;

        var spawnAnimation = SpawnAnimationName();
        // With no spawn animation or no environment, completion and idle run at once and no
        // countdown starts.
        if (spawnAnimation.IsEmpty() || entity.environment == null) {
            OnSpawnComplete();
            StartIdleAnimation();
        } else {
            onSpawnComplete.AddListener(StartIdleAnimation);
            PlaySpawnAnimation(spawnAnimation, checkDuration);
        }
    }

    /// <summary>
    /// A plain "idle" loops. Otherwise a random variation is chosen: only "idle_" plus the current
    /// direction loops, and any other plays once before PlayIdleAnimation picks again.
    /// </summary>
    void StartIdleAnimation() {
        var direction = entity.CurrentDirection();
        var animationNames = SkeletonInfo.Instance.AnimationNames(entity);
        if (animationNames.Contains(IDLE_ANIMATION_NAME)) {
            entity.SetAnimation(Constants.AnimationTrack.Primary, IDLE_ANIMATION_NAME, true);
        } else {
            var idle = SkeletonInfo.Instance.RandomAnimationVariation(entity, IDLE_ANIMATION_NAME, direction);
            if (idle != null) {
                var loop = idle == $"{IDLE_ANIMATION_NAME}_{direction.ToStringLower()}";
                var entry = entity.SetAnimation(Constants.AnimationTrack.Primary, idle, loop);
                if (!loop) {
                    entry.Complete += _ => { PlayIdleAnimation(); };
                }
            }
        }
    }

    void PlaySpawnAnimation(string animationName, bool checkDuration = false) {
        // Exceeding 60 ticks only logs a warning when checkDuration is set; the animation still
        // plays in full.
        const int maxSpawnTicks = 60;
        var spawnDurationInTicks = SkeletonInfo.Instance.DurationInTicks(entity, animationName);
        if (checkDuration && spawnDurationInTicks > maxSpawnTicks) {
            this.LogWarning(
                $"Entity's spawn duration is too long! {entity.DescriptionShort} [{animationName}: {spawnDurationInTicks}] [MAX: {maxSpawnTicks}]");
        } else {
            DebugLog($"Spawn duration (raw ticks): {spawnDurationInTicks}");
        }

        var entry = entity.SetAnimation(Constants.AnimationTrack.Primary, animationName);
        // Adjust spawn animation speed
        entry.TimeScale = LevelContext.Instance.isBuildMode ? 1f : spawnTimeScale;
        entry.Event += DisplaySpawnClouds;

        if (LevelContext.Instance.isBuildMode) {
            // We don't use update ticks in build mode, so just wait for the completion callback
            entry.Complete += OnSpawnCompleteOnUpdate;
        } else {
            // Example: a 40-tick animation at spawnTimeScale 2 completes after RoundToInt(40 / 2)
            // = 20 synced ticks.
            _ticksUntilSpawnComplete = Mathf.RoundToInt(spawnDurationInTicks / entry.TimeScale);
            DebugLog($"Ticks until spawn complete: {_ticksUntilSpawnComplete}");
        }
    }

    /// <summary>
    /// Only the "spawn_landing" event spawns a cloud, parented to the environment and drawn one
    /// sorting order below the entity on the "Bottom" layer.
    /// </summary>
    void DisplaySpawnClouds(TrackEntry trackEntry, Event spineEvent) {
        if (spineEvent.Data.Name == "spawn_landing") {
            const string nameDelimiter = "/";
            const string prefabsDirectory = "Prefabs/Particles";
            const string particleName = "SpawnCloudParticles";

            var cloudsPrefab = Resources.Load<GameObject>($"{prefabsDirectory}{nameDelimiter}{particleName}");
            var spawnClouds = Instantiate(cloudsPrefab, entity.WorldCenter(),
                cloudsPrefab.transform.rotation, entity.environment.transform);
            var spawnCloudsRenderer = spawnClouds.GetComponent<Renderer>();
            spawnCloudsRenderer.sortingOrder = entity.sorter.sortingOrder - 1;
            spawnCloudsRenderer.sortingLayerName = "Bottom";
        }
    }

    void OnSpawnCompleteOnUpdate(TrackEntry trackEntry) {
        // Completion is handed to OnUpdate instead of running inside the Spine callback.
        this.OnUpdate(OnSpawnComplete);
    }

    void OnSpawnComplete() {
        DebugLog("OnSpawnComplete");

        // Apply spawn animation just in case the skeleton hasn't been updated yet by Unity on this frame
        var current = skeleton.AnimationState.GetCurrent(0);
        // Jumps to the spawn's end pose and clears track 0 so idle starts from the last spawn
        // frame; this is skipped if another animation already replaced the spawn.
        if (current != null && current.Animation.Name == SpawnAnimationName()) {
            skeleton.Update(current.AnimationEnd);
            skeleton.AnimationState.ClearTrack(0);
        }

        // Listeners run before the flag is set, so ShouldStopUpdates still reports false while
        // they run.
        onSpawnComplete.Invoke();
        _onSpawnCompleteInvoked = true;
    }

    /// <summary>
    /// For a non-looping variation the completion callback calls this again, so variations keep
    /// chaining until the entity is destroyed.
    /// </summary>
    public TrackEntry PlayIdleAnimation() {
        if (entity.IsDestroyed()) return null;

        return skeleton.PlayIdleAnimation(entity.entityName, skeleton, entity.CurrentDirection(), () => {
            PlayIdleAnimation();
        });
    }

    /// <summary>
    /// Plays one random celebrate variation once, then goes back to idle selection.
    /// </summary>
    public void PlayCelebrateAnimation() {
        var animationName = SkeletonInfo.Instance.RandomAnimationVariation(entity, CELEBRATE_ANIMATION_NAME,
            entity.CurrentDirection());
        var entry = entity.SetAnimation(Constants.AnimationTrack.Primary, animationName);
        entry.Complete += _ => PlayIdleAnimation();
    }

    public void SetPaused(bool isPaused) {
        DebugLog($"SetPaused: {isPaused}");
        foreach (var skeleton in skeletons) {
            skeleton.SetPaused(isPaused);
        }
    }

    /// <summary>
    /// Pauses only the given track, on every skeleton in skeletons.
    /// </summary>
    public void SetPaused(Constants.AnimationTrack animationTrack, bool isPaused) {
        DebugLog($"SetPaused: {animationTrack}, {isPaused}");
        foreach (var skeleton in skeletons) {
            skeleton.SetPaused((int) animationTrack, isPaused);
        }
    }

    /// <summary>
    /// Skips empty slots in each Spine track array.
    /// </summary>
    public IEnumerable<TrackEntry> IterateTracks() {
        foreach (var skeleton in skeletons) {
            foreach (var track in skeleton.AnimationState.Tracks.Items) {
                if (track != null) {
                    yield return track;
                }
            }
        }
    }

    void ISyncedUpdatable.SyncedUpdate(int gameplayTick, float delta) {
        // Counts down only while positive; reaching zero fires completion once and leaves the
        // countdown idle.
        if (_ticksUntilSpawnComplete > 0) {
            _ticksUntilSpawnComplete--;
            if (_ticksUntilSpawnComplete <= 0) OnSpawnComplete();
        }
    }

    bool ISyncedUpdatable.ShouldStopUpdates() {
        return _onSpawnCompleteInvoked;
    }

    /// <summary>
    /// Passes checkDuration true, so spawns started from here warn when longer than 60 ticks.
    /// </summary>
    void IEnvironmentSetUpListener.OnEnvironmentSetUpComplete() {
        PlaySpawnAnimationThenIdle(true);
    }

    /// <summary>
    /// Each separator part's index becomes its priority, so part 0 gets the first Priority value;
    /// without a separator the list is empty.
    /// </summary>
    List<SortedRenderer> ISortedRendererProvider.SortedRenderers() {
        var sortedRenderers = new List<SortedRenderer>();

        if (skeletonRenderSeparator != null && skeletonRenderSeparator.partsRenderers != null) {
            for (int i = 0; i < skeletonRenderSeparator.partsRenderers.Count; i++) {
                var meshRenderer = skeletonRenderSeparator.partsRenderers[i].MeshRenderer;
                var renderer = new SortedRenderer(meshRenderer, (SortedRenderer.Priority) i, true);
                sortedRenderers.Add(renderer);
            }
        }

        return sortedRenderers;
    }
}

public static class SpineAnimationComponentExtensions {
    /// <summary>
    /// Logs only when the entity's animation component has debugLog on.
    /// </summary>
    public static void DebugLog(LevelEntity entity, string message) {
        if (entity.skeletonAnimationComponent != null && entity.skeletonAnimationComponent.debugLog) {
            GameplayManager.TickLog(entity, message);
        }
    }

    /// <summary>
    /// Also false for a null entity, so callers need no separate null check.
    /// </summary>
    public static bool HasSkeleton(this LevelEntity self) {
        return self != null && self.skeletonAnimationComponent != null;
    }

    /// <summary>
    /// With alsoDirectionalSkeletons every skeleton gets the animation, but only the active
    /// skeleton's entry is returned.
    /// </summary>
    public static TrackEntry SetAnimation(this LevelEntity self, Constants.AnimationTrack track, string animationName,
        bool loop = false, bool alsoDirectionalSkeletons = false) {
        if (!self.HasSkeleton()) {
            return null;
        } else {
            DebugLog(self, $"SetAnimation: {animationName}, track: {track}, loop: {loop}, alsoDirectionalSkeletons: {alsoDirectionalSkeletons}");
            if (alsoDirectionalSkeletons) {
                TrackEntry foundEntry = null;
                foreach (var skeleton in self.skeletonAnimationComponent.skeletons) {
                    var entry = skeleton.SetAnimation((int) track, animationName, loop);
                    if (skeleton == self.skeletonAnimationComponent.skeleton) {
                        // This is the active skeleton, return this as the found entry
                        foundEntry = entry;
                    }
                }
                return foundEntry;
            } else {
                return self.skeletonAnimationComponent.skeleton.SetAnimation((int) track, animationName, loop);
            }
        }
    }

    /// <summary>
    /// Hands completion handling to the skeleton's own SetAnimation overload and does not log.
    /// </summary>
    public static TrackEntry SetAnimation(this LevelEntity self, Constants.AnimationTrack track, string animationName,
        System.Action Completion) {
        if (!self.HasSkeleton()) {
            return null;
        } else {
            return self.skeletonAnimationComponent.skeleton.SetAnimation((int) track, animationName, Completion);
        }
    }

    /// <summary>
    /// Queues after the current entry on the active skeleton only.
    /// </summary>
    public static TrackEntry AddAnimation(this LevelEntity self, Constants.AnimationTrack track, string animationName,
        bool loop = false, float delay = 0) {
        if (!self.HasSkeleton()) {
            return null;
        } else {
            DebugLog(self, $"AddAnimation: {animationName}, track: {track}, loop: {loop}");
            return self.skeletonAnimationComponent.skeleton.state.AddAnimation((int) track, animationName, loop, delay);
        }
    }

    /// <summary>
    /// Clears the track on every skeleton, unlike SetAnimation, which by default touches only the
    /// active one.
    /// </summary>
    public static void ClearAnimation(this LevelEntity self, Constants.AnimationTrack track) {
        if (self.HasSkeleton()) {
            DebugLog(self, $"ClearAnimation: {track}");
            foreach (var skeleton in self.skeletonAnimationComponent.skeletons) {
                skeleton.AnimationState.ClearTrack((int) track);
            }
        }
    }

    public static void ResetSkeleton(this LevelEntity self) {
        if (self.HasSkeleton()) {
            DebugLog(self, "ResetSkeleton");
            foreach (var skeleton in self.skeletonAnimationComponent.skeletons) {
                skeleton.AnimationState.ClearTracks();
                skeleton.Skeleton.SetToSetupPose();
            }
        }
    }

    /// <summary>
    /// Poses each skeleton from its current track state without advancing time.
    /// </summary>
    public static void ApplyAnimation(this LevelEntity self) {
        if (self.HasSkeleton()) {
            DebugLog(self, $"ApplyAnimation");
            foreach (var skeleton in self.skeletonAnimationComponent.skeletons) {
                skeleton.AnimationState.Apply(skeleton.Skeleton);
            }
        }
    }

    public static int AnimationDurationInTicks(this LevelEntity self, string animationName) {
        return SkeletonInfo.Instance.DurationInTicks(self, animationName);
    }

    /// <summary>
    /// Names come from SkeletonInfo rather than from a skeleton, so HasSkeleton is not checked.
    /// </summary>
    public static bool HasAnimationName(this LevelEntity self, string animationName) {
        return AnimationNames(self).Contains(animationName);
    }

    public static List<string> AnimationNames(this LevelEntity self) {
        return SkeletonInfo.Instance.AnimationNames(self);
    }

    public static string CurrentAnimationName(this LevelEntity self, Constants.AnimationTrack track) {
        return self.HasSkeleton() ? self.skeletonAnimationComponent.skeleton.CurrentAnimationName((int) track) : null;
    }

    public static TrackEntry CurrentTrackEntry(this LevelEntity self, Constants.AnimationTrack track) {
        return self.HasSkeleton() ? self.skeletonAnimationComponent.skeleton.state.GetCurrent((int) track) : null;
    }

    /// <summary>
    /// Uses track 0 on any animation state with a 0.2 s mix. Without a variation it falls back to a
    /// looping plain "idle" if one exists, otherwise it returns null. Completion is attached only
    /// to non-looping variations.
    /// </summary>
    public static TrackEntry PlayIdleAnimation(this IAnimationStateComponent self, string entityName,
        ISkeletonAnimation skeleton, Direction direction, UnityAction Completion = null) {
        var skeletonInfo = SkeletonInfo.Instance;
        var idle = skeletonInfo.RandomAnimationVariation(entityName, skeleton, SkeletonAnimationComponent.IDLE_ANIMATION_NAME, direction);
        if (idle == null) {
            if (skeletonInfo.AnimationNames(entityName, skeleton).Contains(SkeletonAnimationComponent.IDLE_ANIMATION_NAME)) {
                return self.AnimationState.SetAnimation(0, SkeletonAnimationComponent.IDLE_ANIMATION_NAME, true);
            }
        } else {
            var loop = idle == $"{SkeletonAnimationComponent.IDLE_ANIMATION_NAME}_{direction.ToStringLower()}";
            var entry = self.AnimationState.SetAnimation(0, idle, loop: loop);
            entry.MixDuration = 0.2f;

            if (!loop && Completion != null) {
                entry.Complete += _ => {
                    Completion();
                };
            }

            return entry;
        }

        return null;
    }
}
