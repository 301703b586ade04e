using System.Collections.Generic;
using UnityEngine;
using BravoNo;

/// <summary>
/// Component that is instantiated by the TileEditor when a tile is selected in edit mode.
///
/// Individual tile object editor options are instantiated and sorted based on the configuration
/// found in that entity's TileObjectOptionConfigProvider components.
/// </summary>
public class TileObjectMenu : MonoBehaviour, ITileObjectOptionDelegate
{
    public delegate void TileObjectMenuDelegate();
    /// <summary>
    /// The empty default handler lets the event be raised without subscribers.
    /// </summary>
    public event TileObjectMenuDelegate OnTileObjectDeleted = () => { };

    public TileObject tileObject;
    public ILevelEntityTracker entityTracker;
    public DeleteOption deleteOption;
    public GameObject tileStretcherUIPrefab;

    [ReadOnly]
    public GameObject submenu;

    private BuilderManager _builderManager;
    private TileStretcherUI _tileStretcherUI;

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
    #region MonoBehaviour

    private void Start()
    {
        deleteOption.tileObjectOptionDelegate = this;
    }

    private void LateUpdate()
    {
        if (_tileStretcherUI != null) {
            // Follows the tile object's start coordinate every frame.
            _tileStretcherUI.transform.position = tileObject.startCoordinate.ToVector2();
        }
    }

    #endregion

    #region UI

    /// <summary>
    /// Removes whatever submenu is currently being displayed.
    /// </summary>
    public void DismissSubmenu()
    {
        if (submenu != null)
        {
            Destroy(submenu);
        }
    }

    #endregion

    #region Display Options

    /// <summary>
    /// 1. Destroys previous menu option children.
    /// 2. Ingests all tile object option configurations from the selected tileObject.
    /// 3. Instantiates menu options in ascending order of priority.
    /// </summary>
    public void RefreshOptions()
    {
        // Returns before anything is cleared, so the current options stay.
        if (entityTracker == null || tileObject == null) {
            return;
        }

        // Temporarily detach the delete button to prevent clearing it.
        deleteOption.transform.SetParent(null, false);
        
        transform.DestroyChildren();
        // Pending stretch changes are committed before the stretcher is destroyed.
        RemoveTileStretcher();

        // Reattach the delete button after menu items are cleared.
        deleteOption.transform.SetParent(transform, false);

        LevelEntity entity = entityTracker.EntityWithObjectId(tileObject.id);

        // A missing entity leaves the menu holding only the delete button.
        if (entity == null)
        {
            this.LogError("Missing entity for tileObject: " + tileObject.Description);
            return;
        }

        deleteOption.entity = entity;

        List<ITileObjectOptionConfigProvider> providers =
            new List<ITileObjectOptionConfigProvider>(
                entity.GetComponents<ITileObjectOptionConfigProvider>());
        List<TileObjectOptionConfig> configs =
            new List<TileObjectOptionConfig>();
        foreach (ITileObjectOptionConfigProvider provider in providers)
        {
            TileObjectOptionConfig[] providerConfigs = provider.TileObjectOptions();
            if (providerConfigs != null)
            {
                configs.AddRange(providerConfigs);
            }
        }
        // Ascending priority. List.Sort is unstable, so options with equal priority may appear in
        // any order.
        configs.Sort((TileObjectOptionConfig a, TileObjectOptionConfig b) => {
            return a.priority.CompareTo(b.priority);
        });

        foreach (TileObjectOptionConfig config in configs)
        {
            GameObject button = Instantiate(config.buttonPrefab, Vector3.zero, Quaternion.identity, transform);
            TileObjectOption option = button.GetComponentInChildren<TileObjectOption>();
            option.entity = entity;
            option.tileObjectOptionDelegate = this;
        }

        // Custom functionality for stretchin / shrinking a tile height.
        if (!tileObject.IsSpecial &&
            !builderManager.entityLimitByName.ContainsKey(tileObject.name)
            && !tileObject.name.Contains("saw_rotating")
            && tileObject.name != "piston")
        {
            DisplayTileStretcher();
        }
        
        builderManager.SetPositionalMovementLineHighlighted(entity, true);
    }

    #endregion

    #region ITileObjectOptionDelegate

    void ITileObjectOptionDelegate.OnEntityUpdate(TileObjectOption option)
    {
        // Deletion raises OnTileObjectDeleted. Any other update refreshes every child, each of
        // which needs a TileObjectOption on its root object.
        if (option == deleteOption)
        {
            OnTileObjectDeleted();
        }
        else
        {
            foreach (GameObject child in transform.Children())
            {
                child.GetComponent<TileObjectOption>().UpdateAppearance();
            }
        }
    }

    #endregion

    #region Custom Content

    /// <summary>
    /// Displays a vertical tile stretcher allowing the user to scale the height of
    /// an entity based on the direction and speed of the player swipe.
    /// </summary>
    private void DisplayTileStretcher()
    {
        LevelEntity entity = entityTracker.EntityWithObjectId(tileObject.id);

        // At most one stretcher exists. An existing one is kept without changing its entity.
        if (_tileStretcherUI == null)
        {
            _tileStretcherUI = Instantiate(
                    tileStretcherUIPrefab,
                    Vector2.zero,
                    Quaternion.identity,
                    builderManager.moveAndEditInputListener.transform)
                .GetComponent<TileStretcherUI>();
            _tileStretcherUI.transform.position = tileObject.startCoordinate.ToVector2();
            _tileStretcherUI.entity = entity;
        }
    }

    private void RemoveTileStretcher()
    {
        if (_tileStretcherUI != null)
        {
            _tileStretcherUI.CommitUpdates();
            Destroy(_tileStretcherUI.gameObject);
        }
        // Cleared even when no stretcher existed.
        _tileStretcherUI = null;
    }

    private void OnDisable()
    {
        RemoveTileStretcher();
    }

    #endregion
}
