/*
 * Base class for listeners on the level environment. It receives EventSystem pointer callbacks,
 * turns the screen position into a level Coordinate, and calls an empty virtual hook chosen by
 * mouse button and modifier key, which subclasses override. Clicks are dropped while the camera
 * pans or the tiles mover is selecting or moving; otherwise they first end any tiles-move editing.
 * A drag begin checks Shift before the button, while drag steps and drag end check only the
 * button. Start turns the component on, and IsListening mirrors that enabled flag.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using BravoNo;

// Base class for an input listener that listens for input events on the level environment
public class EnvironmentInputListener : MonoBehaviour, IPointerDownHandler, IPointerClickHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    public bool debugLog;

    /// <summary>
    /// Reads the component's enabled flag, which StartListening and StopListening set.
    /// </summary>
    public bool IsListening { get { return enabled; } }

    private BuilderManager _builderManager;
    public BuilderManager builderManager
    {
        get
        {
            if (_builderManager == null) _builderManager = FindObjectOfType<BuilderManager>();
            return _builderManager;
        }
    }

    private BuilderScene _builderScene;
    public BuilderScene builderScene
    {
        get
        {
            if (_builderScene == null) _builderScene = FindObjectOfType<BuilderScene>();
            return _builderScene;
        }
    }

    /// <summary>
    /// Looked up on the same GameObject, so the panning state is shared with a
    /// CameraPanInputListener attached beside this listener.
    /// </summary>
    private CameraPanInputListener _cameraPanInputListener;
    public CameraPanInputListener cameraPanInputListener
    {
        get
        {
            if (_cameraPanInputListener == null) _cameraPanInputListener = GetComponent<CameraPanInputListener>();
            return _cameraPanInputListener;
        }
    }

    protected void DebugLog(string message)
    {
        // Logging happens only when debugLog is set in the inspector.
        if (debugLog) this.Log(message);
    }

    private void Start()
    {
        StartListening();
    }

    public void StartListening()
    {
        enabled = true;
    }

    public void StopListening()
    {
        enabled = false;
    }

    public virtual void OnPointerDown(PointerEventData eventData)
    {
        DebugLog("OnPointerDown");
        // Any press on the environment closes the main toolbox's family popup.
        builderManager.mainToolbox.DismissFamilyPopup();
    }

    public virtual void OnPointerClick(PointerEventData eventData)
    {
        DebugLog("OnPointerClick");

        // A click that ends a pan, a tile selection or a tiles move is not passed on as a click.
        if (cameraPanInputListener.isPanningCamera ||
            builderManager.tilesMover.IsSelecting ||
            builderManager.tilesMover.IsMoving)
        {
            return;
        }

        // A plain click ends tiles-move editing before any hook runs, so clicking elsewhere closes
        // the tiles mover.
        EndTilesMoveEditing();

        var screenPosition = eventData.position;
        var coordinate = LevelCoordinate(screenPosition);
        var isCommandPressed = InputExtensions.IsCommandPressed();
        var isAltPressed = InputExtensions.IsAltPressed();

        if (eventData.button == PointerEventData.InputButton.Left)
        {
            // Command wins over Alt when both keys are held.
            if (isCommandPressed)
                OnLeftCmdClick(screenPosition, coordinate);
            else if (isAltPressed)
                OnLeftAltClick(screenPosition, coordinate);
            else
                OnLeftClick(screenPosition, coordinate);
        }
        else if (eventData.button == PointerEventData.InputButton.Right)
        {
            // A right click turns erase mode off before the right-click hook runs.
            builderScene.eraseToggle.toggle.isOn = false;
            if (isCommandPressed)
                OnRightCmdClick(screenPosition, coordinate);
            else if (isAltPressed)
                OnRightAltClick(screenPosition, coordinate);
            else
                OnRightClick(screenPosition, coordinate);
        }
    }

    protected virtual void OnLeftClick(Vector2 screenPosition, Coordinate coordinate)
    {
    }
    protected virtual void OnLeftCmdClick(Vector2 screenPosition, Coordinate coordinate)
    {
    }
    protected virtual void OnLeftAltClick(Vector2 screenPosition, Coordinate coordinate)
    {
    }
    protected virtual void OnRightClick(Vector2 screenPosition, Coordinate coordinate)
    {
    }
    protected virtual void OnRightCmdClick(Vector2 screenPosition, Coordinate coordinate)
    {
    }
    protected virtual void OnRightAltClick(Vector2 screenPosition, Coordinate coordinate)
    {
    }

    public virtual void OnBeginDrag(PointerEventData eventData)
    {
        DebugLog("OnBeginDrag");

        var coordinate = LevelCoordinate(eventData.position);

        // Shift is checked before the button, so a Shift drag with either button calls only
        // OnBeginShiftDrag. Its later steps and its end still go to the left or right hooks; for
        // example, a Shift left drag produces OnBeginShiftDrag, then OnLeftDrag and OnEndLeftDrag.
        if (InputExtensions.IsShiftPressed())
            OnBeginShiftDrag(eventData.position, coordinate);
        else if (eventData.button == PointerEventData.InputButton.Left)
            OnBeginLeftDrag(eventData.position, coordinate);
        else if (eventData.button == PointerEventData.InputButton.Right)
            OnBeginRightDrag(eventData.position, coordinate);
    }

    protected virtual void OnBeginShiftDrag(Vector2 screenPosition, Coordinate coordinate)
    {
    }
    protected virtual void OnBeginLeftDrag(Vector2 screenPosition, Coordinate coordinate)
    {
    }
    protected virtual void OnBeginRightDrag(Vector2 screenPosition, Coordinate coordinate)
    {
    }

    public virtual void OnDrag(PointerEventData eventData)
    {
        var coordinate = LevelCoordinate(eventData.position);

        if (eventData.button == PointerEventData.InputButton.Left)
            OnLeftDrag(eventData.position, coordinate);
        else if (eventData.button == PointerEventData.InputButton.Right)
            OnRightDrag(eventData.position, coordinate);
    }

    protected virtual void OnLeftDrag(Vector2 screenPosition, Coordinate coordinate)
    {
    }
    protected virtual void OnRightDrag(Vector2 screenPosition, Coordinate coordinate)
    {
    }

    public virtual void OnEndDrag(PointerEventData eventData)
    {
        DebugLog("OnEndDrag");

        var coordinate = LevelCoordinate(eventData.position);

        if (eventData.button == PointerEventData.InputButton.Left)
            OnEndLeftDrag(eventData.position, coordinate);
        else if (eventData.button == PointerEventData.InputButton.Right)
            OnEndRightDrag(eventData.position, coordinate);
    }

    protected virtual void OnEndLeftDrag(Vector2 screenPosition, Coordinate coordinate)
    {
    }
    protected virtual void OnEndRightDrag(Vector2 screenPosition, Coordinate coordinate)
    {
    }

    /// <summary>
    /// Does nothing unless the tiles mover is editing.
    /// </summary>
    protected void EndTilesMoveEditing()
    {
        if (builderManager.tilesMover.IsEditing)
        {
            DebugLog("End Tiles Move");
            builderManager.tilesMover.EndEditing();
        }
    }

    /// <summary>
    /// Does nothing unless the tile editor is editing.
    /// </summary>
    protected void EndTileEditing()
    {
        if (builderManager.tileEditor.IsEditing)
        {
            DebugLog("End Tile Editing");
            builderManager.tileEditor.EndEditing();
        }
    }

    protected Coordinate LevelCoordinate(Vector2 screenPosition)
    {
        return builderManager.environment.CoordinateForScreenPosition(screenPosition);
    }

    /// <summary>
    /// True when this GameObject is anywhere among the UI hits at the position, not only when it is
    /// the top-most hit.
    /// </summary>
    public bool ContainsScreenPosition(Vector2 screenPosition)
    {
        return builderManager.builderControls.UIHits(screenPosition).Contains(this.gameObject);
    }
}
