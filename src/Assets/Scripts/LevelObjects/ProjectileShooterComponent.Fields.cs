using UnityEngine;

public partial class ProjectileShooterComponent
{
	// Local position of a shot projectile's display
	public Vector2 projectileDisplayOffset;
}
