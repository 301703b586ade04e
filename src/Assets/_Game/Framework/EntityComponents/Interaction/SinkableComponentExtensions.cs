/// <summary>
/// Reports whether the entity has a sinkable component attached.
/// </summary>
public static class SinkableComponentExtensions
{
	#region Is

	public static bool IsSinkable(this LevelEntity self)
	{
		return self.sinkableComponent != null;
	}

	#endregion
}
