/*
 * Wraps a toolbox that shows one entity family, re-raising its item selections through
 * onSelectFamilyEntityItem and remembering the selected member's name. Hotkeys pick a member by
 * the key's position in the first OnKeyDownActions entry. Tab cycles to the next member and wraps
 * to the first.
 */
using System.Collections.Generic;
using System.Linq;
using BravoNo.UI;
using UnityEngine;

public class EntityFamilyToolboxPopup : MonoBehaviour
{
    public EntityToolbox entityToolbox;
    public EntityToolboxItemEvent onSelectFamilyEntityItem = new EntityToolboxItemEvent();
    [ReadOnly]
    public string selectedFamilyMemberName;
    
    private OnKeyDownActions _onKeyDownActions;
    public OnKeyDownActions onKeyDownActions
    {
        get
        {
            if (_onKeyDownActions == null)
            {
                _onKeyDownActions = GetComponent<OnKeyDownActions>();
            }

            return _onKeyDownActions;
        }
    }

    private void Start()
    {
        entityToolbox.inputListener.onSelectEntityItem.AddListener(OnSelectEntityItem);
    }

    private void OnSelectEntityItem(EntityToolboxItem entityToolboxItem)
    {
        onSelectFamilyEntityItem.Invoke(entityToolboxItem);
        selectedFamilyMemberName = entityToolboxItem.entityPrefab.GetEntityName();
    }
    
    public void OnHotkeyPressed(KeyCode keyCode)
    {
        // A key's position maps to a list position: the third listed key selects the third family
        // member, if the family has one.
        var index = onKeyDownActions.keyDownActionEntries[0].keyCodes.ToList().IndexOf(keyCode);
        if (index >= 0 && index < entityToolbox.entityGroup.entityNames.Count)
        {
            SelectEntityName(entityToolbox.entityGroup.entityNames[index]);
        }
    }

    private void SelectEntityName(string entityName)
    {
        EntityToolboxItem entityToolboxItem;
        // ToolboxItem throws KeyNotFoundException for names with no displayed item, and that case
        // is treated as a no-op.
        try
        {
            entityToolboxItem = entityToolbox.ToolboxItem(entityName);
        }
        catch (KeyNotFoundException)
        {
            return;
        }
        OnSelectEntityItem(entityToolboxItem);
    }

    public void OnTabPressed(KeyCode keyCode)
    {
        var entityNames = entityToolbox.entityGroup.entityNames;
        // Does nothing until a member has been selected; from the last member it wraps to index 0.
        var index       = entityNames.IndexOf(selectedFamilyMemberName);
        if (index < 0)
        {
            return;
        }

        index += 1;
        if (index >= entityNames.Count)
        {
            index = 0;
        }
        
        SelectEntityName(entityNames[index]);
    }
}
