using System.Linq;
using UnityEngine;
using BravoNo;
using UnityEngine.UI;

/// <summary>
/// This component handles interaction between two UI elements:
/// 
///   - A list of tile object buttons are populated in the tile
///   menu, which configures the editor functionality for a single
///   entity in a tile.
///
///   - A secondary panel with options associated with the entity that is
///   selected from the menu.
///
/// This component also provides the methods for accessing TileObjectOptionConfigProviders
/// (used to configure the tile menu) for newly instantiated entities.
/// </summary>
public class TileEditor : MonoBehaviour, ITileEditor, IBuilderEditor
{
    /// <summary>
    /// When set, DebugLog messages are written; otherwise they are dropped.
    /// </summary>
    public bool debugLog;
    public GameObject secondaryEditor;

    private bool _isEditing;

    [ReadOnly]
    public Tile tile;
    private BuilderManager _builderManager;
    private TileEditorUI _tileEditorUI;

    public bool IsEditing { get { return _isEditing; } }
    public BuilderManager builderManager
    {
        get
        {
            if (_builderManager == null)
            {
                _builderManager = GetComponent<BuilderManager>();
            }
            return _builderManager;
        }
    }
    public TileEditorUI tileEditorUI
    {
        get
        {
            return _tileEditorUI;
        }
    }

    private void DebugLog(string message)
    {
        if (debugLog)
        {
            this.Log(message);
        }
    }

    private void LateUpdate()
    {
        if (IsEditing)
        {
            // The UI is repositioned every frame half a unit below the tile's center.
            _tileEditorUI.transform.position = DesiredPosition();
            // Force the anchoredPosition3D.z to 0, in case the a TileObjectMenu
            // option sets this to a non 0 value.
            _tileEditorUI.rectTransform.anchoredPosition3D =
                _tileEditorUI.rectTransform.anchoredPosition3D.With(z: 0);
        }
    }

    private Vector2 DesiredPosition()
    {
        Vector2 offset = new Vector2(0, -0.5f);
        return builderManager.environment.CenterForCoordinate(tile.coordinate) + offset;
    }

    #region ITileEditor

    /// <summary>
    /// Activates the UI editor and displays it adjacent to the tile being edited.
    /// Initializes the tile and linked object files to highlight. Also resizes
    /// and positions tile highlight to reflect editing mode.
    /// </summary>
    /// <param name="tile">The tile to edit.</param>
    public void BeginEditing(Tile tile)
    {
        DebugLog("Begin editing");
        // Set before the UI exists, so LateUpdate starts positioning it from the next frame.
        _isEditing = true;
        this.tile = tile;
        // Objects are sorted before the UI is configured with this tile.
        tile.SortObjects();
        FocusOnTile();
        // Add the uiPrefab to the UICanvas
        _tileEditorUI = Object.Instantiate(
            Resources.Load<GameObject>("Prefabs/Builder/TileEdit/TileEditorUI"),
            UICamera.canvas.transform).GetComponent<TileEditorUI>();

        // Move UI so that it is directly above the environment input listener. This makes it visible to the
        // user (which it wouldn't if it was below the detection button for ground objects).
        EnvironmentInputListener inputListener = FindObjectOfType<EnvironmentInputListener>();
        // Requires an EnvironmentInputListener that is a direct child of the canvas. Index + 1
        // places the UI just after it in draw order.
        int siblingIndex = UICamera.canvas.transform.Children().IndexOf(inputListener.gameObject);
        _tileEditorUI.transform.SetSiblingIndex(siblingIndex + 1);
        _tileEditorUI.Configure(tile);
    }

    public void FocusOnTile()
    {
        // All tiles are dimmed first, so the highlight is applied to this tile last.
        builderManager.DimTiles();
        builderManager.HighlightTile(tile);
    }

    /// <summary>
    /// Destroys UI components related to editing a tile, resizes the highlight back to
    /// the original size, and resets all lists back to an empty state.
    /// </summary>
    public void EndEditing()
    {
        DebugLog("End editing");
        _isEditing = false;
        // secondaryEditor is a public field, so it may or may not be assigned; it is destroyed and
        // cleared only when set.
        if (secondaryEditor != null)
        {
            Destroy(secondaryEditor);
            secondaryEditor = null;
        }

        if (_tileEditorUI != null)
        {
            Destroy(_tileEditorUI.gameObject);
            _tileEditorUI = null;
        }
        // Restores highlighting across tiles after FocusOnTile dimmed them.
        builderManager.HighlightTiles();
    }
    #endregion
}
