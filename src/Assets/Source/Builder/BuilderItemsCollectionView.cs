/*
 * Rebuilds a list of toggle cards from builderItems, all in one toggle group, and reports the item
 * whose toggle turns on through OnBuilderItemSelected. Callers set builderItems and the callback,
 * then call Reload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BravoNo;
using UnityEngine;
using UnityEngine.UI;

public class BuilderItemsCollectionView : MonoBehaviour
{
    public GameObject builderItemToggleButtonPrefab;
    public List<BuilderItem> builderItems;
    public BuilderItem selectedBuilderItem;
    public Action<BuilderItem> OnBuilderItemSelected;

    private ToggleGroup _toggleGroup;

    public ToggleGroup toggleGroup
    {
        get
        {
            if (_toggleGroup == null)
            {
                _toggleGroup = GetComponent<ToggleGroup>();
            }
            return _toggleGroup;
        }
    }
    
    /// <summary>
    /// An item whose id matches one in the list is preselected. Because its isOn is set after the
    /// listener is attached, the selection callback also fires.
    /// </summary>
    public void Reload(BuilderItem builderItemToSelect = null)
    {
        transform.DestroyChildren();
        selectedBuilderItem = null;
        foreach (BuilderItem builderItem in builderItems)
        {
            GameObject builderItemToggle = Instantiate(builderItemToggleButtonPrefab, Vector3.zero, Quaternion.identity, transform);
            Toggle toggle = builderItemToggle.GetComponent<Toggle>();
            toggle.group = toggleGroup;
            toggle.onValueChanged.AddListener(OnBuilderItemToggled);
            BuilderItemToggleButton builderItemToggleButton = builderItemToggle.GetComponent<BuilderItemToggleButton>();
            builderItemToggleButton.SetBuilderItem(builderItem);
            if (builderItemToSelect != null && builderItemToSelect.id == builderItem.id)
            {
                selectedBuilderItem = builderItem;
                toggle.isOn = true;
            }
        }
    }

    private void OnBuilderItemToggled(bool isOn)
    {
        // Turning a toggle on switches the group's previous one off, which calls here with false;
        // only the on call is handled.
        if (isOn)
        {
            // Reads the item from the group's first active toggle.
            selectedBuilderItem = toggleGroup.ActiveToggles().First().GetComponent<BuilderItemToggleButton>().builderItem;
            OnBuilderItemSelected?.Invoke(selectedBuilderItem);
        }
    }
}
