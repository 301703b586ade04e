using System.Collections.Generic;
using BravoNo;

// What tilesets need to know about a level: its tiles, links and movements (a LevelDefinition, or a running level).
public interface IEntityTracker
{
	Tile TileAtCoordinate(Coordinate coordinate);

	bool HasPositionalMovement(TileObject tileObject);

	List<string> LinkedTileObjectIds(TileObject tileObject);
}
