/*
 * Static helpers that keep links consistent when tiles change. UnlinkFromSwitchesOperations
 * builds, but does not run, undoable operations that strip given ids from switch links.
 * RestoreLinks relinks ground objects found in a set of tiles, using a saved map of linked ground
 * groups.
 */
using System.Collections.Generic;
using UnityEngine;
using BravoNo;
using System.Linq;

public static class LinkHelper
{
    /// <summary>
    /// Only switches whose links share an id with tileObjectIds get an operation. For example, a
    /// switch linked to a, b and c, given ids b and x, yields after a, c and before a, b, c. An
    /// empty id list yields no operations.
    /// </summary>
    public static List<IUndoableOperation> UnlinkFromSwitchesOperations(LevelEnvironment environment, List<string> tileObjectIds)
    {
        var operations = new List<IUndoableOperation>();
        var unlinkIds = new HashSet<string>(tileObjectIds);
        foreach (var switchEntity in environment.EntityEnumerator<SwitchComponent>())
        {
            if (switchEntity.tileObject.linkedObjectIds != null)
            {
                var linkIds = new HashSet<string>(switchEntity.tileObject.linkedObjectIds);
                if (linkIds.Overlaps(unlinkIds))
                {
                    var afterIds = linkIds.Except(tileObjectIds).ToList();
                    var beforeIds = linkIds.ToList();
                    operations.Add(new SetLinkedObjectIdsOperation(switchEntity.tileObject, afterIds, beforeIds));
                }
            }
        }
        return operations;
    }

    /// <summary>
    /// For each saved group, grounds in the tiles are linked again with the group's positional
    /// movement. They link to a member outside the tiles that the level definition still holds, or
    /// else to each other.
    /// </summary>
    public static void RestoreLinks(List<Tile> tiles,
                                    LevelDefinition levelDefinition,
                                    Dictionary<string, LinkedGroundGroup> linkedGroundGroupById)
    {
        var allGroundIds = new List<string>();
        foreach (var tile in tiles)
        {
            foreach (var o in tile.objects)
            {
                if (o.IsGround)
                {
                    allGroundIds.Add(o.id);
                }
            }
        }
        // If the tiles contain no ground objects, nothing changes.
        if (!allGroundIds.IsEmpty())
        {
            // Set links on surviving grounds
            foreach (var linkedEntry in linkedGroundGroupById)
            {
                var groundIds = new HashSet<string>(linkedEntry.Value.groundObjectIds);
                var positionalMovement = linkedEntry.Value.positionalMovement;

                // existingIds holds the group members found in the tiles, and newGroundIds holds
                // the members that are not in them.
                var existingIds = groundIds.Intersect(allGroundIds).ToList();
                // Find one ground in the group that still exists and use it to link other ground objects that have been re-added
                var newGroundIds = groundIds.Except(allGroundIds).ToArray();
                string referenceGroundId = null;
                // The first such member that the level definition still holds becomes the
                // reference.
                foreach (var groundId in newGroundIds)
                {
                    if (levelDefinition.TileObjectWithId(groundId) != null)
                    {
                        referenceGroundId = groundId;
                        break;
                    }
                }
                // For example, a group g1, g2, g3 with g1 and g2 in the tiles and g3 still defined
                // links g1 and g2 to g3. If g3 is gone, g2 links to g1. With only g1 in the tiles,
                // nothing is linked.
                if (referenceGroundId != null)
                {
                    levelDefinition.LinkGroundIds(existingIds, referenceGroundId, positionalMovement);
                }
                else if (existingIds.Count > 1)
                {
                    // The whole link group is new so just link them together
                    var linkToIds = existingIds.GetRange(1, existingIds.Count - 1);
                    // The first id in intersection order is the anchor, and the rest link to it.
                    levelDefinition.LinkGroundIds(linkToIds, existingIds[0], positionalMovement);
                }
            }
        }
    }
}
