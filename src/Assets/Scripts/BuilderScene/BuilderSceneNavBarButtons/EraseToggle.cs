/*
 * Passes every change of its child Toggle, on or off, to BuilderScene.EraseButtonChanged without
 * the new value.
 */
using UnityEngine;
using UnityEngine.UI;

public class EraseToggle : BuilderSceneNavBarButton
{
    Toggle _toggle;
    EraseModeInputListener _eraseMoveInputListener;

    /// <summary>
    /// This caches the first Toggle under this object, which Awake subscribes to.
    /// </summary>
    public Toggle toggle
    {
        get
        {
            if (_toggle == null)
            {
                _toggle = GetComponentInChildren<Toggle>();
            }
            return _toggle;
        }
    }

    public EraseModeInputListener eraseModeInputListener
    {
        get
        {
            if (_eraseMoveInputListener == null)
            {
                _eraseMoveInputListener = FindObjectOfType<EraseModeInputListener>();
            }
            return _eraseMoveInputListener;
        }
    }

    void Awake()
    {
        toggle.onValueChanged.AddListener((bool v) =>
        {
            builderScene.EraseButtonChanged();
        });
    }
}
