/// <summary>
/// An entity without a FlatnessComponent counts as not flat.
/// </summary>
public static class FlatnessComponentExtensions {

	public static bool IsFlat(this LevelEntity self) {
		return self.flatnessComponent != null && self.flatnessComponent.isFlat;
	}
}
