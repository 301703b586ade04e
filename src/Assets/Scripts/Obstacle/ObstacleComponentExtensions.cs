/// <summary>
/// Reads an entity's obstacle kind, treating a missing obstacle component as None, and counts the
/// entity as an obstacle when that kind orders above None.
/// </summary>
public static class ObstacleComponentExtensions {
  public static ObstacleComponent.Type ObstacleType(this LevelEntity self) {
    return self.obstacleComponent == null ? ObstacleComponent.Type.None : self.obstacleComponent.type;
  }

  public static bool IsObstacleObject(this LevelEntity self) {
    return self.ObstacleType() > ObstacleComponent.Type.None;
  }
}
