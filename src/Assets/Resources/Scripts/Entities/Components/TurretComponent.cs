/*
 * Fires the entity's attack in the direction its rotation faces once the environment finishes
 * spawning. After that it repeats on a countdown of synced gameplay ticks. Each attack resets the
 * countdown to a quarter of the rotational movement's tick duration. Becoming ground swaps in the
 * subterranean projectile display offset.
 */
using UnityEngine;
using BravoNo;

public class Turret : EntityComponent, ISyncedUpdatable, IEnvironmentSpawnListener
{
    [SerializeField, ReadOnly]
    private int _ticksUntilAttack = 0;
    public int ticksUntilAttack { get => _ticksUntilAttack; }
    public Vector2 subterraneanProjectileDisplayOffset;

    public override void OnUnpooled()
    {
        base.OnUnpooled();

        entity.groundComponent.onBecomeGround.AddListener(SetProjectileShooterProjectileOffset);
    }

    public override void OnPool()
    {
        base.OnPool();

        entity.groundComponent.onBecomeGround.RemoveListener(SetProjectileShooterProjectileOffset);

        _ticksUntilAttack = 0;
    }

    private void SetProjectileShooterProjectileOffset()
    {
        entity.projectileShooterComponent.projectileDisplayOffset = subterraneanProjectileDisplayOffset;
    }

    void IEnvironmentSpawnListener.OnEnvironmentSpawnComplete()
    {
        // Attack right away, then queue the next attack
        AttackAndQueueNextAttack();

        // We need the ticksUntilAttack on the first update, after the attackComponent has been pooled.
        _ticksUntilAttack += 1;
    }

    private void AttackAndQueueNextAttack()
    {
        var direction = DirectionHelper.DirectionFromRotation(entity.rotationalMovementComponent.rotation);
        entity.attackComponent.AttackInDirection(direction);

        // Example: a TickDuration of 10 gives 2.5, which Mathf.RoundToInt rounds to the even 2.
        _ticksUntilAttack = Mathf.RoundToInt(entity.tileObject.rotationalMovement.TickDuration / 4f);
    }

    void ISyncedUpdatable.SyncedUpdate(int gameplayTick, float delta)
    {
        // The countdown drops before the check, so a count of 2 fires on the second update and a
        // count at or below 0 fires on the next one.
        _ticksUntilAttack--;

        if (_ticksUntilAttack <= 0)
        {
            AttackAndQueueNextAttack();
        }
    }

    bool ISyncedUpdatable.ShouldStopUpdates()
    {
        return false;
    }
}
