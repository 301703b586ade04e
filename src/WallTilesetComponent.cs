/*
 * Names a wall sprite by the cardinal sides where the neighbor tile holds no matching wall it may
 * join. Two walls join only if each one's ground is either static or linked to the other's ground.
 * In a live level, the neighbor's tileset must also be in use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Events;
using BravoNo;

#pragma warning disable 0109
public class WallTilesetComponent : TilesetComponent {
    public WallTilesetComponent() {}
    #region Helpers
    protected override string DirectionsString(IEntityTracker tracker) {
        if (tracker == null) {
            // Without a tracker, all four sides count as open.
            return "nesw";
        }
        return ExposedDirectionsString(tracker);
    }
    protected string ExposedDirectionsString(IEntityTracker tracker) {
        Coordinate coordinate = entity.tileObject.startCoordinate;
        string String = string.Empty;
        // If this wall's own tile is not found, no sides are checked and the result is "c".
        if (tracker.TileAtCoordinate(coordinate) != null) {
            foreach (Direction direction in DirectionHelper.Enumerator()) {
                Coordinate neighborCoordinate = coordinate.CoordinateInDirection(direction);
                Tile neighborTile = tracker.TileAtCoordinate(neighborCoordinate);
                bool connects = ShouldConnectWithTile(neighborTile, tracker);
                if (!connects) {
                    String += direction.ToChar();
                }
            }
        }
        return String.IsEmpty() ? "c" : String;
    }
    protected override bool ShouldConnectWithTile(Tile tile, IEntityTracker tracker) {
        if (tile == null) {
            return false;
        }

        // get tile object of same type
        TileObject tileObject = entity.tileObject.ShallowCopy();
        TileObject otherTileObject = tile.ObjectSimilarTo(tileObject);
        if (otherTileObject == null) {
            return false;
        }

        // tile objects cannot connect if either has movement but they're not linked
        TileObject myGroundTileObject = tracker.TileAtCoordinate(entity.tileObject.startCoordinate).GroundObject();
        TileObject otherGroundTileObject = tile.GroundObject();
        List<string> myLinkedTileObjectIds = myGroundTileObject == null ? null : tracker.LinkedTileObjectIds(myGroundTileObject);
        bool linked = myLinkedTileObjectIds != null && otherGroundTileObject != null && myLinkedTileObjectIds.Contains(otherGroundTileObject.id);
        List<string> otherLinkedTileObjectIds = otherGroundTileObject == null ? null : tracker.LinkedTileObjectIds(otherGroundTileObject);
        bool otherLinked = otherLinkedTileObjectIds != null && myGroundTileObject != null && otherLinkedTileObjectIds.Contains(myGroundTileObject.id);
        // Moving ground blocks the join unless the link runs from that ground to the other; e.g. a
        // wall on moving ground joins a neighbor only when the neighbor's ground id is in its own
        // ground's linked list.
        if (myGroundTileObject != null && tracker.HasPositionalMovement(myGroundTileObject) && !linked ||
            (otherGroundTileObject != null && tracker.HasPositionalMovement(otherGroundTileObject) && !otherLinked)) {
            return false;
        }

        // Only a level tracker can look up the neighbor's entity; a neighbor whose tileset reports
        // it is not used breaks the join.
        if (tracker is ILevelEntityTracker) {
            ILevelEntityTracker levelTracker = tracker as ILevelEntityTracker;
            LevelEntity otherEntity = levelTracker.EntityWithObjectId(otherTileObject.id);
            if (otherEntity.tilesetComponent != null && !otherEntity.tilesetComponent.ShouldUseTileset()) {
                return false;
            }
        }

        return true;
    }
    #endregion
    #region UNetVersion
private void UNetVersion() {}
public override bool OnSerialize(UnityEngine.Networking.NetworkWriter writer, bool forceAll) {
return base.OnSerialize(writer, forceAll);
}
public override void OnDeserialize(UnityEngine.Networking.NetworkReader reader, bool initialState) {
base.OnDeserialize(reader, initialState);
}
    #endregion
}
