/*
 * Edits a positional movement path through PositionalMovementUI. During a left drag, the speed dot
 * follows each valid touched cell and the last one is remembered; drag end commits it with
 * UpdatePositionalMovement and clears it. A left click on a cell of the current path opens the
 * speed editor; on another valid cell it updates the movement, and elsewhere it ends the
 * positional movement editor.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using BravoNo;

public class PositionalMovementInputListener : EnvironmentInputListener
{
    private PositionalMovementUI _positionalMovementUI;
    public PositionalMovementUI positionalMovementUI
    {
        get
        {
            if (_positionalMovementUI == null) _positionalMovementUI = FindObjectOfType<PositionalMovementUI>();
            return _positionalMovementUI;
        }
    }

    /// <summary>
    /// Null between drags, and stays null if a drag touches no valid cell, so that drag end commits
    /// nothing.
    /// </summary>
    private Coordinate _lastTouchedCoordinate;

    protected override void OnBeginLeftDrag(Vector2 screenPosition, Coordinate coordinate)
    {
        base.OnBeginLeftDrag(screenPosition, coordinate);
        if (positionalMovementUI.IsValidCoordinateTouch(screenPosition))
        {
            positionalMovementUI.UpdateSpeedDot(coordinate);
            _lastTouchedCoordinate = coordinate;
        }
    }

    protected override void OnLeftDrag(Vector2 screenPosition, Coordinate coordinate)
    {
        base.OnLeftDrag(screenPosition, coordinate);
        if (positionalMovementUI.IsValidCoordinateTouch(screenPosition))
        {
            positionalMovementUI.UpdateSpeedDot(coordinate);
            _lastTouchedCoordinate = coordinate;
        }
    }

    public override void OnEndDrag(PointerEventData eventData)
    {
        base.OnEndDrag(eventData);
        // Only the left-drag hooks set the coordinate, so only a left drag that touched a valid
        // cell is committed.
        if (_lastTouchedCoordinate != null)
        {
            positionalMovementUI.UpdatePositionalMovement(_lastTouchedCoordinate);
        }
        _lastTouchedCoordinate = null;
    }

    protected override void OnLeftClick(Vector2 screenPosition, Coordinate coordinate)
    {
        base.OnLeftClick(screenPosition, coordinate);

        // The path check comes first, so clicking a cell already on the path opens the speed
        // editor instead of changing the path.
        if (positionalMovementUI.IsCurrentPathCoordinate(coordinate))
        {
            positionalMovementUI.DisplaySpeedEditorUI();
        }
        else if(positionalMovementUI.IsValidCoordinateTouch(screenPosition))
        {
            positionalMovementUI.UpdatePositionalMovement(coordinate);
        }
        else
        {
            builderManager.positionalMovementEditor.EndEditing();
        }
    }
}
