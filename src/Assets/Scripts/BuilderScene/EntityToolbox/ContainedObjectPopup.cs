/*
 * A popup for picking an object that a tile entity contains. Start sizes its EntityToolbox and
 * listens for selections. Each selection is re-raised through onSelectEntityItem, any open family
 * popup is closed, and a new family popup opens if the chosen entity belongs to a family group.
 * Picks made inside the family popup take the same path. The tile layer menu's key actions stay
 * disabled while a family popup is open, and every dismissal turns them back on.
 */
using UnityEngine;
using BravoNo;

public class ContainedObjectPopup : MonoBehaviour
{
    public GameObject pageNextButton;
    public GameObject deleteButton;
    public EntityToolbox entityToolbox;
    public GameObject containedObjectFamilyPopupPrefab;
    public EntityToolboxItemEvent onSelectEntityItem = new EntityToolboxItemEvent();
    public EntityToolboxItemEvent onRemoveContainedObject = new EntityToolboxItemEvent();

    BuilderManager _builderManager;
    EntityFamilyToolboxPopup _entityFamilyToolboxPopup;

    public BuilderManager builderManager
    {
        get
        {
            if (_builderManager == null)
            {
                _builderManager = FindObjectOfType<BuilderManager>();
            }
            return _builderManager;
        }
    }

    void Start()
    {
        // The next-page button appears only when the toolbox has more than one page. The toolbox's
        // right edge then moves in by 44 to make room; otherwise it stays flush.
        pageNextButton.SetActive(entityToolbox.MaxPageIndex() > 0);
        var offset = Vector2.zero;
        if (pageNextButton.activeSelf)
        {
            offset.x = -44;
        }
        entityToolbox.GetComponent<RectTransform>().offsetMax = offset;
        entityToolbox.inputListener.onSelectEntityItem.AddListener(OnSelectEntityItem);
    }

    void OnSelectEntityItem(EntityToolboxItem entityToolboxItem)
    {
        // Listeners hear the selection before the family popup is rebuilt.
        onSelectEntityItem.Invoke(entityToolboxItem);

        DismissFamilyPopup();
        var entityName = entityToolboxItem.entityPrefab.GetEntityName();
        var entityGroup = builderManager.FamilyGroup(entityName);
        if (entityGroup != null)
        {
            DisplayFamilyPopup(entityName, entityGroup);
        }
    }

    public void RemoveContainedObject()
    {
        // Disables the delete button, raises removal with a null item, and closes any family
        // popup.
        deleteButton.SetInteractable(false);
        onRemoveContainedObject.Invoke(null);
        DismissFamilyPopup();
    }

    void DisplayFamilyPopup(string selectedFamilyMemberName, EntityGroup entityGroup)
    {
        // Sits 50 units below this popup's origin and becomes its first child, so it draws behind
        // the other children.
        _entityFamilyToolboxPopup = Instantiate(containedObjectFamilyPopupPrefab, Vector3.zero, Quaternion.identity, transform).GetComponent<EntityFamilyToolboxPopup>();
        _entityFamilyToolboxPopup.transform.localPosition = new Vector3(0, -50);
        _entityFamilyToolboxPopup.onSelectFamilyEntityItem.AddListener(OnSelectFamilyEntityItem);
        _entityFamilyToolboxPopup.transform.SetAsFirstSibling();
        _entityFamilyToolboxPopup.entityToolbox.entityGroup = entityGroup;
        _entityFamilyToolboxPopup.selectedFamilyMemberName = selectedFamilyMemberName;

        // Key actions of the tile layer menu are paused while the family popup is open.
        builderManager.tileEditor.tileEditorUI.tileLayerMenu.onKeyDownActions.enabled = false;
    }

    void OnSelectFamilyEntityItem(EntityToolboxItem item)
    {
        // Reuses the main path, so choosing a family member closes this popup and opens a new one
        // for that member's group.
        OnSelectEntityItem(item);
    }

    void DismissFamilyPopup()
    {
        if (_entityFamilyToolboxPopup != null)
        {
            Destroy(_entityFamilyToolboxPopup.gameObject);
            _entityFamilyToolboxPopup = null;
        }

        // This runs even when no popup was open, so key actions are always turned back on here.
        builderManager.tileEditor.tileEditorUI.tileLayerMenu.onKeyDownActions.enabled = true;
    }
}
