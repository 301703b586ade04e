/*
 * Gives an entity grid pathfinding toward entityToFollow. PopulatePath asks a Pathfinder for nodes
 * from start to end. The Pathfinder is built in InitializePathfinder with this component as its
 * delegate and scores cells through CanWalkToCoordinate and CostForCoordinate. Subclasses act on
 * currentPath in ExecuteActionForPath and can change the cost rules and follow checks through the
 * virtual hooks. In debug builds each scored cell's cost can be shown as a text label.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using BravoNo;
using UnityEngine.Networking;

public class FollowComponent : EntityComponent, IPathfinderDelegate {
    /// <summary>
    /// Cost that marks a cell as impassable. CostForCoordinate returns it for unusable cells,
    /// IsPathBlocked tests against it and SpikesCostComponent reuses it.
    /// </summary>
    public const int BLOCKED_NODE_COST = 100;

    public bool displayCosts;

    [ReadOnly]
    public LevelEntity entityToFollow;
    [ReadOnly]
    public LevelEntity queuedEntityToFollow;
    [ReadOnly]
    public bool isFollowing;
    public FollowSensor followSensor;
    public AudioClip beginFollowSound;

    protected Pathfinder _pathfinder;
    /// <summary>
    /// Nodes from the path start at index 0 to the end; null means no path has been computed.
    /// </summary>
    protected List<PathfinderNode> currentPath;
    Dictionary<Coordinate, Text> _textByCoordinate;

    public virtual bool CanMoveToFollow {
        get { return true; }
    }

    public override void OnPool() {
        base.OnPool();
        currentPath = null;
        entityToFollow = null;
        queuedEntityToFollow = null;
        isFollowing = false;

        // Destroys the debug labels so they do not stay in the scene after pooling.
        if (_textByCoordinate != null) {
            foreach (Text textObject in _textByCoordinate.Values) {
                Destroy(textObject.gameObject);
            }
        }
    }

    /// <summary>
    /// Must run before PopulatePath. The pathfinder calls back into this component's delegate
    /// methods, which take the Pathfinder as their first argument.
    /// </summary>
    public void InitializePathfinder() {
        _pathfinder = new Pathfinder(this);
    }

    /// <summary>
    /// Allows AI only in an active round that has not ended in Win or UseHint, and only while the
    /// entity is not destroyed, not frozen and not in the middle of an operation.
    /// </summary>
    public bool ShouldUseAI() {
        return entity.environment.gameState.isRoundActive &&
            entity.environment.gameState.roundResult.endResult != RoundResult.EndResult.Win &&
            entity.environment.gameState.roundResult.endResult != RoundResult.EndResult.UseHint &&
            !entity.IsDestroyed() &&
            !entity.IsAnimationFrozen() &&
            entity.CurrentOperation() == null;
    }

    /// <summary>
    /// Requires a live target that counts as an enemy and whose collider currently touches the
    /// sensor's collider.
    /// </summary>
    public virtual bool ShouldFollow(LevelEntity otherEntity) {
        return
            otherEntity != null &&
            !otherEntity.IsDestroyed() &&
            entity.characterComponent != null &&
            entity.charmableComponent.IsEnemy(otherEntity) &&
            Physics2D.IsTouching(followSensor.colliderBox, otherEntity.collider2D);
    }

    public bool ShouldPopulatePath() {
        return
            entity.environment != null &&
            entity.environment.followSystem != null &&
            currentPath == null &&
            entityToFollow != null;
    }

    public void PopulatePath(Coordinate startCoordinate, Coordinate endCoordinate) {
        currentPath = _pathfinder.FindPath(startCoordinate, endCoordinate);
    }

    public void ClearPath() {
        currentPath = null;
    }

    /// <summary>
    /// The start sound plays only when the state changes from not following to following.
    /// </summary>
    public void StartFollowing() {
        if (!isFollowing && beginFollowSound != null) {
            entity.PlayOneOffSoundEffect(beginFollowSound);
        }
        isFollowing = true;
        DidBeginFollowing(entityToFollow);
    }

    protected virtual void DidBeginFollowing(LevelEntity otherEntity) {}

    public void StopFollowing() {
        isFollowing = false;
        currentPath = null;
        // The hook runs before entityToFollow is cleared so subclasses still receive the target.
        DidStopFollowing(entityToFollow);
        entityToFollow = null;
    }

    protected virtual void DidStopFollowing(LevelEntity otherEntity) {}

    public bool HasPath() {
        return currentPath != null && currentPath.Count > 0;
    }

    public Coordinate PathStartCoordinate() {
        return PathCoordinate(0);
    }

    public Coordinate PathCoordinate(int index) {
        // Returns null past the end: with a 2-node path, index 2 gives Count 2 < 3, so the result
        // is null.
        if (!HasPath() || currentPath.Count < index + 1) { return null; }
        return currentPath[index].coordinate;
    }

    public Coordinate PathEndCoordinate() {
        if (!HasPath()) { return null; }
        return currentPath[currentPath.Count - 1].coordinate;
    }

    public bool IsPathBlocked() {
        // Expects currentPath to be non-null. Paths of fewer than 3 nodes are never reported
        // blocked; otherwise any node whose gCost reaches 100 blocks the whole path.
        if (currentPath.Count >= 3) {
            foreach (var node in currentPath) {
                if (node.gCost >= BLOCKED_NODE_COST) {
                    return true;
                }
            }
        }

        return false;
    }

    public virtual void ExecuteActionForPath() {}

    public bool CanWalkToCoordinate(Pathfinder pathfinder, Coordinate coordinate) {
        Coordinate charCoordinate = entity.NearestCoordinate();
        // Doing 20 X 20 checks to prevent enemies from searching the entire board for the player
        int xDiff = Mathf.Abs(charCoordinate.x - coordinate.x);
        int yDiff = Mathf.Abs(charCoordinate.y - coordinate.y);
        return xDiff < 10 && yDiff < 10;
    }

    /// <summary>
    /// Sums the cost of every entity with a FollowCostComponent within 0.25 of the cell center.
    /// Returns BLOCKED_NODE_COST when no usable ground is there, or when the cell is adjacent and
    /// another mover will land on it. Otherwise adds the distance and backtrack penalties.
    /// </summary>
    public int CostForCoordinate(Pathfinder pathfinder, Coordinate coordinate) {
        Vector2 position = entity.environment.CenterForCoordinate(coordinate);
        var entitiesAtCoordinate = entity.environment.EntitiesWithinRadius<FollowCostComponent>(0.25f, position);
        LevelEntity groundEntity = entity.GroundEntityToCenterTo(false);
        int cost = 0;
        bool hasGround = false;
        foreach (var entityAtCoordinate in entitiesAtCoordinate) {
            // Counts as ground only if it is still or moving toward this cell, and is not the
            // ground the follower is currently centered on.
            if (entityAtCoordinate.IsGround()) {
                if (!entityAtCoordinate.IsMoving() || entityAtCoordinate.IsMovingTowards(position)) {
                    if (entityAtCoordinate != groundEntity) {
                        hasGround = true;
                    }
                }
            }

            cost += CostForEntity(entityAtCoordinate);
        }

        if (!hasGround || (IsAdjacent(coordinate) && IsOtherMoverProjectedCoordinate(coordinate))) {
            return BLOCKED_NODE_COST;
        }

        cost += CostForCoordinate(coordinate, position);

        DisplayCost(cost, coordinate);

        return cost;
    }

    protected virtual int CostForEntity(LevelEntity otherEntity) {
        return otherEntity.followCostComponent.CurrentCost();
    }

    bool IsAdjacent(Coordinate coordinate) {
        return entity.NearestCoordinate().IsAdjacent(coordinate);
    }

    /// <summary>
    /// For each other mover, uses its pending queued operation if it has one, or else its current
    /// operation, and checks whether that move is projected to land on the given coordinate.
    /// </summary>
    bool IsOtherMoverProjectedCoordinate(Coordinate coordinate) {
        List<LevelEntity> movementComponentEnabledEntities = entity.environment.MovementComponentEnabledEntities();
        foreach (LevelEntity levelEntity in movementComponentEnabledEntities) {
            if (levelEntity == entity) {
                continue;
            }

            MoveOperation op = levelEntity.movementComponent.pendingOperationForQueue;
            if (op == null) {
                op = levelEntity.movementComponent.CurrentOperation();
            }
            if (op != null) {
                MoveLanding moveLanding = entity.environment.moveLandingProjector.ProjectedLandingForMoveOperation(op);
                Coordinate projectedLandingCoordinate = moveLanding.position.LevelEnvironmentCoordinate();
                if (projectedLandingCoordinate == coordinate) {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// A cell farther from the target than this entity is now adds 10; if it also equals
    /// movementComponent.lastCoordinate, it adds 5 more, giving 15.
    /// </summary>
    protected virtual int CostForCoordinate(Coordinate coordinate, Vector2 position) {
        int cost = 0;
        float distanceBefore = entity.DistanceTo(entityToFollow);
        float distanceAfter = entityToFollow.DistanceTo(position);
        if (distanceAfter > distanceBefore) {
            cost += 10;
        }

        if (coordinate == entity.movementComponent.lastCoordinate) {
            cost += 5;
        }

        return cost;
    }

    void DisplayCost(int cost, Coordinate coordinate) {
        if (!displayCosts || !Debug.isDebugBuild) {
            return;
        }
        if (_textByCoordinate == null) {
            _textByCoordinate = new Dictionary<Coordinate, Text>();

            // On the first label the pruning coroutine starts; StopAllCoroutines also stops any
            // other coroutine running on this component.
            StopAllCoroutines();
            StartCoroutine(RemoveFarAwayLabels());
        }

        if (!_textByCoordinate.ContainsKey(coordinate)) {
            GameObject textObject = new GameObject("DebugText - " + coordinate.Description);
            Text text = textObject.AddComponent<Text>();
            text.transform.localScale = new Vector3(0.005f, 0.005f, 0.005f);

            textObject.transform.position = entity.environment.CenterForCoordinate(coordinate);
            textObject.transform.SetParent(entity.environment.levelCanvas.transform);
            Font font = (Font)Resources.GetBuiltinResource(typeof(Font), "Arial.ttf");
            text.font = font;
            text.material = font.material;
            text.fontSize = 60;
            text.alignment = TextAnchor.MiddleCenter;
            _textByCoordinate[coordinate] = text;
        }

        _textByCoordinate[coordinate].text = "" + cost;
    }

    System.Collections.IEnumerator RemoveFarAwayLabels() {
        while (_textByCoordinate != null) {
            yield return new WaitForSeconds(0.5f);

            // Every 0.5 s, labels more than 4 cells from this entity's nearest coordinate are
            // destroyed.
            Vector2 playerPosition = entity.NearestCoordinate().ToVector2();
            List<Coordinate> farAwayCoordinates = new List<Coordinate>();
            foreach (Coordinate coordinate in _textByCoordinate.Keys) {
                float distnaceFromPlayer = Vector2.Distance(playerPosition, coordinate.ToVector2());
                if (distnaceFromPlayer > 4) {
                    farAwayCoordinates.Add(coordinate);
                }
            }

            // Removal happens in a second loop because changing the dictionary while enumerating
            // its keys throws.
            foreach (Coordinate farAwayCoordinate in farAwayCoordinates) {
                Text text = _textByCoordinate[farAwayCoordinate];
                Destroy(text.gameObject);
                _textByCoordinate.Remove(farAwayCoordinate);
            }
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
