/*
 * Ice effect, the counterpart of BurnableComponent: freezing a burning entity only puts out the
 * fire, or removes a Fire crown, and leaves the entity unfrozen on that call. When freezing takes
 * hold on a skeleton entity with freezesAnimation set, its animation tracks are paused and its
 * movement timings are saved and overwritten, and Unaffect restores both. After the effect
 * duration the entity is replaced by an ice entity and destroyed. The Frozen start feature and a
 * builder toggle option can freeze the entity from placement.
 */
using System;
using UnityEngine;
using Spine;
using BravoNo;

/// <summary>
/// Component for entities that slips and gets paused when touching ice
/// </summary>
public class FreezableComponent : EffectComponent, ITileObjectOptionConfigProvider
{
	private const string ANIMATION_NAME_FREEZE = "freeze";
	/// <summary>
	/// This track index keeps its time scale through freezing and thawing.
	/// </summary>
	private const int UNFROZEN_TRACK_INDEX = 7;
	
    /// <summary>
    /// This is set only when SetAnimationFrozen(true) ran, so Unaffect restores movement only if it
    /// was saved. isAffected alone cannot tell, since a freeze also applies without a skeleton or
    /// with freezesAnimation off.
    /// </summary>
    private bool _isAnimationFrozen;

    private MoveComponentAttributes _originalMoveComponentAttributes;

	public bool displayBuilderOption = true;
	public bool freezesAnimation = true;
	public bool slipsOnIce = true;

    public override Type type => Type.Freezable;
	protected override string _effectMessageKey => "Effects/FROZEN";
	protected override Color _effectMessageColor => AppInitializer.ColorPalette.frozenColor;
	protected override string _effectAnimationName => ANIMATION_NAME_FREEZE;

	public void Reset()
	{
		particlesPrefabName = "FreezeLoopParticles";
		animationTrack = Constants.AnimationTrack.Freeze;
	}

	protected override TileObject.StartFeatureAttributes? StartFeature()
	{
		return TileObject.StartFeatureAttributes.Frozen;
	}

	/// <summary>
	/// Affects entity with freeze. If entity has animations, it will also change animations
	/// </summary>
    public override void AffectByEntity(LevelEntity otherEntity)
    {
        if (entity.burnableComponent != null && entity.burnableComponent.isAffected)
        {
            ItemInventoryComponent inventoryComponent = entity.itemInventoryComponent;
            CrownComponent crown = inventoryComponent?.CurrentCrown();
            if (crown != null && crown.type == CrownComponent.Type.Fire)
            {
                entity.itemInventoryComponent.RemoveCrown();
            }
            else
            {
                entity.burnableComponent.Unaffect();
            }
            return;
        }
        
		base.AffectByEntity(otherEntity);
		
		if (entity.HasSkeleton() && freezesAnimation)
		{
			SetAnimationFrozen(true);
		
			MovementComponent movementComponent = entity.movementComponent;
			if (movementComponent != null)
			{
                // Queued operations are dropped, and only the one in progress is kept.
                movementComponent.ClearAllButCurrentOperation();

				// These values are saved so Unaffect can copy them back after the overwrite below.
				_originalMoveComponentAttributes = new MoveComponentAttributes
				{
					moveDurationInTicks = movementComponent.moveDurationInTicks,
					recoilDurationInTicks = movementComponent.recoilDurationInTicks,
					moveEaseFunction = movementComponent.moveEaseFunction,
					recoilEaseFunction = movementComponent.recoilEaseFunction,
				};
				
				movementComponent.moveDurationInTicks = movementComponent.recoilDurationInTicks = 6;
				movementComponent.recoilEaseFunction = movementComponent.moveEaseFunction = EaseFunction.ExpoOut; // eases don't matter when slow enough
			}
		}
	}

	private void SetAnimationFrozen(bool isFrozen)
	{
		_isAnimationFrozen = isFrozen;
		foreach (TrackEntry track in entity.skeletonAnimationComponent.IterateTracks())
		{
			if (track.TrackIndex == UNFROZEN_TRACK_INDEX)
			{
				continue;
			}

			// A time scale of 0 pauses a track; thawing sets it to 1 rather than to any earlier
			// scale.
			track.TimeScale = isFrozen ? 0 : 1;
		}
	}

	/// <summary>
	/// Unaffect entity, stops any particles playing and plays animations for being cleansed
	/// </summary>
	public override void Unaffect()
	{
		// The base runs first: it clears isAffected and the particles and plays the cleanse
		// animation before the tracks are resumed.
		base.Unaffect();

		if (_isAnimationFrozen)
		{
			SetAnimationFrozen(false);
		
			MovementComponent movementComponent = entity.movementComponent;
			if (movementComponent != null)
			{
				movementComponent.moveDurationInTicks = _originalMoveComponentAttributes.moveDurationInTicks;
				movementComponent.recoilDurationInTicks = _originalMoveComponentAttributes.recoilDurationInTicks;
				movementComponent.moveEaseFunction = _originalMoveComponentAttributes.moveEaseFunction;
				movementComponent.recoilEaseFunction = _originalMoveComponentAttributes.recoilEaseFunction;
			}
		}
	}
	
	/// <summary>
	/// Spawns an ice entity and destroys self 
	/// </summary>
	protected override void OnEffectFullyElapsed()
	{
		// Same replacement as the burn effect, with an ice entity.
		LevelEntity iceEntity = LevelEntityFactory.Instance.UnpoolEntity("ice", entity.environment);
		iceEntity.tileObject.startCoordinate = entity.NearestCoordinate();
		iceEntity.transform.position = entity.WorldCenter();
		entity.environment.AddLevelEntity(iceEntity);		
		entity.destroyComponent.DestroyByEntity(iceEntity);
	}

	TileObjectOptionConfig[] ITileObjectOptionConfigProvider.TileObjectOptions()
	{
		// Special objects offer no toggle.
		return entity.IsSpecialObject() ? null : new[] { new TileObjectOptionConfig("FreezeToggleOption", 80) };
	}

	private struct MoveComponentAttributes
	{
		public int moveDurationInTicks;
		public int recoilDurationInTicks;
		public EaseFunction moveEaseFunction;
		public EaseFunction recoilEaseFunction;
	}
}

public static class FreezableComponentExtensions
{
	public static bool IsAnimationFrozen(this LevelEntity self)
	{
		// This needs the effect active and freezesAnimation set; whether the entity has a skeleton
		// is not checked.
		return self.freezableComponent != null && self.freezableComponent.isAffected && self.freezableComponent.freezesAnimation;
	}
}
