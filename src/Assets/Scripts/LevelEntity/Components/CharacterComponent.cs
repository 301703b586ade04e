using BravoNo;
using UnityEngine;

/// <summary>
/// Handles the charm potion on contact and the use of the land potion.
/// </summary>
public class CharacterComponent : EntityComponent {

    void OnTriggerEnter2D(Collider2D other) {
        // Character is colliding with an entity. If the entity is a character and is charmable, tell the entity that it is affecting it.
        LevelEntity otherEntity = other.GetComponent<LevelEntity>();
        entity.environment.collisionSystem.QueueCollisionEnter(entity, otherEntity, this, QueuedAttemptCharmPotion);
    }

    void QueuedAttemptCharmPotion(QueuedCollisionCallback queuedCollisionCallback) {
        LevelEntity otherEntity = queuedCollisionCallback.otherEntity;
        // The other entity's charm potion is used first, then this entity is charmed. Without the
        // potion nothing happens.
        if (otherEntity != null && otherEntity.itemInventoryComponent != null && CanBeCharmedByEntity(otherEntity)) {
            ItemComponent charmPotion = otherEntity.itemInventoryComponent.ItemWithName("potion_charm");
            if (charmPotion != null) {
                otherEntity.itemInventoryComponent.UseItem(charmPotion, entity.WorldCenter());
                entity.charmableComponent.AffectByEntity(otherEntity);
            }
        }
    }

    bool CanBeCharmedByEntity(LevelEntity otherEntity) {
        // An immune or already affected entity is rejected, so repeated contact does not use up
        // more potions.
        return entity.charmableComponent != null && !entity.charmableComponent.isImmune && !entity.charmableComponent.isAffected 
            && otherEntity.charmableComponent.IsEnemy(entity) && !entity.IsDestroyed() && !otherEntity.IsDestroyed();
    }

    public bool CanUseLandPotion() {
        MoveOperation currentOperation = entity.CurrentOperation();
        bool hasOperation = currentOperation != null;
        bool isProjectedOffLand = hasOperation && currentOperation.IsProjectedOffLand();
        // Usable when the entity has a land potion and either has no landing entity or its current
        // move projects it off land.
        return entity.itemInventoryComponent != null && entity.itemInventoryComponent.ItemWithName("potion_land") != null && (entity.CurrentLandingEntity() == null || isProjectedOffLand);
    }

    public void UseLandPotionAtPosition(Vector2 position) {
        ItemComponent landPotion = entity.itemInventoryComponent.ItemWithName("potion_land");

        entity.itemInventoryComponent.UseItem(landPotion, position);

        Coordinate potionCoordinate = position.LevelEnvironmentCoordinate();
        // A ground_potion entity is created at the potion's coordinate, aligned to the given
        // position.
        LevelEntity landPotionLevelEntity = LevelEntityFactory.Instance.UnpoolEntity("ground_potion", entity.environment);
        landPotionLevelEntity.tileObject.startCoordinate = potionCoordinate;
        landPotionLevelEntity.transform.position = landPotionLevelEntity.AlignedPosition(position);
        entity.environment.AddLevelEntity(landPotionLevelEntity, false);

        // Set the easing endpoint to the target coordinate. This is somewhat redundant because the easeData positions are recalculated
        // if a collision is recognized, but we need to do it here to ensure that the component is treated as an easing component.
        landPotionLevelEntity.EaseIntoCoordinate(potionCoordinate);

        landPotionLevelEntity.floatableComponent.Depress();

        MoveLanding moveLandingData = new MoveLanding(position, landPotionLevelEntity);

        MoveOperation currentOperation = entity.CurrentOperation();
        // If the user is teleporting off of a block to create a Land potion, the projectedLanding is updated instead.
        if (currentOperation != null) {
            // During a move, only the projected landing changes, and its position is moved to the
            // potion entity's center.
            currentOperation.projectedLanding = moveLandingData;
            currentOperation.projectedLanding.position = landPotionLevelEntity.WorldCenter();
        } else {
            // With no move running, the landing and the tracked position are updated immediately.
            entity.movementComponent.currentLanding = moveLandingData;
            entity.positionTracker.UpdatePosition(entity.AlignedPosition(landPotionLevelEntity.WorldCenter()));
        }
    }
}
