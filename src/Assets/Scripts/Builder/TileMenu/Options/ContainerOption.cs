using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using BravoNo;

/// <summary>
/// Represents a single tile menu button that allows to display the options that
/// are contained within a Container, and used to add / remove any available entity
/// specified in the container pool configuration.
/// </summary>
public class ContainerOption : TileObjectOption
{
    public GameObject containedObjectPopupPrefab;
    public EntityGroup defaultContainableEntitiesGroup;
    
    private Image _buttonImage;
    private Sprite _defaultSprite;
    private Color _defaultIconColor;
    private ContainedObjectPopup _containedObjectPopup;
    
    #region TileObjectOption

    protected override void Start()
    {
        base.Start();

        // The resources inherited from the default ContainerTileObjectConfigProvider.
        Button button = GetComponentInChildren<Button>();
        // Requires a child named "ButtonIcon" under the first Button; without it GetComponent is
        // called on null and throws.
        _buttonImage = button.transform.Find("ButtonIcon").GetComponent<Image>();
        // Captured before any sprite update so ResetImageSprite can restore the original look.
        _defaultSprite = _buttonImage.sprite;
        _defaultIconColor = _buttonImage.color;

        if (entity.tileObject.HasContainedObject())
        {
            Sprite s = BuilderManager.CardSprite(entity.tileObject.containedObject.name);
            UpdateImageSprite(s);
        }
    }

    public override void OnClick(BaseEventData data = null)
    {
        // Defers editing until the end of the frame.
        this.OnEndOfFrame(BeginEditing);
        base.OnClick(data);
    }

    #endregion

    #region Editing

    public void ResetImageSprite()
    {
        _buttonImage.sprite = _defaultSprite;
        _buttonImage.color = _defaultIconColor;
    }

    public void UpdateImageSprite(Sprite imageSprite)
    {
        _buttonImage.sprite = imageSprite;
        // White shows the card sprite in its own colors. The default tint comes back only through
        // ResetImageSprite.
        _buttonImage.color = Color.white;
    }

    /// <summary>
    /// 1. Instantiates a popup to display options for adding or removing available
    /// contained entities.
    /// 2. Configures the popup callbacks to update the underlying entity, triggering
    /// an update reflected in the button image.
    /// </summary>
    private void BeginEditing()
    {        
        TileObject tileObject = entity.tileObject;
        Transform containedObjectPopupParent = builderManager.tileEditor.tileEditorUI.transform;

        // 1) Instantiate and configure the submenu popup
        _containedObjectPopup = Instantiate(
                containedObjectPopupPrefab,
                Vector3.zero,
                Quaternion.identity,
                containedObjectPopupParent)
            .GetComponent<ContainedObjectPopup>();
        // Placed 80 units below the parent's origin in local space.
        _containedObjectPopup.transform.localPosition = new Vector3(0, -80);
        // Action performed when selecting an entity
        _containedObjectPopup.onSelectEntityItem.AddListener(OnSelectEntityItem);
        _containedObjectPopup.onRemoveContainedObject.AddListener(OnRemoveContainedObject);

        // 2) Position it in between the delete button,
        //    and the TileObjectOption submenu.
        _containedObjectPopup.transform.SetAsFirstSibling();
        
        // Entities are displayed in the order given by this configuration
        _containedObjectPopup.entityToolbox.entityGroup = ContainableEntitiesGroup();

        // 3) Delete button disabled until user has added an entity.
        //    Wait for the end of the frame to set the delete button state.
        this.OnEndOfFrame(() => {
            // Reads the tile object's state when the deferred call runs, not when the popup was
            // built.
            _containedObjectPopup.deleteButton.SetInteractable(tileObject.HasContainedObject());
        });

        // Registering the popup as the menu's submenu lets TileObjectMenu.DismissSubmenu destroy
        // it.
        builderManager.tileEditor.tileEditorUI.tileObjectMenu.submenu = _containedObjectPopup.gameObject;
    }

    /// <summary>
    /// Constructs a group of containable entities specified in the default configuration
    /// for this tile object option, as well as additional (and / or subtractive)
    /// configurations that may be loaded for special cases.
    /// </summary>
    /// <returns>The group of containable entities.</returns>
    private EntityGroup ContainableEntitiesGroup()
    {
        // A copy, so the shared default group is never modified.
        List<string> entityNames = new List<string>(defaultContainableEntitiesGroup.entityNames);

        // Create a new entity group that merges containable entities from this
        // container option, as well as from the components attached to this particular
        // entity.
        GameObject entityPrefab = LevelEntityFactory.Instance.EntityPrefab(entity.tileObject.name);
        // Configs apply in component order, with additions before removals for each one. A later
        // config can remove an earlier addition, and a later addition can bring a removed name
        // back.
        IContainerConfig[] containerConfigs = entityPrefab.GetComponents<IContainerConfig>();
        foreach(IContainerConfig config in containerConfigs)
        {
            // Add any entities in the addition list
            string[] additions = config.ContainableEntityNamesToAdd();
            if (additions != null)
            {
                entityNames.AddRange(additions);
            }

            // Remove any entities in the removal list
            string[] removalCandidates = config.ContainableEntityNamesToRemove();
            if (removalCandidates != null)
            {
                List<string> removalList = new List<string>(removalCandidates);
                // RemoveAll drops every occurrence of a listed name, duplicates included.
                entityNames.RemoveAll((string name) => {
                    return removalList.Contains(name);
                });
            }
        }

        // If the contained object is not in the containable list, check if it is a
        // member of the same family group as one of the entities in the list.
        if (entity.tileObject.HasContainedObject())
        {
            // Keeps the family member's slot. With names [A, B, C] and a contained object in B's
            // family, the list becomes [A, contained, C]. Only the first match is replaced.
            EntityGroup group = builderManager.FamilyGroup(entity.tileObject.containedObject.name);
            if (group != null)
            {
                IEnumerable<string> matchingNames = entityNames.Intersect(group.entityNames);
                if (matchingNames.Count() > 0)
                {
                    // Replace the matching family entity with the contained object name
                    string firstMatchingItem = matchingNames.First();
                    int matchingItemIndex = entityNames.IndexOf(firstMatchingItem);
                    entityNames[matchingItemIndex] = entity.tileObject.containedObject.name;
                }
            }
        }

        // Finally, create a new entity group and return it.
        EntityGroup computed = ScriptableObject.CreateInstance<EntityGroup>();
        computed.entityNames = entityNames;
        return computed;
    }

    /// <summary>
    /// Callback handling the selection of a new containable entity. In order to
    /// perform this operation:
    ///
    /// 1. Updates the corresponding button image to the entity that is selected.
    /// 2. Enables the delete button
    /// 3. Constructs a ContainedTileObject to be used during the operation, and
    /// submits the corresponding undo operation.
    /// 4. Submits a command to the UndoManager to update the tileObject's containedObject.
    /// </summary>
    /// <param name="entityItem">
    /// The entity picked from the ContainedEntityPopup.
    /// </param>
    private void OnSelectEntityItem(EntityToolboxItem entityItem)
    {
        // 1) Update the image sprite to reflect the new contained entity selected.
        UpdateImageSprite(entityItem.entityImage.sprite);
        // Enabled at once, since an entity is now contained.
        _containedObjectPopup.deleteButton.SetInteractable(true);
        
        // 2) Create a new contained tile object using the name provided from the entity prefab name.
        ContainedTileObject updatedContainedObject = new ContainedTileObject(
            entityItem.entityPrefab.GetEntityName());
        
        TileObject tileObject = entity.tileObject;
        // Null when nothing was contained, so undo restores an empty container.
        ContainedTileObject previousContainedTileObject =
            tileObject.HasContainedObject() ?
                tileObject.containedObject.Clone() :
                null;

        // 3) Queue up the operation to add this into the tile object
        SetContainedObjectOperation operation = new SetContainedObjectOperation(
            tileObject,
            updatedContainedObject,
            previousContainedTileObject
        );
        builderManager.undoManager.DoOperation(operation);
    }

    /// <summary>
    /// Callback handling the removal of the containable entity. In order to
    /// perform this operation:
    ///
    /// 1. Resets the icon to the button image default.
    /// 2. Creates and submits an operation back to the builder manager to
    /// update the tileObject with the containedEntityName set to nil.
    /// </summary>
    private void OnRemoveContainedObject(EntityToolboxItem item)
    {
        // 1) Reset to the default sprite
        ResetImageSprite();
        
        TileObject tileObject = entity.tileObject;
        // With nothing contained, the sprite is still reset but no operation is submitted.
        if (tileObject.HasContainedObject())
        {
            ContainedTileObject previousContainedTileObject = tileObject.containedObject.Clone();
            // 2) Update the TileObject containedEntityName to nil
            SetContainedObjectOperation operation = new SetContainedObjectOperation(
                tileObject,
                null,
                previousContainedTileObject
            );
            builderManager.undoManager.DoOperation(operation);
        }
    }

    /// <summary>
    /// Removes the popup listeners and destroys the popup.
    /// </summary>
    private void EndEditing()
    {
        // Listeners are removed before the popup is destroyed.
        _containedObjectPopup.onSelectEntityItem.RemoveListener(OnSelectEntityItem);
        _containedObjectPopup.onRemoveContainedObject.RemoveListener(OnRemoveContainedObject);
        Destroy(_containedObjectPopup.gameObject);
        _containedObjectPopup = null; 
    }

    #endregion

    private void OnDisable()
    {
        // A popup destroyed elsewhere compares equal to null under Unity's equality, so EndEditing
        // is skipped.
        if (_containedObjectPopup != null)
        {
            EndEditing();
        }
    }
}
