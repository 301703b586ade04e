/// <summary>
/// Checks whether an entity has a rotational movement component, and whether that component is
/// actively rotating rather than easing or stopped.
/// </summary>
public static class RotationalMovementComponentExtensions
{
	#region Has

	public static bool HasRotationalMovement(this LevelEntity self)
	{
		return self.rotationalMovementComponent != null;
	}

	public static bool HasActiveRotationalMovement(this LevelEntity self)
	{
		return self.HasRotationalMovement() && self.rotationalMovementComponent.isRotating;
	}

	#endregion
}
