using BravoNo;

// An entity tracker whose objects are spawned as entities.
public interface ILevelEntityTracker : IEntityTracker
{
	LevelEntity EntityWithObjectId(string objectId);

	LevelEntity GroundEntityAtStartCoordinate(Coordinate coordinate);
}
