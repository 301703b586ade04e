/// <summary>
/// Tags an entity with its obstacle kind; several values are pinned (Bomb = 4, Spikes = 12,
/// Projectile = 18 and others), so numbering skips values and the following members continue from
/// each pinned one.
/// </summary>
public class ObstacleComponent : EntityComponent {
  public enum Type {
    None,
    Saw,
    SawRotating,
    Bomb = 4,
    WallMetal,
    WallStone,
    Crate,
    Lock,
    Lever,
    Reaper,
    Spikes = 12,
    Plate,
    Projectile = 18,
    Tree = 22,
    Firepit = 24,
    Fire,
    Turret,
    Piston = 28,
    Paddle,
    Explosion = 32,
    Poison,
    Ice,
    River,
    KingKarat,
    Hole,
  };

  public Type type;
}
