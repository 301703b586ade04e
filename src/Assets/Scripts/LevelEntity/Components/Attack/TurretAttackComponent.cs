/*
 * Turret attack. It aims at the requested direction, plays a direction-named attack animation and
 * counts ticks itself. At attackOnTick it fires a projectile along its current rotation, and at
 * attackDurationInTicks it ends the attack and resumes rotation if toggled on. Pooling resets the
 * tick counter and the rotation flag.
 */
using static Constants;
using BravoNo;
using UnityEngine;

// Like an "active RotationalMovementComponent", repurposed for attacking.
public class TurretAttackComponent : AttackComponent{
    public AudioClip shootSound;

    private Turret _turret;

    [SerializeField, ReadOnly]
    private int _attackTicksElapsed;

    /// <summary>
    /// Looks up the Turret component on first access and caches it.
    /// </summary>
    public Turret turret {
        get {
            if (_turret == null) {
                _turret = GetComponent<Turret>();
            }
            return _turret;
        }
    }

    public bool isReadyForRotation {
        get;
        private set;
    }
    
    public override void OnPool() {
        base.OnPool();

        _attackTicksElapsed = 0;
        isReadyForRotation = false;
    }

    public override void AttackInDirection(Direction direction) {
        base.AttackInDirection(direction);

        isReadyForRotation = false;

        entity.rotationalMovementComponent.RotateTo(direction.ToDegrees());
        if (entity.rotationalMovementComponent.isRotating) {
            entity.rotationalMovementComponent.StopRotation();
        }

        // Restarted from zero so that each attack counts its own ticks.
        _attackTicksElapsed = 0;
        // The animation name is attack_ followed by the lowercase direction name.
        string animationName = $"attack_{direction.ToStringLower()}";
        entity.SetAnimation(AnimationTrack.Primary, animationName, false);
    }

    public override void SyncedUpdate(int gameplayTick, float delta) {
        base.SyncedUpdate(gameplayTick, delta);

        if (isAttacking) {
            // Incremented before the checks, so the first update after AttackInDirection is tick
            // 1. For example, attackOnTick 5 and a duration of 12 fire on the fifth update and end
            // on the twelfth.
            _attackTicksElapsed++;

            if (_attackTicksElapsed == attackOnTick) {
                ShootProjectile();
            }

            if (_attackTicksElapsed == attackDurationInTicks) {
                EndAttack();
            }
        }
    }

    // Call during attack animation.
    void ShootProjectile() {
        // Fires along the turret's current rotation, converted back to a direction, rather than
        // along the direction passed to AttackInDirection.
        Direction projectileDirection = DirectionHelper.DirectionFromRotation(entity.rotationalMovementComponent.rotation);
        LevelEntity projectile = entity.projectileShooterComponent.CreateProjectile(projectileDirection);
        Projectile projectileComponent = projectile.GetComponent<Projectile>();
        projectileComponent.ShootFromEntity(entity, projectileDirection);

        entity.PlayOneOffSoundEffect(shootSound);
    }

    public override void EndAttack() {
        base.EndAttack();

        isReadyForRotation = true;

        // Add back to rotational movement checks.
        if (entity.toggleComponent.isOn) {
            // Rotation resumes only if the turret is toggled on.
            entity.rotationalMovementComponent.StartRotation();
        }

        isReadyForRotation = false;
    }
}
