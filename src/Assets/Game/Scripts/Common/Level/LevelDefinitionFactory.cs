/*
 * Builds a starter level of three ground tiles in a vertical line at the grid centre, holding
 * "rabbit", "key_cage_lock_metal" and "cage_lock_metal". For a 5x5 grid the tiles sit at (2,1),
 * (2,2) and (2,3). Reference data is applied before the level is returned.
 */
using System.Collections.Generic;

using Newtonsoft.Json;

using BravoNo;

public static class LevelDefinitionFactory
{
	public static LevelDefinition TemplateLevelDefinition(Coordinate gridSize)
	{
		LevelDefinition level = new LevelDefinition(gridSize);
		
		Coordinate c = new Coordinate(gridSize.x / 2, gridSize.y / 2);
		Coordinate next = c + new Coordinate(0, -1);

		var objs1 = new List<TileObject>() { new TileObject("ground"), new TileObject("rabbit") };
		var t1 = new Tile(next, objs1);

		var objs2 = new List<TileObject>() { new TileObject("ground"), new TileObject("key_cage_lock_metal") };
		var t2 = new Tile(c, objs2);

		Coordinate next2 = c + new Coordinate(0, 1);
		var objs3 = new List<TileObject>() { new TileObject("ground"), new TileObject("cage_lock_metal") };
		var t3 = new Tile(next2, objs3);

		level.tiles = new List<Tile>() { t1, t2, t3 };
		
		level.PopulateReferenceData();

		return level;
	}
}
