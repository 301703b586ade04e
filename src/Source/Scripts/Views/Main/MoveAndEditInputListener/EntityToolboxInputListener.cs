/*
 * Handles pointer presses on a toolbox's item strip. Pointer down closes the main toolbox's family
 * popup unless this listener belongs to that popup, turns erase mode off and ends any entity move.
 * It then finds the item under the pointer, starts moving a new entity from that item's prefab
 * when dragToCreateEntity is set, and raises onSelectEntityItem. Pointer up drops a moving entity
 * when it is released over the environment, or ends the move when a drag ends elsewhere.
 * MainToolbox subscribes to the event and sets both public fields on the popups it creates.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using BravoNo;

// Listens for input events on the EntityToolbox
public class EntityToolboxInputListener : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    /// <summary>
    /// When true, pressing an item starts an entity move right away, so the user can drag the new
    /// entity onto the level.
    /// </summary>
    public bool dragToCreateEntity;
    /// <summary>
    /// Compared with the displayed popup's transform to tell whether this listener sits inside the
    /// main toolbox's family popup.
    /// </summary>
    public Transform toolboxParent;

    private BuilderScene _builderScene;
    public BuilderScene builderScene
    {
        get
        {
            if (_builderScene == null) _builderScene = FindObjectOfType<BuilderScene>();
            return _builderScene;
        }
    }

    private BuilderManager _builderManager;
    public BuilderManager builderManager
    {
        get
        {
            if (_builderManager == null) _builderManager = FindObjectOfType<BuilderManager>();
            return _builderManager;
        }
    }

    /// <summary>
    /// True only while a family popup exists and this listener is the one inside it.
    /// </summary>
    private bool IsMainToolboxFamilyPopup
    {
        get
        {
            return builderManager.mainToolbox.IsFamilyPopupDisplayed &&
                builderManager.mainToolbox.entityFamilyToolboxPopup.transform == toolboxParent;
        }
    }

    public EntityToolboxItemEvent onSelectEntityItem = new EntityToolboxItemEvent();

    void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
    {
        if (!IsMainToolboxFamilyPopup)
        {
            builderManager.mainToolbox.DismissFamilyPopup();
        }
        builderScene.eraseToggle.toggle.isOn = false;
        // Any entity move in progress ends before a new item is picked.
        builderManager.entityMover.EndMove(true);
        var entityToolboxItem = GetToolboxItem(eventData.position);
        if (entityToolboxItem != null)
        {
            if (dragToCreateEntity)
            {
                builderManager.entityMover.BeginMove(entityToolboxItem.entityPrefab, null, true);
            }
            onSelectEntityItem.Invoke(entityToolboxItem);
        }
    }

    private EntityToolboxItem GetToolboxItem(Vector2 position)
    {
        var uiHits = builderManager.builderControls.UIHits(position);
        // Only the top-most UI hit is considered, and it counts only if it is a direct child of
        // this object.
        GameObject topGO = uiHits.First();
        if(topGO != null && topGO.transform.parent == this.transform)
        {
            var child = topGO.GetComponent<EntityToolboxItem>();
            // Items turned off through EntityToolboxItem.SetEnabled, or items missing an image or
            // a prefab, are treated as empty space.
            if (child != null && child.entityImage != null && child.entityPrefab != null && child.enabled)
            {
                return child;
            }
        }
        return null;
    }

    void IPointerUpHandler.OnPointerUp(PointerEventData eventData)
    {
        // Releases inside the family popup are ignored, as are releases with no entity being
        // moved.
        if (!builderManager.entityMover.IsMoving || IsMainToolboxFamilyPopup)
        {
            return;
        }

        // A release over the environment places the entity at the cell under the pointer, or snaps
        // it back when that cell is outside the grid.
        if (builderManager.moveAndEditInputListener.ContainsScreenPosition(eventData.position))
        {
            var coordinate = builderManager.environment.CoordinateForScreenPosition(eventData.position);
            builderManager.moveAndEditInputListener.EndEntityMove(coordinate);
        }
        else if (eventData.dragging)
        {
            builderManager.entityMover.EndMove(true);
        }
    }
}
