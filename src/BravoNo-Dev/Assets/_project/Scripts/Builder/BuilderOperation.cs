/*
 * Base for level-editing operations: it keeps its own clone of a tile object, finds the scene's
 * BuilderManager once and shares it through a static cache, and reports which coordinates an
 * operation touches. Subclasses override Do and Undo. The coordinate-filtered Undo and the tileset
 * refresh both call AffectedCoordinates, so overriding that one method changes what both of them
 * use.
 */
using System.Collections.Generic;
using System.Linq;
using BravoNo;
using UnityEngine;

// Provide access to BuilderManager and clone TileObject.
public class BuilderOperation : UndoableOperation
{
    // Lookup cache
    private static BuilderManager _BuilderManager;

    protected TileObject _tileObject;

    // Constructor

    public BuilderOperation(TileObject tileObject)
    {
        if (tileObject != null)
        {
            // A null tile object leaves the field null, and AffectedCoordinates then reports an
            // empty set.
            _tileObject = tileObject.Clone();
        }
    }

    // Accessors

    public BuilderManager builderManager
    {
        get
        {
            if (_BuilderManager == null)
            {
                // The static cache is shared by every operation instance, and the scene search
                // runs only while it is still null.
                _BuilderManager = Object.FindObjectOfType<BuilderManager>();
            }
            return _BuilderManager;
        }
    }

    public EntityPlacer entityPlacer
    {
        get { return builderManager.entityPlacer; }
    }

    public TileObject tileObject
    {
        get { return _tileObject; }
    }

    public override void Do()
    {
    }

    public override void Undo()
    {
    }

    public virtual void Undo(IEnumerable<Coordinate> affectedCoordinates)
    {
        var coordinates = AffectedCoordinates();
        // Undoes only when every coordinate this operation touches is in the given set. Union
        // yields the given items first and then appends any that are missing, so it matches the
        // given sequence only if nothing was appended. For example, given (1,1),(2,1) with own
        // {(1,1)}, the union is (1,1),(2,1) and Undo runs; with own {(3,3)} the union adds (3,3),
        // so nothing happens.
        if (affectedCoordinates.SequenceEqual(coordinates) ||
            affectedCoordinates.Union(coordinates).SequenceEqual(affectedCoordinates))
        {
            Undo();
        }
    }

    public virtual HashSet<Coordinate> AffectedCoordinates()
    {
        return _tileObject == null ?
            new HashSet<Coordinate>() : new HashSet<Coordinate> { _tileObject.startCoordinate };
    }

    public void UpdateAffectedTilesetSprites()
    {
        var tilesetCoordinates = new HashSet<Coordinate>();
        var affectedCoordinates = AffectedCoordinates();
        foreach (Coordinate coordinate in affectedCoordinates)
        {
            tilesetCoordinates.Add(coordinate);
            // Each affected cell and its eight surrounding cells are collected, so the tileset
            // update covers the cells around the change as well.
            tilesetCoordinates.UnionWith(coordinate.AdjacentCoordinate8s());
        }
        builderManager.environment.tilesetSystem.UpdateTilesetsAtCoordinates(tilesetCoordinates);
    }
}
