/*
 * Admin scene that lists the builder items stored remotely and lets the admin open one in the edit
 * menu. A second mode lists entity names that have no item yet, so one can be created. Both modes
 * share one collection view; each mode swaps the view's selection callback, items and title, and
 * toggles the create and back buttons. Names from the last successful fetch are kept so that
 * create mode can leave them out. Every remote call shows the activity view until its completion
 * runs.
 */
using System;
using I2.Loc;
using System.Collections.Generic;
using System.Linq;
using BravoNo;
using BravoNo.Networking;
using BravoNo.UI;
using UnityEngine;
using UnityEngine.UI;

public class BuilderItemManagerScene : AdminManagerScene
{
    public Text titleText;
    public NotificationPanel notificationPanel;
    public BuilderItemsCollectionView builderItemsCollectionView;
    public BuilderItemEditMenu editMenu;
    public GameObject createBuilderItemButton;
    public GameObject builderItemCollectionButton;
    public EntityGroup mainGroup;
    public List<EntityGroup> entityFamilyGroups;
    
    private RemoteBuilderItemManager _builderItemManager;
    /// <summary>
    /// Empty until the first successful fetch, so before then every entity name counts as
    /// available.
    /// </summary>
    private List<string> _existingBuilderItemNames = new List<string>();
    
    public RemoteBuilderItemManager builderItemManager
    {
        get
        {
            if (_builderItemManager == null)
            {
                _builderItemManager = GetComponent<RemoteBuilderItemManager>();
            }
            return _builderItemManager;
        }
    }
    
    protected override void Start()
    {
        base.Start();
        AudioHelper.Instance.backgroundAudioSource.mute = true;
        // A save only shows a notice; the edit menu stays open.
        editMenu.OnBuilderItemUpdated = (a) => notificationPanel.DisplaySuccess("BuilderItem saved!", 2f);
        // After a delete the menu closes and the list is fetched again, so the removed item
        // disappears.
        editMenu.OnBuilderItemDeleted = (a) =>
        {
            notificationPanel.DisplaySuccess("BuilderItem deleted!", 2f);
            DismissEditMenu();
            DisplayBuilderItemCollection();
        };
        editMenu.OnBuilderItemRequestFailed = (errorMessage) => notificationPanel.DisplayError(errorMessage, 3f);
        editMenu.OnDismissPanelClicked = () =>
        {
            DismissEditMenu();
            DisplayBuilderItemCollection();
        };
        // The edit menu stays hidden until an item is picked.
        DismissEditMenu();
    }

    /// <summary>
    /// The first fetch of the collection waits for admin login to complete.
    /// </summary>
    protected override void OnAdminLoginComplete(User user)
    {
        DisplayBuilderItemCollection();
    }
    
    public void DisplayBuilderItemCollection()
    {
        DisplayBuilderItemCollection(null);
    }

    /// <summary>
    /// builderItemToSelect is matched by id only after the fetch, so a stub holding just an id is
    /// enough.
    /// </summary>
    private void DisplayBuilderItemCollection(BuilderItem builderItemToSelect)
    {
        DismissEditMenu();
        createBuilderItemButton.SetActive(true);
        builderItemCollectionButton.SetActive(false);
        titleText.text = ScriptLocalization.BUILDER_ITEMS.ToUpper();
        builderItemsCollectionView.OnBuilderItemSelected = (a) => EditBuilderItem(a);
        canvas.DisplayActivityView();
        builderItemManager.GetBuilderItems(this, (builderItems, error, status) =>
        {
            canvas.DismissActivityView();
            if (status == RequestStatus.Success)
            {
                // Refreshes the names that create mode excludes.
                _existingBuilderItemNames = builderItems.Select(item => item.name).ToList();
                builderItemsCollectionView.builderItems = builderItems;
                builderItemsCollectionView.Reload(builderItemToSelect);
            }
            else
            {
                notificationPanel.DisplayError(error.message, 3f);
            }
        });
    }
    
    /// <summary>
    /// The list entry may not hold the full data, so the item is fetched again before the menu
    /// opens.
    /// </summary>
    private void EditBuilderItem(BuilderItem lightBuilderItem)
    {
        canvas.DisplayActivityView();
        builderItemManager.GetBuilderItem(lightBuilderItem, this, (builderItem, error, status) =>
        {
            canvas.DismissActivityView();
            if (status == RequestStatus.Success)
            {
                DisplayEditMenu(builderItem);
            }
            else
            {
                notificationPanel.DisplayError(error.message, 3f);
            }
        });
    }
    
    /// <summary>
    /// Builds the list locally from the entity groups; no request is made.
    /// </summary>
    public void DisplayCreateNewBuilderItem()
    {
        DismissEditMenu();
        createBuilderItemButton.SetActive(false);
        builderItemCollectionButton.SetActive(true);
        titleText.text = ScriptLocalization.CREATE_NEW_BUILDER_ITEM.ToUpper();
        builderItemsCollectionView.OnBuilderItemSelected = (a) => CreateNewBuilderItem(a);
        builderItemsCollectionView.builderItems = AvailableBuilderItems();
        builderItemsCollectionView.Reload();
    }
    
    /// <summary>
    /// Walks the main group. A name that belongs to a family group is replaced by every member of
    /// that family, and names already used by an item are dropped. Example: main [A, B], family {B,
    /// B2}, existing names [B] gives [A, B2].
    /// </summary>
    private List<BuilderItem> AvailableBuilderItems()
    {
        List<BuilderItem> availableBuilderItems = new List<BuilderItem>();
        foreach (string entityName in mainGroup.entityNames)
        {
            EntityGroup entityGroup = FamilyGroup(entityName);
            if (entityGroup == null)
            {
                if (!_existingBuilderItemNames.Contains(entityName))
                {
                    availableBuilderItems.Add(new BuilderItem { name = entityName });
                }
            }
            else
            {
                foreach (string groupEntityName in entityGroup.entityNames)
                {
                    if (!_existingBuilderItemNames.Contains(groupEntityName))
                    {
                        availableBuilderItems.Add(new BuilderItem { name = groupEntityName });
                    }
                }
            }
        }
        return availableBuilderItems;
    }
    
    /// <summary>
    /// Returns the first family group that lists the name, so list order decides when several do;
    /// returns null when none does.
    /// </summary>
    public EntityGroup FamilyGroup(string entityName)
    {
        foreach (EntityGroup entityFamilyGroup in entityFamilyGroups)
        {
            if (entityFamilyGroup.entityNames.Contains(entityName))
            {
                return entityFamilyGroup;
            }
        }
        return null;
    }

    private void CreateNewBuilderItem(BuilderItem builderItem)
    {
        canvas.DisplayActivityView();
        builderItemManager.CreateNewBuilderItem(builderItem.name, this, (builderItemId, error, status) =>
        {
            canvas.DismissActivityView();
            if (status == RequestStatus.Success)
            {
                // The stub carries only the new id, which Reload uses to turn that toggle on. This
                // raises onValueChanged, so the selection callback set for the collection opens
                // the new item for editing.
                DisplayBuilderItemCollection(new BuilderItem { id = builderItemId });
            }
            else
            {
                notificationPanel.DisplayError(error.message, 3f);
                // Rebuilds the toggles so the card picked for the failed create is no longer on.
                builderItemsCollectionView.Reload();
            }
        });
    }

    private void DisplayEditMenu(BuilderItem builderItem)
    {
        editMenu.gameObject.SetActive(true);
        editMenu.Configure(builderItem);
    }

    private void DismissEditMenu()
    {
        editMenu.gameObject.SetActive(false);
    }
}
