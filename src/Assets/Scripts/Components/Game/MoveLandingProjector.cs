/*
 * Works out where a moving entity will land for a move operation, as a position plus the ground
 * entity it lands on, or no entity when nothing is found. ProjectedLandingForMoveOperation reuses
 * a landing already stored on the operation, then tries ground linked to the entity's current
 * landing ground, then falls back to MoveLandingForEntity. MoveLandingForEntity tries ground at
 * the target spot, then moving ground that will reach it, then ground crossed on the way there.
 * Moving grounds are judged by where their positional movement puts them some ticks ahead, so a
 * found landing usually carries a future position rather than where the ground is now.
 */
using UnityEngine;
using BravoNo;

public class MoveLandingProjector : MonoBehaviour {

    public bool logMoves = false;

    private LevelEnvironment _environment;
    /// <summary>
    /// Resolved on first use from the same GameObject and cached; while none is attached the field
    /// stays null and every access retries the lookup.
    /// </summary>
    public LevelEnvironment environment {
        get {
            if (_environment == null) {
                _environment = GetComponent<LevelEnvironment>();
            }
            return _environment;
        }
    }

    void Log(LevelEntity entity, string message) {
        if (logMoves) {
            GameplayManager.TickLog(this, entity, message);
        }
    }

    // MARK: - Public -

    public MoveLanding ProjectedLandingForMoveOperation(MoveOperation moveOperation) {
        // A landing already projected on the operation wins, so repeated calls for the same
        // operation give the same answer without searching again.
        if (moveOperation.projectedLanding != null) {
            return moveOperation.projectedLanding;
        }

        var entity = moveOperation.entity;
        var ticks = moveOperation.tickDuration;

        var landingEntity = entity.CurrentLandingEntity();
        // The one-tile step is measured from the center of the ground the entity stands on when it
        // has one, and from the entity's own center only when it has none.
        var currentLandingPosition = landingEntity != null ? landingEntity.WorldCenter() : entity.WorldCenter();
        var desiredMovement = DesiredMovementForDirection(moveOperation.tileDirection);
        var projectedPosition = currentLandingPosition + desiredMovement;

        MoveLanding landing;

        // Linked ground is tried first, and a result counts only when it carries an entity;
        // otherwise the positional searches below run.
        landing = LinkedLandingForEntity(entity, moveOperation.tileDirection, ticks);
        if (landing != null && landing.entity != null) {
            return landing;
        }

        landing = MoveLandingForEntity(entity, projectedPosition, ticks);
        if (landing != null && landing.entity != null) {
            return landing;
        }

        // A landing without an entity is given projectedPosition, the one-tile step from the
        // current ground.
        if (landing == null) {
            landing = new MoveLanding(projectedPosition, null);
        }
        else if (landing.entity == null) {
            landing.position = projectedPosition;
        }

        return landing;
    }

    private Vector2 DesiredMovementForDirection(Direction direction) {
        return direction.ToVector2() * LevelEnvironment.TileSize;
    }

    /// <summary>
    /// Looks only among entities linked to the entity's current landing ground, and only when that
    /// ground has a positional movement component and at least one link; otherwise returns null.
    /// Targets are matched on start coordinates: the linked entity whose start coordinate is one
    /// step in the direction from the current ground's start coordinate.
    /// </summary>
    public MoveLanding LinkedLandingForEntity(LevelEntity entity, Direction direction, float ticksFromNow) {
        var landingEntity = entity.CurrentLandingEntity();
        if (landingEntity != null && landingEntity.positionalMovementComponent && landingEntity.HasLinkedEntity()) {
            var startCoordinate = landingEntity.tileObject.startCoordinate;
            var targetCoordinate = startCoordinate.CoordinateInDirection(direction);

            // Without a direction, stay on the current landing entity
            if (direction == Direction.None && !landingEntity.IsDestroyed()) {
                // Linked ground uses half of ticksFromNow as its look-ahead, e.g. 4 ticks for an
                // 8-tick operation.
                var position = FutureGroundPosition(landingEntity, entity, ticksFromNow / 2, true);
                var landingProj = new MoveLanding(position, landingEntity);
                Log(entity, "Found linked landing: " + landingProj.Description);
                return landingProj;
            }

            // The first undestroyed linked entity with the matching start coordinate is returned;
            // destroyed links are skipped.
            foreach (var linkedEntity in landingEntity.linkableComponent.LinkedEntities) {
                if (linkedEntity.tileObject.startCoordinate == targetCoordinate && !linkedEntity.IsDestroyed()) {
                    var position = FutureGroundPosition(linkedEntity, entity, ticksFromNow / 2, true);
                    var landingProj = new MoveLanding(position, linkedEntity);
                    Log(entity, "Found linked landing: " + landingProj.Description);
                    return landingProj;
                }
            }
        }

        Log(entity, "Did not find linked landing in direction: " + direction);
        return null;
    }

    /// <summary>
    /// Tries, in order, ground at the position, moving ground arriving near it, then ground on the
    /// segment from the entity; when none match it returns a landing at position with a null entity
    /// rather than null.
    /// </summary>
    public MoveLanding MoveLandingForEntity(LevelEntity entity, Vector2 position, float ticksFromNow = 0) {
        var moveLanding = StaticMoveLandingForEntity(entity, position);
        if (moveLanding != null) {
            Log(entity, "Found static ground landing: " + moveLanding.Description);
            return moveLanding;
        }

        moveLanding = MovingLandingWithProjection(entity, position, ticksFromNow);
        if (moveLanding != null) {
            Log(entity, "Found dynamic ground landing: " + moveLanding.Description);
            return moveLanding;
        }

        // Trace between current and projected position for potential missed landings
        if (entity.CurrentOperation() != null) {
            moveLanding = RayTraceLanding(entity, position, ticksFromNow);
            if (moveLanding != null) {
                Log(entity, "Found ray trace ground landing: " + moveLanding.Description);
                return moveLanding;
            }
        }

        Log(entity, "Did not find landing at position: " + position);
        return new MoveLanding(position, null);
    }

    // MARK: -

    private MoveLanding StaticMoveLandingForEntity(LevelEntity entity, Vector2 position) {
        // The landing sits at the found ground's center, except when that entity is not ground yet
        // but is itself running an operation; then it takes that operation's projected landing
        // position, which must be set.
        var landingEntity = StaticGroundEntityAtPosition(position, entity);
        if (landingEntity == null) {
            return null;
        }

        var moveLanding = new MoveLanding(landingEntity.WorldCenter(), landingEntity);
        if (!landingEntity.groundComponent.isGround && landingEntity.CurrentOperation() != null) {
            moveLanding.position = landingEntity.CurrentOperation().projectedLanding.position;
        }
        return moveLanding;
    }

    private LevelEntity StaticGroundEntityAtPosition(Vector2 position, LevelEntity ignoredEntity) {
        // Entities overlapping somewhat with that position
        var searchRadius = LevelEnvironment.TileSize / 5f;
        // Returns the first entity in the search order within a fifth of a tile of position that
        // is ground or will become ground, skipping ignoredEntity; whether it moves is not
        // checked.
        var entitiesToSearch = environment.EntitiesWithinRadius<GroundComponent>(searchRadius, position, null);
        foreach (var entity in entitiesToSearch) {
            var landingEntityGroundComponent = entity.groundComponent;
            if (entity == ignoredEntity || (!landingEntityGroundComponent.isGround && !landingEntityGroundComponent.WillBeGround())) {
                continue;
            }
            return entity;
        }

        return null;
    }

    private MoveLanding MovingLandingWithProjection(LevelEntity entity, Vector2 projectedPosition, float ticksFromNow) {
        // Entities overlapping somewhat with that projected position
        var size = new Vector2(LevelEnvironment.TileSize, LevelEnvironment.TileSize);
        // The rect is centered on the projected position and half a tile wide, e.g. with a tile
        // size of 16 it spans 8 by 8 starting at position minus (4, 4).
        var projRect = new Rect(projectedPosition - size / 4, size / 2);

        // Candidates come from 1.5 tiles around, wider than the rect, so ground that is away now
        // but arrives within ticksFromNow can still match on its future position.
        var searchRadius = LevelEnvironment.TileSize * 1.5f;
        var entitiesToSearch = environment.EntitiesWithinRadius<GroundComponent>(searchRadius, projectedPosition, null);
        foreach (var landingEntity in entitiesToSearch) {
            if (ShouldMoveLandingSearchIgnore(landingEntity, entity)) {
                continue;
            }
            var groundFuturePosition = FutureGroundPosition(landingEntity, entity, ticksFromNow, true);
            var landingEntityCenter = new Vector2(landingEntity.WorldCenter().x, landingEntity.WorldCenter().y);
            // Either the current center or the future position inside the rect is enough, but the
            // landing always uses the future position.
            if (projRect.Contains(landingEntityCenter) || projRect.Contains(groundFuturePosition)) {
                return new MoveLanding(groundFuturePosition, landingEntity);
            }
        }

        return null;
    }

    private bool ShouldMoveLandingSearchIgnore(LevelEntity entity, LevelEntity movingEntity) {
        // Skips the moving entity itself, entities that are neither ground nor becoming ground,
        // ones without positional movement, and the ground the entity is leaving.
        return (entity == movingEntity ||
                (!entity.groundComponent.isGround && !entity.groundComponent.WillBeGround()) ||
                !entity.HasPositionalMovement() ||
                entity == LandingEntityToIgnore(movingEntity));
    }

    private LevelEntity LandingEntityToIgnore(LevelEntity entity) {
        // While recoiling, the ground being left is the landing entity of the last Move operation
        // if there is one, else the ground from GroundEntityToCenterTo(false); otherwise it is the
        // current landing entity.
        if (entity.IsRecoiling()) {
            var recoilLasstOperation = entity.movementComponent.lastMoveOperation;
            if (recoilLasstOperation != null && recoilLasstOperation.type == MoveOperation.Type.Move && recoilLasstOperation.projectedLanding != null) {
                return recoilLasstOperation.projectedLanding.entity;
            }
            return entity.GroundEntityToCenterTo(false);
        }

        return entity.CurrentLandingEntity();
    }

    private Vector2 FutureGroundPosition(LevelEntity groundEntity, LevelEntity entity, float ticksFromNow, bool accountForSwitches) {
        int ticksAway;
        // The position is the ground's active position ticksFromNow ahead, as given by its
        // positional movement component.
        return groundEntity.positionalMovementComponent.ActivePositionInTicksFromNow(ticksFromNow, out ticksAway);
    }

    private MoveLanding RayTraceLanding(LevelEntity entity, Vector2 projectedPosition, float ticksFromNow) {
        var position = entity.WorldCenter();
        var projectedPoint = projectedPosition;
        // Only ground entities crossed by the straight segment from the entity's current center to
        // the projected point are considered, in the order the environment returns them.
        var entitiesBetween = environment.EntitiesWithinSegment<GroundComponent>(position, projectedPoint);
        foreach (var landingEntity in entitiesBetween) {
            if (ShouldMoveLandingSearchIgnore(landingEntity, entity)) {
                continue;
            }

            var groundFuturePosition = FutureGroundPosition(landingEntity, entity, ticksFromNow, true);
            var distance = Vector2.Distance(position, groundFuturePosition);
            // Ground whose future position lies more than two tiles from the entity's center is
            // passed over.
            if (distance > LevelEnvironment.TileSize * 2) {
                continue;
            }

            // Making sure we're not moving in opposite direction from when hitting the ground
            var landingEntityCenter = landingEntity.WorldCenter();
            // Counts as centered when the entity's center is within a tolerance of 4 of the
            // ground's center.
            var entityAlreadyCenteredOnLandingEntity = position.EqualsWithTolerance(landingEntityCenter, 4);
            var entityMovingDirection = DirectionExtensions.DirectionTowards(position, projectedPoint);
            var landingEntityMovingDirection = DirectionExtensions.DirectionTowards(landingEntityCenter, groundFuturePosition);
            // Ground the entity already sits on that is heading opposite to the entity's move is
            // skipped, e.g. an entity moving right off ground that is moving left.
            if (entityAlreadyCenteredOnLandingEntity && entityMovingDirection == landingEntityMovingDirection.Opposite()) {
                continue;
            }
            return new MoveLanding(groundFuturePosition, landingEntity);
        }
        return null;
    }
}
