/*
 * Plays the Spine clip for a move operation: a base name chosen by operation type, then an
 * underscore and the lowercase direction. It also updates the directional skeleton, and for a
 * directed recoil the facing of the MovementComponent passed in, to that direction.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using BravoNo;
using Spine;

public class MoveAnimationComponent : EntityComponent {

    public string idleAnimationName = "idle";
    public string moveAnimationName = "run";
    public string recoilAnimationName = "stun";
    public string attackAnimationName = "attack";

    Dictionary<MoveOperation.Type, String> _animationNameByMoveOperationType;
    Dictionary<MoveOperation.Type, String> animationNameByMoveOperationType {
        get {
            // Built once on first use, so names changed after that are not seen.
            if (_animationNameByMoveOperationType == null) {
                _animationNameByMoveOperationType = new Dictionary<MoveOperation.Type, String> {
                    {MoveOperation.Type.Move, moveAnimationName},
                    {MoveOperation.Type.Recoil, recoilAnimationName},
                    {MoveOperation.Type.Rotate, idleAnimationName},
                    {MoveOperation.Type.Attack, attackAnimationName},
                };
            }
            return _animationNameByMoveOperationType;
        }
    }

    public TrackEntry PlayAnimation(MovementComponent movementComponent, MoveOperation moveOperation) {
        // Only Move, Recoil, Rotate and Attack are keys; any other type, such as Slip, throws
        // KeyNotFoundException.
        String baseName = animationNameByMoveOperationType[moveOperation.type];
        // An empty name turns animation off for that type, and the caller gets null instead of a
        // track entry.
        if (baseName.IsEmpty()) {
            return null;
        }
        var direction = moveOperation.tileDirection == Direction.None ? movementComponent.direction : moveOperation.tileDirection;
        // A recoil with a tile direction faces the opposite way, and that facing is written back
        // to the movement component.
        if (moveOperation.type == MoveOperation.Type.Recoil && moveOperation.tileDirection != Direction.None) {
            direction = direction.Opposite();
            movementComponent.direction = direction;
        }
        if (entity.directionalSkeletonComponent != null) {
            entity.directionalSkeletonComponent.SetSkeletonForDirection(direction);
        }
        // For example, base "run" with a direction that prints as north gives "run_north".
        var animationName = baseName + "_" + direction.ToStringLower();
        // Only Rotate passes true as the extra SetAnimation argument.
        if (moveOperation.type == MoveOperation.Type.Rotate) {
            return entity.SetAnimation(Constants.AnimationTrack.Primary, animationName, true);
        } else {
            return entity.SetAnimation(Constants.AnimationTrack.Primary, animationName);
        }
    }

#region Networking

    private void UNetVersion() {
    }

    public override bool OnSerialize(NetworkWriter writer, bool forceAll) {
        bool wroteSyncVar = false;

        bool baseResult = base.OnSerialize(writer, forceAll);
        wroteSyncVar |= baseResult;

        return wroteSyncVar;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState) {
        base.OnDeserialize(reader, initialState);
    }

#endregion

}
