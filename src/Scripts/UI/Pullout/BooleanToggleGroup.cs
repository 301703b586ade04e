/*
 * Treats a two-toggle settings group as a boolean, where the toggle at index 1 means on and index
 * 0 means off.
 */
using UnityEngine;
using UnityEngine.Events;

public class BooleanToggleGroup : SettingsToggleGroup
{
    bool _isOn = false;
    public bool isOn { get { return _isOn; } }
    public BoolEvent onBooleanChanged = new BoolEvent();

    public void SetIsOn(bool isOn)
    {
        // Only turns a toggle on; _isOn changes and onBooleanChanged fires through the resulting
        // OnToggle callback, not here.
        toggles[isOn ? 1 : 0].isOn = true;
    }

    protected override void OnToggle(bool isOn)
    {
        base.OnToggle(isOn);
        if(isOn)
        {
            _isOn = toggleIndex == 1;
            onBooleanChanged.Invoke(_isOn);
        }
    }
}
