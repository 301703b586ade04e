
/// <summary>
/// Serializable pairing of a level entity with a numeric cap.
/// </summary>
[System.Serializable]
public class EntityLimit {
	public LevelEntity entity;

	public int limit;
}
