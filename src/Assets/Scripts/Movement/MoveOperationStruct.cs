using BravoNo;

// A MoveOperation as sent over the network.
public struct MoveOperationStruct {
  /// <summary>
  /// Holds a MoveOperation's type, tile direction, easers and landings field by field.
  /// </summary>
  public MoveOperation.Type type;
  public Direction tileDirection;
  public EaserStruct positionEaser;
  public EaserStruct displayEaser;
  public EaserStruct scaleEaser;
  public MoveLandingStruct projectedLanding;
  public MoveLandingStruct currentLanding;
}
