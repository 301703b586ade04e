using System.Collections.Generic;
using UnityEngine;
using BravoNo;

/// <summary>
/// An instance of the colored dot and vertical/horizontal lines that
/// appear on the end points of a PositionalMovement. The to current end coordinate
/// is marked by this dot and appears when a platform or other positional movement
/// entity is selected during edit mode. This dot may be dragged to update the
/// movement path. Intended usage is to create a prefab component.
/// </summary>
public class PositionalMovementUI : MonoBehaviour
{
    [ReadOnly]
    public TileObject tileObject;
    [ReadOnly]
    public BuilderManager builderManager;
    public GameObject speedEditorUIPrefab;
    public SpeedDot speedDot;
    public RectTransform horizontalCoordinatesTransform;
    public RectTransform verticalCoordinatesTransform;
    public GameObject speedEditorUI;
    private PositionalMovementInputListener _positionalMovementInputListener;

    public bool IsEditingSpeed { get { return speedEditorUI != null; } }
    public PositionalMovementInputListener positionalMovementInputListener
    {
        get
        {
            if (_positionalMovementInputListener == null)
            {
                _positionalMovementInputListener = FindObjectOfType<PositionalMovementInputListener>();
            }
            return _positionalMovementInputListener;
        }
    }

    /// <summary>
    /// Sizes the path lines in canvas pixels. With min (2,1), max (5,4) and a reference of 100
    /// pixels per unit, the horizontal line is 300 wide and 100 tall, anchored at x = 200.
    /// </summary>
    private void Start()
    {
        // Resize the lines and position them based on the extents returned from
        // the level definition.
        Coordinate min, max;
        builderManager.levelDefinition.GetPositionalMovementExtents(
            tileObject, out min, out max);
        // Converts coordinate units into canvas pixels; each line stays one unit thick.
        float ppu = GetComponentInParent<Canvas>().referencePixelsPerUnit;

        horizontalCoordinatesTransform.sizeDelta = new Vector2(
            ppu * (max.x - min.x),
            ppu);
        verticalCoordinatesTransform.sizeDelta = new Vector2(
            ppu,
            ppu * (max.y - min.y));
        
        Coordinate startCoordinate = tileObject.startCoordinate;
        // The horizontal line spans the x extents on the start row and the vertical line spans the
        // y extents on the start column, so they cross at the start coordinate.
        horizontalCoordinatesTransform.anchoredPosition = new Vector2(
            min.x * ppu,
            startCoordinate.y * ppu);
        verticalCoordinatesTransform.anchoredPosition = new Vector2(
            startCoordinate.x * ppu,
            min.y * ppu);

        // Update the color and position of the dot
        PositionalMovement movement = builderManager.levelDefinition.PositionalMovement(tileObject);
        // With an invalid movement the dot is hidden and speedDot.movement is left unset.
        if (!movement.IsValid())
        {
            speedDot.gameObject.SetActive(false);
        }
        else
        {
            speedDot.movement = movement;
            UpdateSpeedDot(movement.EndCoordinate(startCoordinate));
        }
        UpdatePositionalMovementLine();
    }

    private void LateUpdate()
    {
        if (speedEditorUI != null)
        {
            // Keeps the editor half a unit below the dot every frame, the same offset used when it
            // is created.
            speedEditorUI.transform.position = speedDot.transform.position + new Vector3(0, -0.5f);
        }
    }

    #region Dot Movement

    /// <summary>
    /// Whether a drag gesture starts on the horizontal or vertical lines of
    /// this entity's PositionalMovementUI instance.
    /// </summary>
    /// <param name="screenPosition">The screen position of the drag gesture.</param>
    public bool IsValidCoordinateTouch(Vector2 screenPosition)
    {
        List<GameObject> uiHits = builderManager.builderControls.UIHits(screenPosition);
        return uiHits.Contains(horizontalCoordinatesTransform.gameObject)
            || uiHits.Contains(verticalCoordinatesTransform.gameObject);
    }

    /// <summary>
    /// Updates the color of the dot at the provided the coordinate, and
    /// positions it at the center of that coordinate.
    /// </summary>
    /// <param name="coordinate">The coordinate of the dot.</param>
    public void UpdateSpeedDot(Coordinate coordinate)
    {
        // A dot on the start coordinate means no movement, so it is hidden. Every call also closes
        // any open speed editor.
        if (coordinate == tileObject.startCoordinate)
        {
            speedDot.gameObject.SetActive(false);
        }
        else
        {
            speedDot.gameObject.SetActive(true);
            Vector2 position = builderManager.environment.CenterForCoordinate(coordinate);
            speedDot.transform.position = position;
            speedDot.UpdateText();
        }
        DismissSpeedEditorUI();
    }

    /// <summary>
    /// Moves the dot to the position that corresponds to the provided coordinate.
    /// </summary>
    /// <param name="coordinate">Coordinate to update the dot to.</param>
    public void UpdatePositionalMovement(Coordinate coordinate)
    {
        UpdateSpeedDot(coordinate);

        // The stored movement is read before any change so it can be passed as the previous value
        // of the undo operation.
        PositionalMovement movement = builderManager.levelDefinition.PositionalMovement(tileObject);
        PositionalMovement clonedMovement = null;
        // Dropping the dot back on the start coordinate leaves clonedMovement null, and null is
        // passed as the new movement.
        if (coordinate != tileObject.startCoordinate)
        {
            if (movement == null)
            {
                clonedMovement = DefaultMovement(coordinate);
            }
            else
            {
                clonedMovement = movement.Clone();
                // The vector is an offset from the start. Start (3,2) and coordinate (6,2) give
                // (3,0).
                clonedMovement.vector = coordinate - tileObject.startCoordinate;
            }
        }

        BuilderOperation setMovementOperation =
            builderManager.levelDefinition.SetPositionalMovementOperation(
                tileObject,
                clonedMovement,
                movement);
        builderManager.undoManager.DoOperation(setMovementOperation);
        // Null whenever the dot sits on the start coordinate.
        speedDot.movement = clonedMovement;
        // The speed label is only written when the level still holds a movement for this tile
        // object.
        if (builderManager.levelDefinition.HasPositionalMovement(tileObject))
        {
            speedDot.text.text = clonedMovement.speed.ToString();
        }
        
        UpdatePositionalMovementLine();
    }

    /// <summary>
    /// Updates the positional movement line for the current tileobject, which
    /// highlight its path.
    /// </summary>
    private void UpdatePositionalMovementLine()
    {
        LevelEntity entity = builderManager.environment.EntityWithObjectId(tileObject.id);
        builderManager.UpdatePositionalMovementLine(entity, null);

        // Support connected ground edit mode, by updating the entities linked
        // to some ground positional movement entity to have matching path.
        List<string> linkedGroundIds = builderManager.levelDefinition.LinkedGroundIdsForGroundObjectId(tileObject.id);
        // Linked ground entities are highlighted in place of this entity.
        if (linkedGroundIds.Count > 0)
        {
            List<LevelEntity> linkedGroundEntities = builderManager.environment.EntitiesWithObjectIds(linkedGroundIds.ToArray());
            foreach (LevelEntity linkedEntity in linkedGroundEntities)
            {
                builderManager.SetPositionalMovementLineHighlighted(linkedEntity, true);
            }
        }
        else
        {
            builderManager.SetPositionalMovementLineHighlighted(entity, true);
        }
    }

    #endregion

    #region Speed Editor

    /// <summary>
    /// Instantiates and positions a speed editor UI, immediately below the speed dot,
    /// allowing the user to update the game speed value for that particular tileObject.
    /// </summary>
    public void DisplaySpeedEditorUI()
    {
        // Closing first keeps at most one speed editor alive.
        DismissSpeedEditorUI();
        speedEditorUI = Object.Instantiate(
            speedEditorUIPrefab,
            Vector3.zero,
            Quaternion.identity,
            positionalMovementInputListener.transform);
        speedEditorUI.transform.position = speedDot.transform.position + new Vector3(0, -0.5f);
        // As first child of the listener it is drawn behind the listener's other children.
        speedEditorUI.transform.SetAsFirstSibling();
        SpeedEditor speedEditor = speedEditorUI.GetComponent<SpeedEditor>();
        speedEditor.OnSpeedButtonPressed += OnMovementUpdate;
    }

    /// <summary>
    /// Updates the movement for this particular tileObject, when a speed button pressed
    /// event is emitted by the speed editor UI instance.
    /// </summary>
    /// <param name="speed">The speed value used to update the movement speed.</param>
    private void OnMovementUpdate(int speed)
    {
        // The editor closes even when nothing changes. Pressing the current speed submits no undo
        // operation.
        DismissSpeedEditorUI();
        PositionalMovement positionalMovement = builderManager.levelDefinition.PositionalMovement(tileObject);
        if (positionalMovement.speed == speed)
        {
            return;
        }
        speedDot.text.text = speed.ToString();

        // Both values given to the operation are clones, and only the second gets the new speed.
        PositionalMovement originalMovement = positionalMovement.Clone();
        PositionalMovement clonedMovement = positionalMovement.Clone();
        clonedMovement.speed = speed;
        BuilderOperation setSpeedOperation = builderManager.levelDefinition.SetPositionalMovementOperation(
            tileObject, clonedMovement, originalMovement);
        builderManager.undoManager.DoOperation(setSpeedOperation);
    }

    private void DismissSpeedEditorUI()
    {
        if (IsEditingSpeed)
        {
            Destroy(speedEditorUI);
        }
    }
    #endregion

    /// <summary>
    /// True only for a valid movement whose end, measured from the start coordinate, equals the
    /// coordinate.
    /// </summary>
    public bool IsCurrentPathCoordinate(Coordinate coordinate)
    {
        PositionalMovement movement = builderManager.levelDefinition.PositionalMovement(tileObject);
        if (!movement.IsValid())
        {
            return false;
        }
        return movement.EndCoordinate(tileObject.startCoordinate) == coordinate;
    }

    private PositionalMovement DefaultMovement(Coordinate toCoordinate)
    {
        return new PositionalMovement(
            tileObject.startCoordinate,
            toCoordinate);
    }

    private void OnDisable()
    {
        // Disabling this component also closes any open speed editor.
        DismissSpeedEditorUI();
    }
}
