/*
 * Lets the builder stretch one level entity over a rectangle of cells by dragging corner handles
 * found among this object's children. Start creates the object manager and wires up the draggers.
 * Each drag callback moves the other corners to keep a rectangle, works out the covered cells from
 * the south-west and north-east handles and, only when that set changed, updates dimming,
 * movement-line highlights and the stretched coordinates. CommitUpdates passes the result on to
 * the object manager.
 */
using System.Collections.Generic;
using System.Linq;
using BravoNo;
using UnityEngine;

public class TileStretcherUI : MonoBehaviour, ITileStretcherDraggerDelegate
{
    // State
    [ReadOnly] public LevelEntity entity;

    BuilderManager _builderManager;
    TileStretcherDragger _swDragger;
    TileStretcherDragger _neDragger;
    TileStretcherObjectManager _objectManager;
    /// <summary>
    /// The covered set from the previous drag callback; it avoids refreshing the level when a drag
    /// stays inside the same cells.
    /// </summary>
    HashSet<Coordinate> _lastCoveredCoordinates;
    /// <summary>
    /// Fixed at four slots, so at most four child draggers fit; a fifth would throw when it is
    /// stored.
    /// </summary>
    TileStretcherDragger[] _draggers = new TileStretcherDragger[4];

    public BuilderManager builderManager
    {
        get
        {
            if (_builderManager == null)
            {
                _builderManager = Object.FindObjectOfType<BuilderManager>();
            }
            return _builderManager;
        }
    }

    // Lifecycle

    void Start()
    {
        _objectManager = new TileStretcherObjectManager(entity.tileObject, builderManager);
        InitializeDraggers();
    }

    // Lifecycle helpers

    private void InitializeDraggers()
    {
        // Each dragger is limited to the grid size as its maximum position.
        var maxPosition = builderManager.levelDefinition.gridSize.ToVector2();
        int i = 0;
        foreach (Transform childTransform in transform)
        {
            var dragger = childTransform.GetComponent<TileStretcherDragger>();
            if (dragger != null)
            {
                dragger.maxPosition = maxPosition;
                dragger.draggerDelegate = this;
                // Only the south-west and north-east handles are kept by name, because they alone
                // define the covered rectangle.
                if (dragger.corner == Direction8.SouthWest)
                {
                    _swDragger = dragger;
                }
                else if (dragger.corner == Direction8.NorthEast)
                {
                    _neDragger = dragger;
                }
                _draggers[i] = dragger;
                i++;
            }
        }
    }

    // TileStretcherDraggerDelegate

    void ITileStretcherDraggerDelegate.DraggerDidMoveDrag(TileStretcherDragger dragger,
        Vector2 position)
    {
        MoveDraggersToFollowDragger(dragger);

        var coveredCoordinates = CoveredCoordinates();
        // Null on the first callback, which therefore always refreshes.
        if (_lastCoveredCoordinates == null ||
            !_lastCoveredCoordinates.SetEquals(coveredCoordinates))
        {
            // The entity's own start cell stays undimmed even though CoveredCoordinates leaves it
            // out.
            builderManager.DimCoordinatesExcept(
                coveredCoordinates.Union(new [] { entity.tileObject.startCoordinate }));
            builderManager.SetPositionalMovementLinesHighlighted(
                entity.tileObject.startCoordinate, false);
            builderManager.SetPositionalMovementLineHighlighted(entity, true);
            _objectManager.UpdateStretchedCoordinates(coveredCoordinates);
        }
        _lastCoveredCoordinates = coveredCoordinates;
    }

    // TileStretcherDraggerDelegate helpers

    private HashSet<Coordinate> CoveredCoordinates()
    {
        HashSet<Coordinate> coordinates = new HashSet<Coordinate>();
        LevelEnvironment environment = entity.environment;
        // Positions are rounded to whole units before conversion, so a handle snaps to the nearest
        // cell boundary.
        Coordinate lowerLeftCorner =
            _swDragger.transform.position.Round(0).LevelEnvironmentCoordinate();
        Coordinate upperRightCorner =
            _neDragger.transform.position.Round(0).LevelEnvironmentCoordinate();
        // The upper bounds are exclusive: corners (2,3) and (5,4) cover x 2, 3 and 4 at y 3, which
        // gives three cells before the start cell is removed. If the north-east corner is not
        // beyond the south-west one on both axes, the set is empty.
        for (int x = lowerLeftCorner.x; x < upperRightCorner.x; x++)
        {
            for (int y = lowerLeftCorner.y; y < upperRightCorner.y; y++)
            {
                Coordinate coordinate = new Coordinate(x, y);
                // The start cell is excluded because the entity itself already occupies it.
                if (coordinate != entity.tileObject.startCoordinate)
                {
                    coordinates.Add(coordinate);
                }
            }
        }
        return coordinates;
    }

    private void MoveDraggersToFollowDragger(TileStretcherDragger dragger)
    {
        Vector2 draggerDirection = dragger.corner.ToVector2();
        foreach (TileStretcherDragger otherDragger in _draggers)
        {
            if (otherDragger == dragger)
            {
                continue;
            }

            Vector2 otherDraggerDirection = otherDragger.corner.ToVector2();
            // A corner whose direction vector has the same x component is on the same east or west
            // side, so it takes the dragged handle's x. Otherwise, a corner with the same y
            // component takes its y, and the diagonally opposite corner stays where it is.
            if (Mathf.Abs(draggerDirection.x - otherDraggerDirection.x) < float.Epsilon)
            {
                otherDragger.transform.position = otherDragger.transform.position
                    .With(x: dragger.transform.position.x);
            }
            else if (Mathf.Abs(draggerDirection.y - otherDraggerDirection.y) < float.Epsilon)
            {
                otherDragger.transform.position = otherDragger.transform.position
                    .With(y: dragger.transform.position.y);
            }
        }
    }

    // Public

    public void CommitUpdates()
    {
        // Guards calls made before Start has created the object manager.
        if (_objectManager != null)
        {
            _objectManager.CommitUpdates();
        }
    }
}
