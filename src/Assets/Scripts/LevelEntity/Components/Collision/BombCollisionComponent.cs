/*
 * Bomb collision handling that, after the base behaviour, sets the bomb off on both collision
 * enter and stay whenever its trigger component accepts the other entity. This lets entities
 * already overlapping a static bomb still trigger it.
 */
using UnityEngine;

public class BombCollisionComponent : CollisionComponent {

    protected override void CollisionEnter(LevelEntity otherEntity) {
        base.CollisionEnter(otherEntity);

        if (entity.triggerComponent.ShouldTriggerByEntity(otherEntity)) {
            entity.triggerComponent.TriggerByEntity(otherEntity);
        }
    }

    protected override void CollisionStay(LevelEntity otherEntity) {
        base.CollisionStay(otherEntity);

        // Floating bomb is static, triggers aren't invoking enter.
        if (entity.triggerComponent.ShouldTriggerByEntity(otherEntity)) {
            entity.triggerComponent.TriggerByEntity(otherEntity);
        }
    }
}
