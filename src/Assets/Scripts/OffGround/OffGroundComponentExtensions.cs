/// <summary>
/// Reads an entity's off-ground kind, treating a missing component as None, and counts the entity
/// as off-ground when that kind orders above None.
/// </summary>
public static class OffGroundComponentExtensions {
  public static OffGroundComponent.Type OffGroundType(this LevelEntity self) {
    return self.offGroundComponent == null ? OffGroundComponent.Type.None : self.offGroundComponent.type;
  }

  public static bool IsOffGroundObject(this LevelEntity self) {
    return self.OffGroundType() > OffGroundComponent.Type.None;
  }
}
