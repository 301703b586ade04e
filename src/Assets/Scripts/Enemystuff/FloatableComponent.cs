/*
 * Turns an entity into floating ground when the level's theme is in activeThemes, and plays press
 * and release animations and sounds as other entities land on it and leave. Trigger events are
 * queued on the collision system and handled later by the callbacks. _isDepressed keeps each press
 * or release from repeating.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

[RequireComponent(typeof(GroundComponent), typeof(FlatnessComponent))]
public class FloatableComponent : EntityComponent {
    const string ANIMATION_NAME_ON = "on";
    const string ANIMATION_NAME_ON_IDLE = "on_idle";
    const string ANIMATION_NAME_OFF = "off";
    const string ANIMATION_NAME_FLOAT = "float";

    public AudioClip floatStartSound;
    public AudioClip depressSound;
    public AudioClip liftSound;

    bool _isDepressed;

    public List<Level.Theme> activeThemes = new List<Level.Theme>();

    public override void OnPool() {
        base.OnPool();

        _isDepressed = false;
    }

    /// <summary>
    /// True for an idle entity that is not yet ground, whose theme is active, and that has no
    /// ground of its own to center on.
    /// </summary>
    public bool ShouldBecomeGround() {
        return
            entity.floatableComponent.IsActiveTheme() &&
            !entity.groundComponent.isGround &&
            entity.CurrentOperation() == null &&
            entity.GroundEntityToCenterTo(false) == null;
    }

    /// <summary>
    /// Predicts ground status for a moving entity: its theme is active, an operation is in
    /// progress, and no entity is projected under its landing spot.
    /// </summary>
    public bool WillBeGround() {
        return
            entity.floatableComponent.IsActiveTheme() &&
            entity.CurrentOperation() != null &&
            entity.ProjectedLandingEntity() == null;
    }

    public bool IsActiveTheme() {
        return activeThemes.Contains(entity.environment.gameState.level.Theme_);
    }

    /// <summary>
    /// Returns early so that a repeated call does not replay the float animation, the snapping and
    /// the sound.
    /// </summary>
    public void BecomeGround() {
        if (entity.groundComponent.isGround) {
            return;
        }

        entity.groundComponent.BecomeGround();
        PlayIdleAnimation();
        entity.EaseIntoNearestCoordinate();
        entity.PlayOneOffSoundEffect(floatStartSound);
    }

    void PlayIdleAnimation() {
        entity.SetAnimation(Constants.AnimationTrack.Secondary, ANIMATION_NAME_FLOAT, true);
    }

    public void Depress() {
        _isDepressed = true;

        entity.SetAnimation(Constants.AnimationTrack.Secondary, ANIMATION_NAME_ON, false);
        entity.AddAnimation(Constants.AnimationTrack.Secondary, ANIMATION_NAME_ON_IDLE, true, 0);
        entity.PlayOneOffSoundEffect(depressSound);
    }

    void Lift() {
        _isDepressed = false;

        // The callback checks the flag again because a Depress during the off clip must keep its
        // on animation instead of switching back to float.
        entity.SetAnimation(Constants.AnimationTrack.Secondary, ANIMATION_NAME_OFF, () => {
            if (!_isDepressed) {
                PlayIdleAnimation();
            }
        });
        entity.PlayOneOffSoundEffect(liftSound);
    }

    void OnTriggerEnter2D(Collider2D other) {
        LevelEntity otherEntity = other.GetComponent<LevelEntity>();
        entity.environment.collisionSystem.QueueCollisionEnter(entity, otherEntity, this, QueuedAttemptDepress);
    }

    void QueuedAttemptDepress(QueuedCollisionCallback queuedCollisionCallback) {
        LevelEntity otherEntity = queuedCollisionCallback.otherEntity;
        // this == null uses Unity's destroyed-object check, since the callback runs later and the
        // component may be gone by then.
        if (_isDepressed || otherEntity == null || this == null) { return; }

        // Only entities that are moving and projected to land on this one press it down.
        if (otherEntity.CurrentOperation() != null && otherEntity.ProjectedLandingEntity() == entity) {
            Depress();
        }
    }

    void OnTriggerExit2D(Collider2D other) {
        LevelEntity otherEntity = other.GetComponent<LevelEntity>();
        entity.environment.collisionSystem.QueueCollisionExit(entity, otherEntity, this, QueuedAttemptLift);
    }

    void QueuedAttemptLift(QueuedCollisionCallback queuedCollisionCallback) {
        LevelEntity otherEntity = queuedCollisionCallback.otherEntity;
        if (!_isDepressed || otherEntity == null || this == null) { return; }

        // Stays depressed while any entity still in contact is grounded, so one of two occupants
        // leaving does not lift it.
        LevelEntity[] entitiesInContact = entity.collisionComponent.EntitiesInContact();
        foreach (LevelEntity entityInContact in entitiesInContact) {
            if (entityInContact.IsGrounded()) { return; }
        }
        Lift();
    }

    void UNetVersion() {} // Disable warning

    #region Serialize/deserialize

    public override bool OnSerialize(NetworkWriter writer, bool forceAll) {
        bool wroteSomething = false;
        wroteSomething |= base.OnSerialize(writer, forceAll);

        return wroteSomething;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState) {
        base.OnDeserialize(reader, initialState);
    }

    #endregion
}
