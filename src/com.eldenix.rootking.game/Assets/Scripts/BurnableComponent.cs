/*
 * Fire effect: an entity that is already frozen is thawed instead, or loses its current crown if
 * that crown is an Ice crown, and does not catch fire on that call. Otherwise the shared effect
 * state is set, and fire spreads to touching burnable entities, which spread it onward in turn.
 * Once the effect has run effectDurationInTicks synced ticks, the entity is replaced by a fire
 * entity and destroyed.
 */
using BravoNo;
using UnityEngine;

/// <summary>
/// Component for entities that burns when touching fire
/// </summary>
public class BurnableComponent : EffectComponent
{
	private const string ANIMATION_NAME_BURN = "burn";

	public AudioClip destroySound;
	
	public override Type type => Type.Burnable;
	protected override string _effectMessageKey => "Effects/BURNED";
	protected override Color _effectMessageColor => AppInitializer.Instance.colorPalette.burnedColor;
	protected override string _effectAnimationName => ANIMATION_NAME_BURN;

	public void Reset()
	{
		particlesPrefabName = "FireLoopParticles";
		animationTrack = Constants.AnimationTrack.Burn;
	}

    /// <summary>
    /// Affects entity with burn
    /// </summary>
    /// <param name="otherEntity">Other entity.</param>
	public override void AffectByEntity(LevelEntity otherEntity)
	{
        // Mirrors FreezableComponent.AffectByEntity, so fire and ice cancel each other whichever
        // arrives second.
        if (entity.freezableComponent != null && entity.freezableComponent.isAffected)
        {
            ItemInventoryComponent inventoryComponent = entity.itemInventoryComponent;
            CrownComponent crown = inventoryComponent?.CurrentCrown();
            if (crown != null && crown.type == CrownComponent.Type.Ice)
            {
                entity.itemInventoryComponent.RemoveCrown();
            }
            else
            {
                entity.freezableComponent.Unaffect();
            }
            return;
        }
        
		base.AffectByEntity(otherEntity);
		
		// This runs even when the base returned early because the entity was already burning. The
		// recursion ends because ShouldAffectByEntity rejects neighbours that are already
		// affected.
		BurnEntitiesInContact();
	}

	/// <summary>
	/// Spawns a fire entity and destroys self 
	/// </summary>
	protected override void OnEffectFullyElapsed()
	{
		// The fire entity takes this entity's nearest tile and world center, and is added to the
		// environment before it is passed to DestroyByEntity.
		LevelEntity fireEntity = LevelEntityFactory.Instance.UnpoolEntity("fire", entity.environment);
		fireEntity.tileObject.startCoordinate = entity.NearestCoordinate();
		fireEntity.transform.position = entity.WorldCenter();
		entity.environment.AddLevelEntity(fireEntity);
		
		entity.destroyComponent.DestroyByEntity(fireEntity);
		
		if (destroySound != null)
		{
			entity.PlayOneOffSoundEffect(destroySound);
		}
	}
	
	/// <summary>
	/// Run through all entities in contact and burn all burnable entities
	/// </summary>
	private void BurnEntitiesInContact()
	{
        LevelEntity[] collidedEntities = entity.collisionComponent.EntitiesInContact();
        foreach (LevelEntity collidedEntity in collidedEntities)
        {
            if (collidedEntity.burnableComponent != null && collidedEntity.burnableComponent.ShouldAffectByEntity(entity) &&
                entity.collisionComponent.ShouldAffectEntityOnEnter(collidedEntity))
                collidedEntity.burnableComponent.AffectByEntity(entity);
        }
	}

	protected override void PlayEffectAnimation()
	{
		// Entities not hurt by fire keep their animation, but the base still shows the particles.
		if (isHurtByEffect)
		{
			base.PlayEffectAnimation();
		}
	}
}
