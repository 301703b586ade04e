/*
 * Fires a projectile entity in a straight line from a shooter. ShootFromEntity stores the shooter
 * and direction, places the projectile at the shooter's spawn distance and syncs its position
 * tracker. It then adds the projectile to the shooter's environment and eases it shootDistance
 * along the direction over lifetimeTicks, destroying it when the ease completes.
 */
using BravoNo;
using UnityEngine;
using UnityEngine.Networking;

public class Projectile : EntityComponent
{
    /// <summary>
    /// Flight time in ticks for the full shootDistance.
    /// </summary>
    public int lifetimeTicks = 200;
    public float shootDistance = 10;

    public LevelEntity shooter { get; private set; }
    public Direction direction { get; private set; }

    #region Lifecycle
    public override void OnPool()
    {
        base.OnPool();
        shooter = null;
        direction = Direction.None;
    }
    #endregion

    public void ShootFromEntity(LevelEntity shooter, Direction direction)
    {
        this.shooter = shooter;
        this.direction = direction;

        // Spawn offset: the direction vector scaled by the shooter's projectileSpawnDistance.
        var extraDistance = direction.ToVector2() * shooter.projectileShooterComponent.projectileSpawnDistance;
        transform.position = ((Vector2)shooter.transform.position) + extraDistance;
        ((ISyncedUpdatable)entity.positionTracker).SyncedUpdate(GameplayManager.GameplayTick, 0);

        entity.display.transform.localPosition = shooter.projectileShooterComponent.projectileDisplayOffset;

        // Add directly to the environment, stops when it hits something (collision added in Subscription component)
        shooter.environment.AddLevelEntity(entity);

        // Takes the shooter's sorting layer so the projectile draws alongside it.
        entity.sorter.UpdateSortingLayer(shooter.sorter.sortingLayerName);

        // E.g. a direction vector of (1, 0) from (2, 0) with shootDistance 10 ends at (12, 0)
        // after 200 ticks.
        var end = transform.position + (Vector3)(direction.ToVector2() * shootDistance);
        entity.easingComponent.Ease(lifetimeTicks, transform.position, end, EaseFunction.Linear, () =>
        {
            // The projectile destroys itself, with itself as the destroying entity, once the ease
            // completes.
            entity.destroyComponent.DestroyByEntity(entity);
        });
    }

    // Can be called externally to destroy the bullet at a given time.
    private void afk()
    {
        // Same self-destruction as at the end of the flight, with the projectile as the destroying
        // entity.
        entity.destroyComponent.DestroyByEntity(entity);
    }

    // NETWORKING

    private void UNetVersion() { }

    public override bool OnSerialize(NetworkWriter writer, bool forceAll)
    {
        bool wroteSyncVar = false;
        bool wroteBaseClass = base.OnSerialize(writer, forceAll);
        // wroteSyncVar is always false, so this returns the base class result.
        return wroteSyncVar || wroteBaseClass;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        base.OnDeserialize(reader, initialState);
    }
}
