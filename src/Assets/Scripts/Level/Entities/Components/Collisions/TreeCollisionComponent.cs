/*
 * Plays a directional sway animation on the tree when it reverses another entity's movement,
 * skipping snow-themed levels. The _isSwaying flag ignores further hits until the animation's
 * completion callback clears it and returns the tree to idle.
 */
using BravoNo;
using UnityEngine;

[ExecuteInEditMode]
public class TreeCollisionComponent : CollisionComponent
{
    private bool _isSwaying;

    public override void OnPool()
    {
        base.OnPool();

        // Reset here so a tree pooled mid-sway can sway again once reused.
        _isSwaying = false;
    }

    public override void WillCauseMovementReversal(LevelEntity otherEntity)
    {
        base.WillCauseMovementReversal(otherEntity);

        if (LevelEntityFactory.Instance.theme == Level.Theme.Snow || _isSwaying)
            return;

        var swayDirection = otherEntity.DirectionTowards(entity);
        if (swayDirection != Direction.None)
            PlayRecoilAnimation(swayDirection);
    }

    private void PlayRecoilAnimation(Direction direction)
    {
        _isSwaying = true;

        var animationName = "recoil_" + direction.ToStringLower();
        entity.SetAnimation(Constants.AnimationTrack.Primary, animationName, () =>
        {
            _isSwaying = false;
            entity.skeletonAnimationComponent.PlayIdleAnimation();
        });
    }
}
