/*
 * Builds tiles for tests, most of them a ground object under one named object. Every helper passes
 * its objects to TileWithObjects, which gives each object without an id a random one before the
 * tile is made.
 */
using System.Collections.Generic;
using BravoNo;

namespace KR2.Tests {
// Tiles for levels set up in code; every object gets a new id, as the builder's placed objects do.
public static class StubTileConstructor {
  public static Tile TileWithObject(Coordinate coordinate, string name) {
    return TileWithObjects(coordinate, new TileObject(name));
  }

  /// <summary>
  /// A null groundId gets a random id; a given one is kept, so links elsewhere in a test level can
  /// name this ground.
  /// </summary>
  public static Tile GroundTile(Coordinate coordinate, string groundId = null) {
    return TileWithObjects(coordinate, new TileObject("ground", groundId));
  }

  public static Tile GroundTileWithObject(Coordinate coordinate, string name) {
    return GroundTileWithObject(coordinate, new TileObject(name));
  }

  /// <summary>
  /// The ground comes first in the tile's object list, the other object second.
  /// </summary>
  public static Tile GroundTileWithObject(Coordinate coordinate, TileObject tileObject) {
    return TileWithObjects(coordinate, new TileObject("ground"), tileObject);
  }

  public static Tile RabbitTile(Coordinate coordinate) => GroundTileWithObject(coordinate, "rabbit");

  public static Tile WallTile(Coordinate coordinate) => GroundTileWithObject(coordinate, "wall_metal");

  public static Tile EndGoalTile(Coordinate coordinate) => GroundTileWithObject(coordinate, "cage_lock_metal");

  /// <summary>
  /// Objects that already have an id keep it; the params array is copied into a new list for the
  /// tile.
  /// </summary>
  private static Tile TileWithObjects(Coordinate coordinate, params TileObject[] tileObjects) {
    foreach (var tileObject in tileObjects) {
      if (tileObject.id == null) tileObject.AssignRandomId();
    }
    return new Tile(coordinate, new List<TileObject>(tileObjects));
  }
}
}
