/*
 * Runs the builder's link mode for one tile object. BeginEditing hands input from the
 * move-and-edit listener to the links listener, dims the map, highlights every entity the object
 * can link to and hides the tile editor panel. BeginLinkEdit opens a picker for the objects at one
 * coordinate, and ToggleLink turns each toggle into one grouped undoable operation before
 * redrawing highlights. EndEditingLink closes only the picker, while EndEditing also restores
 * listeners, tile focus and the panel. Every step reads the shared tileObject, so BeginEditing
 * must run first.
 */
using System.Collections.Generic;
using BravoNo;
using UnityEngine;
using System.Linq;
using UnityEngine.UI;

public class LinkedObjectsEditor : MonoBehaviour, ITileObjectEditor, IBuilderEditor
{
    public GameObject linkedObjectsSelectUIPrefab;
    public Color linkedColor;

    BuilderManager _builderManager;
    [ReadOnly]
    public TileObject tileObject;
    public LinkedObjectsSelectUI linkedObjectsSelectUI;
    LinkedObjectsInputListener _linkedObjectsInputListener;

    public BuilderManager builderManager
    {
        get
        {
            if (_builderManager == null)
            {
                _builderManager = GetComponent<BuilderManager>();
            }
            return _builderManager;
        }
    }

    /// <summary>
    /// Link mode lasts as long as the links listener is listening. IsEditingLink only tracks
    /// whether a picker exists, and Unity's null check makes it false once a destroyed picker is
    /// gone.
    /// </summary>
    public bool IsEditing { get { return linkedObjectsInputListener.IsListening; } }
    public bool IsEditingLink { get { return linkedObjectsSelectUI != null; } }

    public LinkedObjectsInputListener linkedObjectsInputListener
    {
        get
        {
            if (_linkedObjectsInputListener == null)
            {
                _linkedObjectsInputListener = FindObjectOfType<LinkedObjectsInputListener>();
            }
            return _linkedObjectsInputListener;
        }
    }

    /// <summary>
    /// Runs after Update, so the picker follows its coordinate every frame, placed at an offset of
    /// (0, -1) from that cell's center.
    /// </summary>
    void LateUpdate()
    {
        if (IsEditingLink)
        {
            var linkPosition = builderManager.environment.CenterForCoordinate(linkedObjectsSelectUI.coordinate);
            linkedObjectsSelectUI.transform.position = linkPosition + new Vector2(0, -1);
        }
    }

    /// <summary>
    /// Order matters here: the move listener stops before the links listener starts, and tileObject
    /// is set before UpdateHighlights and LinkableObjectIdsByCoordinate read it.
    /// </summary>
    public void BeginEditing(TileObject tileObject)
    {
        builderManager.moveAndEditInputListener.StopListening();
        linkedObjectsInputListener.StartListening();
        this.tileObject = tileObject;
        UpdateHighlights();

        var linkableObjectIdsByCoordinate = LinkableObjectIdsByCoordinate();
        // The listener receives the same coordinate-to-ids map that the highlights were drawn
        // from.
        linkedObjectsInputListener.linkableObjectIdsByCoordinate = linkableObjectIdsByCoordinate;

        // The panel stays hidden for the whole session, and EndEditing shows it again only if the
        // tile editor is still editing.
        builderManager.tileEditor.tileEditorUI.gameObject.SetActive(false);
    }

    /// <summary>
    /// Redraws from scratch: it dims every tile, highlights all linkable objects, then tints
    /// current links with linkedColor. ToggleLink calls it again so the colors follow each change.
    /// </summary>
    void UpdateHighlights()
    {
        var linkableObjectIdsByCoordinate = LinkableObjectIdsByCoordinate();

        builderManager.DimTiles();
        // Flattens the per-cell lists, so objects that share a cell are all highlighted.
        var allIds = linkableObjectIdsByCoordinate.Values.SelectMany((x) => x).ToArray();
        builderManager.HighlightTileObjectIds(allIds, true);

        if (builderManager.levelDefinition.HasLinkedObjects(tileObject))
        {
            var linkedIds = new HashSet<string>(builderManager.environment.LinkedTileObjectIds(tileObject));
            // Bloom
            foreach (var tileObjectId in linkedIds.ToArray())
            {
                var linkedTileObject = builderManager.environment.EntityWithObjectId(tileObjectId).tileObject;
                var nestedLinkedObjectIds = builderManager.environment.LinkedTileObjectIds(linkedTileObject);
                // Linked objects that have no links of their own add nothing.
                if (nestedLinkedObjectIds != null)
                {
                    linkedIds.UnionWith(nestedLinkedObjectIds);
                }
            }
            builderManager.ColorTileObjectIds(linkedIds.ToList(), linkedColor);
        }
    }

    /// <summary>
    /// Groups every other entity that this object's IBuilderLinkable accepts by its tile object's
    /// start coordinate. For example, two linkable entities starting at (3, 2) give one key (3, 2)
    /// holding both ids, in enumeration order.
    /// </summary>
    Dictionary<Coordinate, List<string>> LinkableObjectIdsByCoordinate()
    {
        var objectIdsByCoordinate = new Dictionary<Coordinate, List<string>>();
        var entity = builderManager.environment.EntityWithObjectId(tileObject.id);
        var linkable = entity.GetComponent<IBuilderLinkable>();
        foreach (var linkableEntity in builderManager.environment.EntityEnumerator())
        {
            // The entity itself is skipped, so an object is never offered as a link to itself.
            if (linkableEntity != entity && linkable.CanLink(linkableEntity))
            {
                var linkableObject = linkableEntity.tileObject;
                var coordinate = linkableObject.startCoordinate;
                if (!objectIdsByCoordinate.ContainsKey(coordinate))
                {
                    objectIdsByCoordinate[coordinate] = new List<string> { linkableObject.id };
                }
                else
                {
                    objectIdsByCoordinate[coordinate].Add(linkableObject.id);
                }
            }
        }
        return objectIdsByCoordinate;
    }

    /// <summary>
    /// Opens the picker for one coordinate's ids under the UI canvas, and LateUpdate positions it.
    /// Its fields are filled right after Instantiate, before its Start reads them.
    /// </summary>
    public void BeginLinkEdit(Coordinate coordinate, List<string> tileObjectIds)
    {
        linkedObjectsSelectUI = Instantiate(linkedObjectsSelectUIPrefab, Vector3.zero, Quaternion.identity, UICamera.canvas.transform)
            .GetComponent<LinkedObjectsSelectUI>();
        linkedObjectsSelectUI.builderManager = builderManager;
        linkedObjectsSelectUI.tileObjectIds = tileObjectIds;
        linkedObjectsSelectUI.linkingTileObject = tileObject;
        linkedObjectsSelectUI.coordinate = coordinate;
        // Each toggle in the picker sends its id back to ToggleLink.
        linkedObjectsSelectUI.OnObjectToggled += ToggleLink;
    }

    /// <summary>
    /// Gets the operations that flip the link to the other object, wraps them in one
    /// GroupedBuilderOperation so a single undo reverts them all, runs it through the undo manager,
    /// then redraws highlights.
    /// </summary>
    public void ToggleLink(string otherTileObjectId)
    {
        var entity = builderManager.environment.EntityWithObjectId(tileObject.id);
        var linkable = entity.GetComponent<IBuilderLinkable>();
        var otherTileObject = builderManager.levelDefinition.TileObjectWithId(otherTileObjectId);
        List<IUndoableOperation> operations = linkable.ToggleLinkOperations(otherTileObject);
        var undoableOperations = new List<IUndoableOperation>();
        foreach (var operation in operations)
        {
            undoableOperations.Add(operation);
        }
        var groupedOperation = new GroupedBuilderOperation(undoableOperations);
        builderManager.undoManager.DoOperation(groupedOperation);

        UpdateHighlights();
    }

    /// <summary>
    /// Closes only the picker and leaves link mode on. It does nothing when no picker is open.
    /// </summary>
    public void EndEditingLink()
    {
        if (linkedObjectsSelectUI != null)
        {
            Destroy(linkedObjectsSelectUI.gameObject);
        }
    }

    /// <summary>
    /// Reverses BeginEditing's listener swap, refocuses the tile and closes any open picker.
    /// </summary>
    public void EndEditing()
    {
        linkedObjectsInputListener.StopListening();
        builderManager.moveAndEditInputListener.StartListening();
        builderManager.tileEditor.FocusOnTile();
        EndEditingLink();

        // The panel comes back only if the tile editor still has a tile under edit.
        if (builderManager.tileEditor.IsEditing)
        {
            builderManager.tileEditor.tileEditorUI.gameObject.SetActive(true);
        }
    }
}
