/*
 * Spikes whose attack is a toggle animation: AttackInDirection animates them on and EndAttack
 * animates them off, and ShouldAttackEntity never accepts a target. While the toggle animates,
 * each tick decides whether the spikes are up, sets flatness to match and re-checks the sensor.
 * While they are off, the warning animation starts when the ticks left before toggling equal the
 * warning's length. The display offset follows a skeleton bone named height.
 */
using static Constants;
using BravoNo;
using UnityEngine;

public class SpikesAttackComponent : AttackComponent, IDisplayPositioner {
    const string ANIMATION_NAME_ON = "on";
    const string ANIMATION_NAME_OFF = "off";
    const string ANIMATION_NAME_WARNING = "warning";
    const string ANIMATION_NAME_STARTON = "starton";

    /// <summary>
    /// Length of the warning animation in ticks, read once in Awake.
    /// </summary>
    [ReadOnly, SerializeField]
    private int _warningDurationInTicks;

    public float maxDisplayOffset;

    /// <summary>
    /// Bone whose world Y raises the display position of entities shown on the spikes.
    /// </summary>
    private Spine.Bone _heightBone;

    void Awake() {
        _warningDurationInTicks = entity.AnimationDurationInTicks(ANIMATION_NAME_WARNING);
        _heightBone = entity.skeletonAnimationComponent.skeleton.Skeleton.FindBone("height");
    }

    public override void OnUnpooled() {
        base.OnUnpooled();

        // Hacky because we don't know the entity's starts on property at time of scheduling.
        // Assumes StartsOn can't be toggled at runtime.
        if (entity.StartsOn) {
            // Spikes that start on wait for spawn to finish before playing starton, and they count
            // as raised (not flat). Spikes that start off count as flat.
            entity.skeletonAnimationComponent.onSpawnComplete.AddListener(PlayStartOnAnimation);

            entity.flatnessComponent.isFlat = false;
        } else {
            entity.flatnessComponent.isFlat = true;
        }
    }

    public override void OnPool() {
        base.OnPool();

        // Removes the listener OnUnpooled may have added; removing one that was never added does
        // nothing.
        entity.skeletonAnimationComponent?.onSpawnComplete?.RemoveListener(PlayStartOnAnimation);
    }

    void PlayStartOnAnimation() {
        entity.AddAnimation(AnimationTrack.Primary, ANIMATION_NAME_STARTON, false);
    }

    public override void SyncedUpdate(int gameplayTick, float delta) {
        base.SyncedUpdate(gameplayTick, delta);

        if (entity.toggleEngineComponent.IsAnimating()) {
            int animationTick = entity.toggleEngineComponent.animationTick;

            // When turning on, the spikes are up from attackOnTick onward; when turning off, they
            // stay up until attackOffTick. For example, with attackOnTick 3, ticks 0 to 2 of the
            // on animation are still flat.
            bool isOnPartOfCycle = entity.toggleComponent.isOn ? animationTick >= attackOnTick : animationTick < attackOffTick;

            entity.flatnessComponent.isFlat = !isOnPartOfCycle;

            // Check for entities in contact to attack when isFlat changes, it doesn't trigger OnTriggerEnter2d or OnTriggerStay2D.
            if (isOnPartOfCycle) {
                this.attackSensor.CheckTriggers();
            }
        } else if (!entity.toggleComponent.isOn && entity.toggleEngineComponent.ticksUntilToggle == _warningDurationInTicks) {
            entity.SetAnimation(AnimationTrack.Secondary, ANIMATION_NAME_WARNING, false, false);
        }
    }

    public override void AttackInDirection(Direction direction) {
        base.AttackInDirection(direction);

        entity.toggleEngineComponent.AnimateOn(ANIMATION_NAME_ON);
    }

    public override void EndAttack() {
        base.EndAttack();

        entity.toggleEngineComponent.AnimateOff(ANIMATION_NAME_OFF);
    }

    public override bool ShouldAttackEntity(LevelEntity otherEntity) {
        // Always false, so ShouldAttackEntity never accepts a target for spikes.
        return false;
    }

    // MARK: IDisplayPositioner

    Vector2 IDisplayPositioner.DesiredDisplayOffset(LevelEntity otherEntity) {
        // The offset depends only on the height bone's current world Y, whichever entity asks.
        return new Vector2(0.0f, _heightBone.WorldY);
    }

}
