/*
 * Manages the main entity toolbox and the family popup it can open. Start subscribes to its
 * toolbox listener's item selection. Selecting an item closes any open popup and, when the builder
 * manager returns a family group for that entity's name, opens a popup next to the toolbox. The
 * popup's selection event is wired back here, and its listener is set so that pressing a family
 * item starts a new entity. Choosing a family item while an entity is moving swaps the moving
 * entity for the chosen prefab.
 */
using UnityEngine;
using BravoNo;

public class MainToolbox : MonoBehaviour
{
    public GameObject entityFamilyToolboxPopupPrefab;

    private EntityToolbox _entityToolbox;
    public EntityToolbox entityToolbox
    {
        get
        {
            if (_entityToolbox == null) _entityToolbox = GetComponent<EntityToolbox>();
            return _entityToolbox;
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

    private EntityFamilyToolboxPopup _entityFamilyToolboxPopup;
    public EntityFamilyToolboxPopup entityFamilyToolboxPopup
    {
        get
        {
            return _entityFamilyToolboxPopup;
        }
    }

    /// <summary>
    /// The field is not cleared on dismiss, so this turns false once Unity has destroyed the popup,
    /// through the engine's overloaded null check.
    /// </summary>
    public bool IsFamilyPopupDisplayed { get { return entityFamilyToolboxPopup != null; } }

    // Start is called before the first frame update
    void Start()
    {
        entityToolbox.inputListener.onSelectEntityItem.AddListener(OnSelectEntityItem);
    }

    private void OnSelectEntityItem(EntityToolboxItem entityToolboxItem)
    {
        DismissFamilyPopup();

        string familyMemberName = entityToolboxItem.entityPrefab.GetEntityName();
        var entityGroup = builderManager.FamilyGroup(familyMemberName);
        // An entity with no family group opens no popup.
        if(entityGroup != null)
        {
            DisplayFamilyPopup(familyMemberName, entityGroup);
        }
    }

    private void DisplayFamilyPopup(string selectedFamilyMemberName, EntityGroup entityGroup)
    {
        var popupGO = Instantiate(entityFamilyToolboxPopupPrefab, Vector3.zero, Quaternion.identity, this.transform.parent);
        _entityFamilyToolboxPopup = popupGO.GetComponent<EntityFamilyToolboxPopup>();

        var toolboxRect = (this.transform as RectTransform).rect;
        var popupRect = (_entityFamilyToolboxPopup.transform as RectTransform).rect;
        // The popup sits half the toolbox width to the right and one toolbox height plus one popup
        // height up. For example, a 200 by 80 toolbox at (0, 0) with a 120-high popup puts the
        // popup at (100, 200).
        _entityFamilyToolboxPopup.transform.localPosition =
            this.transform.localPosition + new Vector3(toolboxRect.width / 2, toolboxRect.height + popupRect.height);

        var index = transform.parent.Children().IndexOf(this.gameObject);
        // Taking the toolbox's sibling index places the popup just before the toolbox in the
        // parent's child order, so the toolbox draws over it.
        _entityFamilyToolboxPopup.transform.SetSiblingIndex(index);

        _entityFamilyToolboxPopup.onSelectFamilyEntityItem.AddListener(OnSelectFamilyEntityItem);
        _entityFamilyToolboxPopup.entityToolbox.entityGroup = entityGroup;
        _entityFamilyToolboxPopup.selectedFamilyMemberName = selectedFamilyMemberName;
        // The popup's listener creates an entity as soon as an item is pressed, and pointing
        // toolboxParent at the popup lets it recognise itself, so its presses do not dismiss the
        // popup.
        _entityFamilyToolboxPopup.entityToolbox.inputListener.dragToCreateEntity = true;
        _entityFamilyToolboxPopup.entityToolbox.inputListener.toolboxParent = _entityFamilyToolboxPopup.transform;
    }

    private void OnSelectFamilyEntityItem(EntityToolboxItem item)
    {
        if (builderManager.entityMover.IsMoving)
        {
            // The current move ends first, and then a new move starts from the chosen prefab with
            // no existing tile object.
            builderManager.entityMover.EndMove(false);
            builderManager.entityMover.BeginMove(item.entityPrefab, null, false);
        }
    }

    public void DismissFamilyPopup()
    {
        if (_entityFamilyToolboxPopup != null)
        {
            Destroy(_entityFamilyToolboxPopup.gameObject);
        }
    }
}
