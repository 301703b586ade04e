/*
 * Follows a target by moving one step along the path whenever it stands still on the path's first
 * cell. When the path is short or its next step is costly, it only turns to face the target.
 * Movement is withheld while a charm affects, or will affect, the entity.
 */
using UnityEngine;
using UnityEngine.Networking;
using BravoNo;

public class ReaperFollowComponent : FollowComponent {
    public override bool CanMoveToFollow {
        get { return entity.charmableComponent == null || !(entity.charmableComponent.isAffected || entity.charmableComponent.WillBeAffected); }
    }

    public override void ExecuteActionForPath() {
        // For example, a 3-node path whose second node has gCost 60 only turns the entity, while
        // with gCost 20 the entity may step toward node 1.
        if (currentPath.Count <= 2 || currentPath[1].gCost > 50) {
            if (!entity.movementComponent.HasQueuedOperationOfType(MoveOperation.Type.Rotate)) {
                Direction directionTowardsPlayer = entity.DirectionTowards(entityToFollow);
                if (directionTowardsPlayer != entity.movementComponent.direction) {
                    entity.RotateMove(directionTowardsPlayer);
                }
            }
        }
        else if (!entity.IsMoving() && entity.NearestCoordinate() == currentPath[0].coordinate && CanMoveToFollow) {
            Coordinate nextCoordinate = currentPath[1].coordinate;
            Direction direction = currentPath[0].coordinate.DirectionTowards(nextCoordinate);

            entity.DefaultMoveByEntity(direction, entity);
        }
    }

    void UNetVersion() {} // Disable warning

    #region Serialize/deserialize

    public override bool OnSerialize(NetworkWriter writer, bool forceAll) {
        bool wroteSomething = false;
        wroteSomething |= base.OnSerialize(writer, forceAll);

        return wroteSomething;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState) {
        base.OnDeserialize(reader, initialState);
    }

    #endregion
}
