/*
 * Plays an animation and a sound once for a pooled entity, then removes the entity from the
 * environment after the animation's length in gameplay ticks. Awake measures that length, OnPool
 * copies it into ticksUntilRemoval, and counting waits for the end-of-frame callback scheduled on
 * unpooling to set _started.
 */
using UnityEngine;
using BravoNo;
using Spine.Unity;

public class OneOffAnimationComponent : EntityComponent, ISyncedUpdatable {
  [SpineAnimation]
  public string animationName;
  public AudioClip oneOffSound;
  
  [ReadOnly]
  public int ticksUntilRemoval;

  private int _animationDurationInTicks = 0;
  private bool _started = false;

  void Awake() {
    if (this.entity.HasSkeleton()) {
      _animationDurationInTicks = this.entity.AnimationDurationInTicks(this.animationName);
    }
  }

  /// <summary>
  /// Playback is deferred to the end of the frame; with no environment nothing is scheduled,
  /// _started stays false and the countdown never runs.
  /// </summary>
  public override void OnUnpooled() {
    base.OnUnpooled();
    if (this.entity.environment != null) {
      this.OnEndOfFrame(() => {
        if (this.oneOffSound != null) {
          this.entity.PlayOneOffSoundEffect(this.oneOffSound);
        }
        if (this.entity.HasSkeleton()) {
          this.entity.SetAnimation(Constants.AnimationTrack.Primary, this.animationName, false);
        }
        this._started = true;
      });
    }
  }

  public override void OnPool() {
    base.OnPool();
    this.ticksUntilRemoval = this._animationDurationInTicks;
    this._started = false;
  }

  void ISyncedUpdatable.SyncedUpdate(int gameplayTick, float delta) {
    if (this._started && this.entity != null && this.entity.environment != null) {
      // With a 30-tick duration, removal happens on the 30th synced update after start; a duration
      // of 0 removes the entity on the first update.
      this.ticksUntilRemoval--;

      if (this.ticksUntilRemoval <= 0) {
        this.entity.environment.RemoveEntity(this.entity);
      }
    }
  }

  bool ISyncedUpdatable.ShouldStopUpdates() {
    // Updates are never stopped from here; the entity instead leaves through RemoveEntity.
    return false;
  }
}
