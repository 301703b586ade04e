/*
 * Pans the main camera with a right-button drag over the level. Drag start records the pointer's
 * screen position and the camera's position. Each drag step turns the pointer's screen offset into
 * a world offset, moves the camera against it, and clamps the result to the grid plus a margin.
 * Drag end clears isPanningCamera, which the base listener and other listeners read so that clicks
 * are ignored while a pan is in progress.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using BravoNo;

public class CameraPanInputListener : EnvironmentInputListener
{
    public bool isPanningCamera { get; private set; }

    private Vector3 _rightDragOrigin;
    private Vector3 _cameraPositionOnDragBegin;

    public Vector3 PanningCameraPosition()
    {
        var dragVector = Input.mousePosition - _rightDragOrigin;
        // Subtracting the world point of the screen origin cancels the camera's own position,
        // leaving only the world-space length of the drag.
        var vectorDelta = Camera.main.ScreenToWorldPoint(dragVector) - Camera.main.ScreenToWorldPoint(Vector2.zero);

        // The offset is subtracted so the level follows the pointer.
        var newCameraPosition = _cameraPositionOnDragBegin - vectorDelta;
        // The margin is three tiles on every side, so with TileSize 1 and a 10 by 8 grid the
        // camera stays between (-3, -3) and (13, 11).
        var cameraCoordBuffer = LevelEnvironment.TileSize * 3; // Give a buffer in case user has a tiny map
        var pad = new Vector2(cameraCoordBuffer, cameraCoordBuffer);
        var minCameraPos = Vector2.zero - pad;
        var maxCameraPos = builderManager.levelDefinition.gridSize.ToVector2() + pad;
        return newCameraPosition.Clamp(minCameraPos, maxCameraPos);
    }

    protected override void OnBeginRightDrag(Vector2 screenPosition, Coordinate coordinate)
    {
        base.OnBeginRightDrag(screenPosition, coordinate);
        isPanningCamera = true;

        _rightDragOrigin = screenPosition;
        _cameraPositionOnDragBegin = Camera.main.transform.position;
    }

    protected override void OnRightDrag(Vector2 screenPosition, Coordinate coordinate)
    {
        base.OnRightDrag(screenPosition, coordinate);
        if (isPanningCamera) builderManager.MoveCameraTo(PanningCameraPosition());
    }

    public override void OnEndDrag(PointerEventData eventData)
    {
        base.OnEndDrag(eventData);
        // This clears the flag after a drag with any button, not only a right drag.
        isPanningCamera = false;
    }
}
