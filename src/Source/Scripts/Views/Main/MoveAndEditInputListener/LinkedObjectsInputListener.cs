using System.Collections.Generic;
using BravoNo;

// Input listener for the LinkedObjectsEditor
public class LinkedObjectsInputListener : EnvironmentInputListener
{
    /// <summary>
    /// Set by the owner and must be non-null before clicks arrive. Coordinates absent from it hold
    /// nothing linkable.
    /// </summary>
    public Dictionary<Coordinate, List<string>> linkableObjectIdsByCoordinate;

    /// <summary>
    /// Priority: a linkable object starts or toggles a link unless a link is already being edited.
    /// Otherwise end link editing, then end editing.
    /// </summary>
    protected override void OnLeftClick(UnityEngine.Vector2 screenPosition, Coordinate coordinate)
    {
        base.OnLeftClick(screenPosition, coordinate);

        // Touched on an editable object
        if (linkableObjectIdsByCoordinate.ContainsKey(coordinate) && !builderManager.linkedObjectsEditor.IsEditingLink)
        {
            var objectIds = linkableObjectIdsByCoordinate[coordinate];

            // If there are more than 1 editable objects on the coordinate, let the user choose which
            // object they want to link from, otherwise just select the only one
            if (objectIds.Count > 1)
            {
                builderManager.linkedObjectsEditor.BeginLinkEdit(coordinate, objectIds);
            }
            else
            {
                builderManager.linkedObjectsEditor.ToggleLink(objectIds.First());
            }
        }

        // Touched empty space while editing a link, so exit edit link mode
        else if (builderManager.linkedObjectsEditor.IsEditingLink)
        {
            builderManager.linkedObjectsEditor.EndEditingLink();
        }

        // Touched empty space while editing, so exit edit mode
        else if (builderManager.linkedObjectsEditor.IsEditing)
        {
            builderManager.linkedObjectsEditor.EndEditing();
        }
    }
}
