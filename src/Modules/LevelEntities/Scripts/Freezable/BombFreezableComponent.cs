/*
 * Freezable component for bombs: freezing pauses a triggered bomb's countdown and unfreezing
 * resumes it, while untriggered bombs are left alone.
 */
using UnityEngine;

public class BombFreezableComponent : FreezableComponent {
    public override void AffectByEntity(LevelEntity otherEntity) {
        base.AffectByEntity(otherEntity);

        // Expects a BombTriggerComponent on the same entity.
        BombTriggerComponent bombTriggerComponent = this.entity.GetComponent<BombTriggerComponent>();
        if (bombTriggerComponent.isTriggered) {
            bombTriggerComponent.PauseCountdown();
        }
    }

    public override void Unaffect() {
        base.Unaffect();

        BombTriggerComponent bombTriggerComponent = this.entity.GetComponent<BombTriggerComponent>();
        if (bombTriggerComponent.isTriggered) {
            bombTriggerComponent.PlayCountdown();
        }
    }
}
