using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Explosions trigger or destroy entities at once. Their visuals are batched by centre point and
/// spawned in SyncedUpdate.
/// </summary>
public class ExplosionSystem : MonoBehaviour, ISyncedUpdatableSystem
{
    
    private LevelEntity _templateExplosionEntity;

    private LevelEnvironment _environment;
    public LevelEnvironment environment
    {
        get
        {
            if (_environment == null)
            {
                _environment = GetComponent<LevelEnvironment>();
            }
            return _environment;
        }
    }

    private TileObject _templateExplosionTileObject;

    private void Awake()
    {
        _templateExplosionTileObject = TileObjectManager.GetTileObject("explosion");
    }

    private void Start()
    {
        // A hidden entity used as the source for trigger and destroy checks. Its renderer and
        // one-off animation are off so it is never seen.
        _templateExplosionEntity = LevelEntityFactory.Instance.UnpoolEntity(
            _templateExplosionTileObject, null);
        _templateExplosionEntity.skeletonAnimationComponent.skeleton.enabled = false;
        _templateExplosionEntity.skeletonAnimationComponent.skeleton.GetComponent<MeshRenderer>().enabled = false;
        _templateExplosionEntity.GetComponent<OneOffAnimationComponent>().enabled = false;
    }

    public void ExplodeRect(Rect rect, LevelEntity destroyer, bool shouldDestroy = true)
    {
        // Explosions sharing a centre within one update display once.
        _batchedExplosionCenterPoints.Add(rect.center);

        ExplodeEntitiesInRect(rect, destroyer, shouldDestroy);
    }

    private void ExplodeEntitiesInRect(Rect rect, LevelEntity destroyer, bool shouldDestroy)
    {
        // Moved to the destroyer so checks using the source's position measure from there.
        _templateExplosionEntity.transform.position = destroyer.transform.position;

        List<LevelEntity> entitiesInRect = environment.EntitiesWithinRect<LevelEntity>(rect);
        foreach (LevelEntity entity in entitiesInRect)
        {
            // Explosions should not affect destroyed entities or entities that aren't hurt by explosions
            if (entity.IsDestroyed() || (entity.explosionComponent != null && !entity.explosionComponent.isHurtByExplosions))
            {
                continue;
            }

            // Make trigger first - explosions do have trigger == true, which can't be destroyed,
            // so we should avoid destroying those and rather trigger first.
            if (entity.triggerComponent != null && entity.triggerComponent.ShouldTriggerByEntity(_templateExplosionEntity))
            {
                entity.triggerComponent.TriggerByEntity(_templateExplosionEntity);
            }
            else if (shouldDestroy && entity.destroyComponent != null && entity.destroyComponent.ShouldDestroyByEntity(_templateExplosionEntity))
            {
                entity.destroyComponent.DestroyByEntity(_templateExplosionEntity);
            }
        }
    }

    private HashSet<Vector2> _batchedExplosionCenterPoints = new HashSet<Vector2>();

    void ISyncedUpdatableSystem.ResetSystem()
    {
        _batchedExplosionCenterPoints.Clear();
    }

    void ISyncedUpdatableSystem.SyncedUpdate()
    {
        DisplayBatchedExplosions();
    }

    private void DisplayBatchedExplosions()
    {
        foreach (Vector2 rect in _batchedExplosionCenterPoints)
        {
            LevelEntity explosionEntity = LevelEntityFactory.Instance.UnpoolEntity("explosion", environment);
            explosionEntity.transform.position = environment.AlignedPosition(rect, explosionEntity.alignment);

            // We must ensure the explosion tile object has the same coordinate as the destroyed
            // entity has now, since otherwise it ends up converting its own startCoordinate to
            // its own position, hence having completely incorrect position
            explosionEntity.tileObject.startCoordinate = explosionEntity.transform.position.LevelEnvironmentCoordinate();
            
            environment.AddLevelEntity(explosionEntity, false);

            // The explosion itself leaves a decal on the ground around it.
            environment.destroySystem.DisplayDestroyDecal(explosionEntity);
        }
        _batchedExplosionCenterPoints.Clear();
    }
}
