/*
 * Joins the Toggle children under this object into a Unity ToggleGroup and reports the index of
 * the active one. The list is built on first access, which also subscribes OnToggle to each
 * toggle. onIntChanged fires only when a toggle turning on yields an index different from the
 * stored one.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class SettingsToggleGroup : MonoBehaviour
{
    public int toggleIndex;
    List<Toggle> _toggles;
    public List<Toggle> toggles
    {
        get
        {
            if (_toggles == null)
            {
                InitToggles();
            }
            return _toggles;
        }
    }

    ToggleGroup _toggleGroup;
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
    public IntEvent onIntChanged = new IntEvent();

    void InitToggles()
    {
        _toggles = GetComponentsInChildren<Toggle>().ToList();
        foreach (var toggle in toggles)
        {
            toggle.group = toggleGroup;
            toggle.onValueChanged.AddListener(OnToggle);
        }
    }

    public void SetToggleIndex(int index)
    {
        toggleIndex = index;
        toggles[index].isOn = true;
    }

    protected virtual void OnToggle(bool isOn)
    {
        if (isOn)
        {
            var oldIndex = toggleIndex;
            // The index is the first active toggle's position in GetComponentsInChildren order, so
            // the third child toggle gives 2.
            toggleIndex = toggles.IndexOf(toggleGroup.ActiveToggles().First());
            if (toggleIndex != oldIndex)
            {
                onIntChanged.Invoke(toggleIndex);
            }
        }
    }
}
