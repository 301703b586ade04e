/*
 * Destroy rule for projectiles, checked in order. Flat entities cannot destroy an airborne
 * projectile. Another projectile on the same plane always does. Certain hits involving the
 * projectile's own shooter are ignored. Otherwise the base checks apply, plus a solid destroyer on
 * the same plane.
 */
using UnityEngine;

public class ProjectileDestroyComponent : DestroyComponent {
    private Projectile _projectile;

    public Projectile projectile {
        get {
            // Looked up lazily and cached on first access.
            if (this._projectile == null) this._projectile = this.GetComponent<Projectile>();
            return this._projectile;
        }
    }

    public override bool ShouldDestroyByEntity(LevelEntity destroyer) {
        // A projectile above ground ignores flat destroyers.
        if (this.entity.sorter.IsAboveGround() && destroyer.IsFlat()) {
            return false;
        }

        bool isOnSamePlane = this.entity.IsOnSamePlane(destroyer);
        // A projectile on the same plane destroys it before the base enabled and destroyed checks
        // run.
        if (isOnSamePlane && destroyer.ObstacleType() == ObstacleComponent.Type.Projectile) {
            return true;
        }

        if (this.projectile.shooter != null) {
            // Ignore shooter for purposes of destroying self when bouncing back.
            bool shouldDestroyItsShooter = destroyer == this.projectile.shooter && (destroyer.CurrentOperation() == null || !destroyer.IsMovingTowards(this.entity)); 
            if (shouldDestroyItsShooter) {
                return false;
            }

            var shooterContacts = this.projectile.shooter.collisionComponent.EntitiesInContact(ObstacleComponent.Type.Spikes);
            // If the shooter touches exactly one spikes entity and that entity is the destroyer,
            // the hit is ignored.
            bool isNotOnPlaneAndNotAttacking = shooterContacts.Count == 1 && shooterContacts[0] == destroyer;
            if (isNotOnPlaneAndNotAttacking) {
                return false;
            }
        }

        return base.ShouldDestroyByEntity(destroyer) && destroyer.collisionComponent != null && destroyer.collisionComponent.isSolid && isOnSamePlane;
    }
}
