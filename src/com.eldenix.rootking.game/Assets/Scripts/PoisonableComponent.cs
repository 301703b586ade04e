/*
 * Poison effect: after the duration, the entity is replaced by a poison entity and destroyed, and
 * destroySound is played. Entities not hurt by the effect still get particles but no sound or
 * animation, and since only hurt entities tick, they are never replaced.
 */
using UnityEngine;

/// <summary>
/// Component for entities that in turn turns into a poisonous object over time when affected
/// </summary>
public class PoisonableComponent : EffectComponent
{
	private const string ANIMATION_NAME_POISON = "poison";

	public AudioClip destroySound;

	public override Type type => Type.Poisonable;
	protected override string _effectMessageKey => "Effects/POISONED";
	protected override Color _effectMessageColor => AppInitializer.ColorPalette.poisonedColor;
	protected override string _effectAnimationName => ANIMATION_NAME_POISON;

	public void Reset()
	{
		particlesPrefabName = "PoisonLoopParticles";
		animationTrack = Constants.AnimationTrack.Poison;
	}
	
	/// <summary>
	/// Spawns a poison entity and destroys self 
	/// </summary>
	protected override void OnEffectFullyElapsed()
	{
		// ANIMATION_NAME_POISON doubles as the entity name passed to UnpoolEntity.
		LevelEntity poisonEntity = LevelEntityFactory.Instance.UnpoolEntity(ANIMATION_NAME_POISON, entity.environment);
		poisonEntity.tileObject.startCoordinate = entity.NearestCoordinate();
		poisonEntity.transform.position = entity.WorldCenter();
		entity.environment.AddLevelEntity(poisonEntity);
		
		entity.destroyComponent.DestroyByEntity(poisonEntity);
		
		entity.PlayOneOffSoundEffect(destroySound);
	}

	protected override void PlayAffectSound()
	{
		// Same gate as PlayEffectAnimation below.
		if (isHurtByEffect)
		{
			base.PlayAffectSound();
		}
	}

	protected override void PlayEffectAnimation()
	{
		if (isHurtByEffect)
		{
			base.PlayEffectAnimation();
		}
	}
}
