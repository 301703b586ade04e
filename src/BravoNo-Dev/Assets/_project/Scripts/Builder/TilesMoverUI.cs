/*
 * Shows the rectangle of cells being selected or moved on the level canvas. Until
 * selectionComplete is set, Update tracks the touch as the end corner and resizes the rectangle
 * whenever that corner changes cell. Min and Max give the selected cells from the start and end
 * corners, while AnchorCoordinate reads the rectangle's current position, which TilesMover shifts
 * during a move.
 */
using BravoNo;
using UnityEngine;

public class TilesMoverUI : MonoBehaviour
{
    // Set by TilesMover
    public BuilderManager builderManager;
    public Coordinate startCoordinate;
    public Coordinate endCoordinate;
    public bool selectionComplete;

    // Component lookup cache
    RectTransform _rectTransform;
    Canvas _canvas;
    /// <summary>
    /// The end corner last drawn; resizing happens only when the touch moves to a different cell.
    /// </summary>
    Coordinate _lastEndCoordinate;

    // Accessors

    public RectTransform rectTransform
    {
        get
        {
            if (_rectTransform == null)
            {
                _rectTransform = GetComponent<RectTransform>();
            }
            return _rectTransform;
        }
    }

    public Canvas canvas
    {
        get
        {
            if (_canvas == null)
            {
                _canvas = GetComponentInParent<Canvas>();
            }
            return _canvas;
        }
    }

    // Lifecycle

    void Start()
    {
        // Draws the initial single-cell rectangle before any touch movement.
        _lastEndCoordinate = endCoordinate;
        UpdatePositionAndSize();
    }

    void Update()
    {
        if (!selectionComplete)
        {
            var position = builderManager.builderControls.TouchPosition();
            endCoordinate = builderManager.environment.CoordinateForScreenPosition(position);
            builderManager.levelDefinition.ClampCoordinateInGrid(endCoordinate);
            if (endCoordinate != _lastEndCoordinate)
            {
                UpdatePositionAndSize();
                _lastEndCoordinate = endCoordinate;
            }
        }
    }

    // Public

    private void UpdatePositionAndSize()
    {
        var minCoordinate = MinCoordinate();
        // The rectangle's bottom-left is placed at the bottom-left of the lowest cell, converted
        // from world units to canvas units.
        Vector2 position = builderManager.environment.BottomLeftForCoordinate(minCoordinate) *
            canvas.referencePixelsPerUnit;
        rectTransform.anchoredPosition = position;

        // Both corners are inclusive, so one cell is added to the span on each axis: start (2,5)
        // and end (4,3) give min (2,3), max (4,5) and a 3×3 cell rectangle.
        var gridSize = MaxCoordinate() - minCoordinate;
        rectTransform.sizeDelta =
            (Vector2.one + gridSize.ToVector2()) * canvas.referencePixelsPerUnit;
    }

    public Coordinate MinCoordinate()
    {
        // Taking the minimum and maximum per axis lets the selection be dragged in any direction
        // from the start cell.
        int x = Mathf.Min(startCoordinate.x, endCoordinate.x);
        int y = Mathf.Min(startCoordinate.y, endCoordinate.y);
        return new Coordinate(x, y);
    }

    public Coordinate MaxCoordinate()
    {
        int x = Mathf.Max(startCoordinate.x, endCoordinate.x);
        int y = Mathf.Max(startCoordinate.y, endCoordinate.y);
        return new Coordinate(x, y);
    }

    public Coordinate AnchorCoordinate()
    {
        // Divides by the same units-per-cell factor used when positioning, which turns the canvas
        // position back into a level coordinate.
        Vector2 anchoredPosition = rectTransform.anchoredPosition /
            canvas.referencePixelsPerUnit;
        return anchoredPosition.LevelEnvironmentCoordinate();
    }

    public bool ContainsCoordinate(Coordinate coordinate)
    {
        // Tests against the rectangle at its current anchor and not at the original selection, so
        // during a move it answers for the moved cells: anchor (5,5) with a span of (2,2) contains
        // x and y from 5 to 7 inclusive.
        Coordinate anchorCoordinate = AnchorCoordinate();
        Coordinate gridSize = MaxCoordinate() - MinCoordinate();
        Coordinate endCoordinate = gridSize + anchorCoordinate;
        return coordinate.x >= anchorCoordinate.x &&
            coordinate.x <= endCoordinate.x &&
            coordinate.y >= anchorCoordinate.y &&
            coordinate.y <= endCoordinate.y;
    }
}
