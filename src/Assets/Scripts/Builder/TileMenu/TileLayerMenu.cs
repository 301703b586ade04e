using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using BravoNo;
using BravoNo.UI;

/// <summary>
/// Component managing a list of "button tiles" representing each tile object entity within
/// a tile. A tile object may be represented by a corresponding entity image, or a black
/// button.
///
/// Toggle groups are used to ensure that a single item is always selected.
/// </summary>
[ExecuteInEditMode]
public class TileLayerMenu : MonoBehaviour
{
    public delegate void LayerChangedDelegate(TileObject tileObject);
    /// <summary>
    /// The empty default handler lets the event be raised without subscribers.
    /// </summary>
    public event LayerChangedDelegate OnLayerChanged = (tileObject) => { };

    public Tile tile;
    public Tile.Layer selectedLayer;
    public ToggleGroup toggleGroup;
    public GameObject layerButtonPrefab;

    private OnKeyDownActions _onKeyDownActions;
    private List<Toggle> _toggles = new List<Toggle>();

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

    private void OnEnable()
    {
        onKeyDownActions.enabled = true;
    }

    public void RefreshLayerButtons()
    {
        // A null or empty tile leaves the existing buttons as they are.
        if (tile == null || tile.objects.IsEmpty())
        {
            return;
        }
        
        transform.DestroyChildren();
        // _toggles follows tile.objects order, and SelectNextLayer relies on that order.
        _toggles.Clear();

        foreach (TileObject tileObject in tile.objects)
        {
            GameObject layerGameObject = Instantiate(
                layerButtonPrefab,
                Vector3.zero,
                Quaternion.identity,
                transform);
            LayerButton layerButton =
                layerGameObject.GetComponent<LayerButton>();
            layerButton.tileObject = tileObject;

            // Every LayerButton receives the toggle group reference
            Toggle toggle = layerButton.GetComponent<Toggle>();
            toggle.group = toggleGroup;

            // The selected button is the one matching the selected layer.
            if (tileObject.Layer == selectedLayer)
            {
                toggle.isOn = true;
            }

            toggle.onValueChanged.AddListener((value) =>
            {
                // Only the toggle being switched on reports, so each selection raises
                // OnLayerChanged once.
                if (value)
                {
                    selectedLayer = tileObject.Layer;
                    OnLayerChanged(tileObject);
                }
            });

            // An image placeholder is used to handle the case of destroyable entities, which
            // don't have a LevelEntity prefab with image.
            GameObject entityPrefab = LevelEntityFactory.Instance.EntityPrefab(tileObject.name);
            if (entityPrefab != null)
            {
                Sprite sprite = BuilderManager.CardSprite(tileObject.name);
                layerButton.entityImage.sprite = sprite;
            }
            else
            {
                // Black tint marks objects without an entity prefab.
                layerButton.entityImage.color = Color.black;
            }
            
            _toggles.Add(toggle);
        }
    }

    /// <summary>
    /// Rotates the selected button to select, in cyclical fashion, the
    /// previous tile object layer button in a tile.
    /// </summary>
    public void SelectNextLayer()
    {
        // Zero or one object gives nothing to rotate.
        if (tile.objects.Count <= 1) {
            return;
        }

        Toggle activeToggle = toggleGroup.ActiveToggles().First();
        int currentIndex = _toggles.IndexOf(activeToggle);

        // Wraps from the first button to the last. With three buttons, index 0 moves to 2 and
        // index 2 moves to 1.
        if (currentIndex == 0)
        {
            _toggles.Last().isOn = true;
        }
        else
        {
            _toggles[currentIndex - 1].isOn = true;
        }
    }
}
