using UnityEngine;
using BravoNo;

/// <summary>
/// Component for entities that can be controlled when charmed
/// </summary>
public class CharmableComponent : EffectComponent, ITileObjectOptionConfigProvider
{
	private const string ANIMATION_NAME_CHARM = "charm";
	
	public override Type type => Type.Charmable;
	protected override string _effectMessageKey => "Effects/CHARMED";
	protected override Color _effectMessageColor => AppInitializer.ColorPalette.charmedColor;
	protected override string _effectAnimationName => ANIMATION_NAME_CHARM;
	
	public void Reset()
	{
		particlesPrefabName = "CharmLoopParticles";
		animationTrack = Constants.AnimationTrack.Charm;
		// With isHurtByEffect false, ticks are never counted, so charm never elapses and lasts
		// until Unaffect.
		effectDurationInTicks = 0;
		isHurtByEffect = false;
	}

	protected override TileObject.StartFeatureAttributes? StartFeature()
	{
		return TileObject.StartFeatureAttributes.Charmed;
	}

	/// <summary>
	/// Affects entity with charm and prevents it from following player
	/// </summary>
	public override void AffectByEntity(LevelEntity otherEntity)
	{
		base.AffectByEntity(otherEntity);

		if (entity.followComponent != null)
		{
			entity.followComponent.StopFollowing();
		}
	}
	
	/// <summary>
	/// Returns whether this entity is an enemy to a charmable entity
	/// </summary>
	/// <param name="otherEntity">Other entity</param>
	/// <returns>Returns true if charmable component is charmed/willBeCharmed and the other entity is not charmed/willBeCharmed</returns>
	public bool IsEnemy(LevelEntity otherEntity)
	{
		if (otherEntity == null || otherEntity.charmableComponent == null) return false;
		// Enemies when exactly one side is charmed or set to be charmed at spawn. Two charmed
		// entities, or two uncharmed ones, are not enemies.
		return (otherEntity.charmableComponent.isAffected || otherEntity.charmableComponent.WillBeAffected) != (isAffected || WillBeAffected);
	}

	TileObjectOptionConfig[] ITileObjectOptionConfigProvider.TileObjectOptions()
	{
		// Special objects get no charm toggle option.
		return entity.IsSpecialObject() ? null : new[] {new TileObjectOptionConfig("CharmToggleOption", 70)};
	}
}
