/*
 * A single queued movement step for a level entity. It holds the step's kind, its tile direction,
 * easers for position, display offset and scale, the queueing flags, and where the step is
 * projected to land. It can be built directly, or rebuilt from a MoveOperationStruct with ToStruct
 * as the reverse; rebuilding resolves the landing entity by object id through the environment.
 * Expected end position, offset and scale are read from the landing entity's ground component when
 * there is one, otherwise from fixed defaults. StateHash and StateDescription report the type, the
 * direction and the position easer's progress.
 */
using BravoNo;
using UnityEngine;

public class MoveOperation : IStateHashable {
  public enum Type : short {
    None,
    Move,
    Recoil,
    Stuck,
    Rotate,
    Attack,
    Slip,
  }

  /// <summary>
  /// These are bit flags (1, 2, 4) combined in queueTenancyOptions and tested with bitwise AND, so
  /// a value of 3 is both rushable and cancelable.
  /// </summary>
  public enum QueueTenancyOption {
    CanBeRushed = 1 << 0,
    CanBeCancelled = 1 << 1,
    AutoQueueNextMove = 1 << 2,
  }

  /// <summary>
  /// Unlike the tenancy flags, this holds a single choice, and the Should... methods compare it for
  /// equality.
  /// </summary>
  public enum AddToQueueBehaviour {
    None,
    RushCurrent,
    CancelAll,
    ReplaceNext,
  }

  public LevelEntity entity;
  public Type type;
  public Direction tileDirection;
  public int tickDuration;

  // External Easing
  public VectorEaser positionEaser;

  // Internal Easing
  public VectorEaser displayEaser;
  public FloatEaser scaleEaser;

  // Queueing
  public QueueTenancyOption queueTenancyOptions;
  public AddToQueueBehaviour addToQueueBehaviour;

  public LevelEntity mover;
  public MoveLanding fromLanding;
  public MoveLanding projectedLanding;

  public MoveOperation(LevelEntity entity, Type type, Direction direction) {
    this.entity = entity;
    this.type = type;
    this.tileDirection = direction;
  }

  /// <summary>
  /// Copies each easer into a new instance and looks up the landing entity by tileObjectId in this
  /// entity's environment; mover, fromLanding and the queue settings are left at their defaults.
  /// </summary>
  public MoveOperation(LevelEntity entity, MoveOperationStruct moveOperationStruct) {
    this.entity = entity;
    this.type = moveOperationStruct.type;
    this.tileDirection = moveOperationStruct.tileDirection;
    this.positionEaser = new VectorEaser(moveOperationStruct.positionEaser);
    this.displayEaser = new VectorEaser(moveOperationStruct.displayEaser);
    this.scaleEaser = new FloatEaser(moveOperationStruct.scaleEaser);

    var projectedEntity = entity.environment.EntityWithObjectId(
        moveOperationStruct.projectedLanding.tileObjectId);
    this.projectedLanding = new MoveLanding(
        moveOperationStruct.projectedLanding.position,
        projectedEntity);
  }

  public bool hasBegun {
    get;
    private set;
  }

  public void Begin() {
    this.hasBegun = true;
  }

  /// <summary>
  /// Reads like "Move - Up (3/10)" before bracketing, with the progress part only when a position
  /// easer exists.
  /// </summary>
  public string Description {
    get {
      string result = this.type + " - " + this.tileDirection;
      if (this.positionEaser != null) {
        result += " (" + this.positionEaser.elapsed + "/" + this.positionEaser.tickDuration + ")";
      }
      return result.Bracketed();
    }
  }

  /// <summary>
  /// Prefers the landing entity's current world center over the stored position, so the result
  /// follows that entity; projectedLanding must be non-null here.
  /// </summary>
  public Vector2 ExpectedEndPosition() {
    if (this.projectedLanding.entity != null) {
      return this.projectedLanding.entity.WorldCenter();
    } else {
      return this.projectedLanding.position;
    }
  }

  /// <summary>
  /// The offset is relative to the landing entity's ground, and is zero when the step lands on no
  /// entity.
  /// </summary>
  public Vector2 ExpectedDisplayEndPosition() {
    if (this.projectedLanding.entity != null) {
      return this.projectedLanding.entity.groundComponent.DesiredDisplayOffset(this.entity);
    }
    return Vector2.zero;
  }

  public float ExpectedDisplayEndScale() {
    if (this.projectedLanding.entity != null) {
      return this.projectedLanding.entity.groundComponent.DesiredDisplayScale(this.entity);
    }
    return 1;
  }

  /// <summary>
  /// Null-safe, unlike the expected-position methods: with no landing it falls back to the entity's
  /// current center.
  /// </summary>
  public Vector2 ProjectedLandingPosition() {
    return this.projectedLanding == null ? this.entity.WorldCenter() : this.projectedLanding.position;
  }

  /// <summary>
  /// True when there is no landing, when the landing has no entity, or when that entity is
  /// destroyed.
  /// </summary>
  public bool IsProjectedOffLand() {
    return this.projectedLanding == null ||
      this.projectedLanding.entity == null ||
      this.projectedLanding.entity.IsDestroyed();
  }

  public bool IsRushable() {
    return (this.queueTenancyOptions & QueueTenancyOption.CanBeRushed) != 0;
  }

  public bool IsCancelable() {
    return (this.queueTenancyOptions & QueueTenancyOption.CanBeCancelled) != 0;
  }

  public bool ShouldRushCurrentMove() {
    return this.addToQueueBehaviour == AddToQueueBehaviour.RushCurrent;
  }

  public bool ShouldCancelAllMoves() {
    return this.addToQueueBehaviour == AddToQueueBehaviour.CancelAll;
  }

  public bool ShouldReplaceNextOperation() {
    return this.addToQueueBehaviour == AddToQueueBehaviour.ReplaceNext;
  }

  /// <summary>
  /// XOR of type, direction and position easer progress; the display and scale easers and the
  /// landing do not affect the hash.
  /// </summary>
  public int StateHash() {
    int hash = this.type.GetHashCode() ^ this.tileDirection.GetHashCode();
    if (this.positionEaser != null) {
      hash ^= this.positionEaser.elapsed.GetHashCode() ^ this.positionEaser.tickDuration.GetHashCode();
    }
    return hash;
  }

  public string StateDescription() {
    return this.Description;
  }

  /// <summary>
  /// Calls ToStruct on all three easers and on the landing, so each must be set; entity, mover,
  /// fromLanding and the queue settings are not carried over.
  /// </summary>
  public MoveOperationStruct ToStruct() {
    return new MoveOperationStruct() {
      type = this.type,
      tileDirection = this.tileDirection,
      positionEaser = this.positionEaser.ToStruct(),
      displayEaser = this.displayEaser.ToStruct(),
      scaleEaser = this.scaleEaser.ToStruct(),
      projectedLanding = this.projectedLanding.ToStruct()
    };
  }
}
