/*
 * Spawns a projectile of the configured type at the entity's nearest coordinate, rotated to face a
 * given direction. Spawn settings are reset from the prefab whenever the entity is pooled.
 */
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using BravoNo;

public partial class ProjectileShooterComponent : EntityComponent
{
    public enum Type
    {
        Normal,
        Poison,
        Fire,
        Explosive,
        Ice,
        Charm,
    }

	public Type projectileType;
	public float projectileSpawnDistance;

    public override void OnPool()
    {
        base.OnPool();

        // Copying from the prefab undoes any runtime changes to the offsets before the entity is
        // reused.
        var prefab = LevelEntityFactory.Instance.EntityPrefab(entity.entityName).GetComponent<ProjectileShooterComponent>();
        
        projectileDisplayOffset = prefab.projectileDisplayOffset;
        projectileSpawnDistance = prefab.projectileSpawnDistance;
    }

	public LevelEntity CreateProjectile(Direction direction)
	{
		// The enum value is cast to int to pick the projectile variant, so reordering Type changes
		// which projectile is created.
		var tileObject = TileObjectManager.GetObstacleObject(ObstacleComponent.Type.Projectile, (int) projectileType);
		tileObject.StartRotation = direction.ToDegrees();
        tileObject.startCoordinate = entity.NearestCoordinate();
		return LevelEntityFactory.Instance.UnpoolEntity(tileObject, entity.environment, null);
	}
}
