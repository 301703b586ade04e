/*
 * Converts world positions to tile grid coordinates by dividing by LevelEnvironment.TileSize and
 * flooring.
 */
using UnityEngine;
using BravoNo;

public static class LevelEnvironmentManagerExtensions {

    public static Coordinate NearestCoordinate(this LevelEntity self) {
        // An entity with no environment has no coordinate and yields null.
        if(self.environment == null) return null;
        return LevelEnvironmentCoordinate(self.WorldCenter());
    }

    public static Coordinate LevelEnvironmentCoordinate(this Vector2 self) {
        // Floor keeps negative positions in the correct tile, e.g. -0.5 with a size of 1 gives -1,
        // not 0.
        int x = (int)Mathf.Floor(self.x / LevelEnvironment.TileSize);
        int y = (int)Mathf.Floor(self.y / LevelEnvironment.TileSize);
        return new Coordinate(x, y);
    }

    public static Coordinate LevelEnvironmentCoordinate(this Vector3 self) {
        return LevelEnvironmentCoordinate((Vector2)self);
    }

}
