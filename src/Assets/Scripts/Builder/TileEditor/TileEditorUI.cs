/*
 * Keeps a tile's layer menu and object menu in step while one tile is being edited. Configure
 * stores the tile, selects its last object in both menus, clears that tile's movement-line
 * highlights and rebuilds both menus. Events subscribed in OnEnable and removed in OnDisable drive
 * later changes: picking a layer points the object menu at that object, and deleting an object
 * either ends editing or reconfigures around the new last object.
 */
using System.Linq;
using BravoNo;
using BravoNo.UI;
using UnityEngine;

/// <summary>
/// Implements the TileEditor UI behavior within PlatformerBuilderScene. A TileEditorUI
/// instance is created by the TileEditor component when a tile is selected in edit mode.
///
/// This component manages the child components TileMenu, TileObjectMenu, TileObjectOptionConfigProvider instances,
/// and the child components of each dropped tile.
/// </summary>
public class TileEditorUI : MonoBehaviour
{
    // Components
    public TileLayerMenu tileLayerMenu;
    public TileObjectMenu tileObjectMenu;
    private BuilderManager _builderManager;
    private RectTransform _rectTransform;
    private Tile _tile;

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
    
    public RectTransform rectTransform
    {
        get
        {
            if (_rectTransform == null)
            {
                _rectTransform = GetComponent<RectTransform>();
            }
            return _rectTransform;
        }
    }

    public void Configure(Tile tile)
    {
        _tile = tile;
        // Last() throws on an empty list, so Configure needs a tile with at least one object; the
        // last object starts selected.
        TileObject lastTileObject = tile.objects.Last();

        tileLayerMenu.tile = tile;
        tileLayerMenu.selectedLayer = lastTileObject.Layer;
        tileObjectMenu.tileObject = lastTileObject;
        tileObjectMenu.entityTracker = builderManager.environment;

        // _tile is assigned above first, so this clears the new tile's highlights; RefreshOptions
        // then re-highlights only the selected entity.
        ResetTileFocus();
        tileLayerMenu.RefreshLayerButtons();
        tileObjectMenu.RefreshOptions();
    }
    
    // MonoBehavior

    private void OnEnable()
    {
        tileLayerMenu.OnLayerChanged += OnLayerChanged;
        tileObjectMenu.OnTileObjectDeleted += OnTileObjectDeleted;

        // OnEnable runs when the prefab is instantiated, before Configure, while tile and
        // tileObject are null; each call here then returns early.
        ResetTileFocus();
        tileLayerMenu.RefreshLayerButtons();
        tileObjectMenu.RefreshOptions();
    }

    private void OnLayerChanged(TileObject tileObject)
    {
        builderManager.DimCoordinatesExcept(_tile.coordinate);
        ResetTileFocus();
        tileObjectMenu.tileObject = tileObject;
        tileObjectMenu.RefreshOptions();
    }

    private void ResetTileFocus()
    {
        // Unhighlight linked objects in the previously selected tile.
        if (_tile != null && builderManager != null)
        {
            // Passing false turns off the movement-line highlights for every entity at this
            // coordinate.
            builderManager.SetPositionalMovementLinesHighlighted(
                _tile.coordinate,
                false);
        }
    }

    private void AlphaOutEntitiesAboveSelected()
    {
        int selectedIndex = _tile.objects.IndexOf(tileObjectMenu.tileObject);
        if (selectedIndex != _tile.objects.LastIndex())
        {
            for (int i = selectedIndex + 1; i < _tile.objects.Count; i++)
            {
                TileObject tileObject = _tile.objects[i];
                builderManager.AlphaTileObjectId(tileObject.id, 0.25f);
            }
        }
    }

    private void OnTileObjectDeleted()
    {
        if (_tile.objects.IsEmpty())
        {
            // With no objects left there is nothing to select, so the whole editor is closed,
            // which destroys this UI.
            builderManager.tileEditor.EndEditing();
        }
        else
        {
            builderManager.SetPositionalMovementLinesHighlighted(
                _tile.coordinate,
                false);
            Configure(_tile);
            tileLayerMenu.RefreshLayerButtons();
            tileObjectMenu.RefreshOptions();
        }
    }

    private void OnDisable()
    {
        // Highlights are cleared while _tile is still set, so lines do not stay lit after this UI
        // is disabled or destroyed.
        this.ResetTileFocus();
        tileLayerMenu.OnLayerChanged -= OnLayerChanged;
        tileObjectMenu.OnTileObjectDeleted -= OnTileObjectDeleted;
    }
}
