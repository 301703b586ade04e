/*
 * Erases a set of whole tiles and restores them on Undo, together with their switch links and the
 * level's linked ground groups. InitializeState builds the switch-unlink operation once, from
 * every object id on the tiles, so Do and Undo share it. _originalLinkedGroundGroupById acts as
 * the link state to apply on the next Do or Undo: each call restores it and clears it when it is
 * set; otherwise the call captures the current state for the opposite call to restore.
 */
using System.Collections.Generic;
using System.Linq;
using BravoNo;
using UnityEngine;

public class EraseTilesOperation : BuilderOperation
{
    /// <summary>
    /// Holds a clone of the constructor's collection; Do and Undo clone each tile again before
    /// handing it to the placer.
    /// </summary>
    public ICollection<Tile> tiles;

    // State
    Dictionary<string, LinkedGroundGroup> _originalLinkedGroundGroupById;
    /// <summary>
    /// Each tile's coordinate plus its eight neighbours, filled once by InitializeState.
    /// </summary>
    List<Coordinate> _tilesetCoordinates;
    GroupedBuilderOperation _unlinkFromSwitchOperation;

    // Constructor

    public EraseTilesOperation(ICollection<Tile> tiles) : base(null)
    {
        this.tiles = tiles.Clone<ICollection<Tile>>();
    }

    /// <summary>
    /// Given a link snapshot, the first Do applies that snapshot instead of unlinking the erased
    /// ground ids.
    /// </summary>
    public EraseTilesOperation(ICollection<Tile> tiles,
        Dictionary<string, LinkedGroundGroup> originalLinkedGroundGroupById) : base(null)
    {
        this.tiles = tiles.Clone<ICollection<Tile>>();
        _originalLinkedGroundGroupById = originalLinkedGroundGroupById.Clone();
    }

    // UndoableOperation

    public override string Description => "Erase " + tiles.Count + " tiles";

    // BuilderOperation

    public override HashSet<Coordinate> AffectedCoordinates()
    {
        // A single tile at (2,2) yields the nine cells from (1,1) to (3,3); tiles next to each
        // other share neighbours, and the set removes the duplicates.
        var tilesetCoordinates = new HashSet<Coordinate>();
        foreach (Tile tile in tiles)
        {
            tilesetCoordinates.Add(tile.coordinate);
            tilesetCoordinates.UnionWith(tile.coordinate.AdjacentCoordinate8s());
        }
        return tilesetCoordinates;
    }

    // UndoableOperation

    public override void Do()
    {
        InitializeState();

        // Records whether a link state was already pending, either from the constructor or left by
        // the previous Undo, before the field is filled below.
        bool hasOriginalLinkedGroundGroupById = true;
        if (_originalLinkedGroundGroupById == null)
        {
            hasOriginalLinkedGroundGroupById = false;
            // This snapshot, taken before anything is erased, is what the following Undo restores.
            _originalLinkedGroundGroupById = builderManager.levelDefinition.linkedGroundGroupById
                .Clone();
        }

        var objectIds = new List<string>();
        foreach (Tile tile in tiles)
        {
            foreach (TileObject tileObject in tile.objects)
            {
                // Only ground objects are unlinked from ground groups; every object id, ground or
                // not, is unlinked from switches by the operation built in InitializeState.
                if (tileObject.IsGround)
                {
                    objectIds.Add(tileObject.id);
                }
            }

            var tileToErase = tile.Clone<Tile>();
            entityPlacer.Erase(tileToErase);
        }

        _unlinkFromSwitchOperation.Do();

        // With a pending state, the link groups are set to it and not computed by unlinking; the
        // field is then cleared so the next Undo captures the post-Do state.
        if (hasOriginalLinkedGroundGroupById)
        {
            builderManager.levelDefinition.RestoreLinkedGroundGroupById(
                _originalLinkedGroundGroupById);
            _originalLinkedGroundGroupById = null;
        }
        else
        {
            builderManager.levelDefinition.UnlinkGroundIds(objectIds);
        }

        base.Do();
    }

    public override void Undo()
    {
        InitializeState();

        // When nothing is pending, here after a Do that began from a supplied snapshot, the
        // current post-Do state is stored for the next Do and nothing is restored.
        bool hasOriginalLinkedGroundGroupById = true;
        if (_originalLinkedGroundGroupById == null)
        {
            hasOriginalLinkedGroundGroupById = false;
            _originalLinkedGroundGroupById = builderManager.levelDefinition.linkedGroundGroupById
                .Clone();
        }

        foreach (Tile tile in tiles)
        {
            var tileToPlace = tile.Clone<Tile>();
            entityPlacer.Place(tileToPlace);
        }

        // Switch links are put back after the tiles are placed again.
        _unlinkFromSwitchOperation.Undo();

        if (hasOriginalLinkedGroundGroupById)
        {
            builderManager.levelDefinition.RestoreLinkedGroundGroupById(
                _originalLinkedGroundGroupById);
            _originalLinkedGroundGroupById = null;
        }

        base.Undo();
    }

    // Helper

    private void InitializeState()
    {
        if (_tilesetCoordinates == null)
        {
            var coordinates = new HashSet<Coordinate>();
            foreach (Tile tile in tiles)
            {
                coordinates.Add(tile.coordinate);
                coordinates.UnionWith(tile.coordinate.AdjacentCoordinate8s());
            }
            _tilesetCoordinates = coordinates.ToList();
        }

        if (_unlinkFromSwitchOperation == null)
        {
            // Collects the ids of every object on every tile, not only ground objects, so switch
            // links to any erased object are removed.
            var objectIds = new List<string>();
            foreach (Tile tile in tiles)
            {
                foreach (TileObject tileObject in tile.objects)
                {
                    objectIds.Add(tileObject.id);
                }
            }

            var operations = LinkHelper.UnlinkFromSwitchesOperations(
                builderManager.environment, objectIds);
            _unlinkFromSwitchOperation = new GroupedBuilderOperation(operations);
        }
    }
}
