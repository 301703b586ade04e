/*
 * Lays out a paged grid of entity buttons from an EntityGroup. RespaceItems fits as many cells as
 * the RectTransform allows with at least the minimum spacing, which sets the page size.
 * RefreshDisplayedEntities then rebuilds the item children for the current page with card sprite,
 * price and enabled state. Items whose entity placer count reaches the builder manager's limit are
 * disabled, both on rebuild and when onEntityCountUpdated fires, and PageLeft and PageRight wrap
 * around.
 */
using System.Collections.Generic;
using BravoNo;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(EntityToolboxInputListener))]
public class EntityToolbox : MonoBehaviour
{
    public EntityGroup entityGroup;
    public GameObject  itemPrefab;

    public float minimumHorizontalSpacing = 3.6f;
    public float minimumVerticalSpacing   = 3.6f;

    private EntityToolboxInputListener _inputListener;
    private BuilderManager             _builderManager;
    private int                        _itemsPerPage;
    private int                        _page;
    /// <summary>
    /// A working copy of the group's names, so removing debug-only entries in Start leaves the
    /// EntityGroup's own list untouched.
    /// </summary>
    private List<string>               _entityNames;
    
    /// <summary>
    /// Names on the current page; its first entry anchors the page recalculation after a resize.
    /// </summary>
    private List<string> _displayedEntityNames = new List<string>();
    private Dictionary<string, EntityToolboxItem> _toolboxItemByEntityName = new Dictionary<string, EntityToolboxItem>();

    public EntityToolboxInputListener inputListener
    {
        get
        {
            if (_inputListener == null)
            {
                _inputListener = GetComponent<EntityToolboxInputListener>();
            }

            return _inputListener;
        }
    }
    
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

    List<string> entityNames
    {
        get
        {
            if (_entityNames == null)
            {
                _entityNames = new List<string>(entityGroup.entityNames);
            }

            return _entityNames;
        }
    }

    private void Start()
    {
        // The hole entity is offered only in debug builds.
        if (!Debug.isDebugBuild)
        {
            entityNames.Remove("hole");
        }
        
        if (entityNames == null || entityNames.Count == 0)
        {
            this.LogWarning("Missing entities in entity group");
        }
        else
        {
            Refresh();
        }
        
        builderManager.entityPlacer.onEntityCountUpdated.AddListener(OnEntityCountUpdated);
    }

    private void OnEntityCountUpdated(string entityName, int count)
    {
        // Only limited entities shown on the current page react. The button stays enabled while
        // count is below the limit, so a limit of 1 and a count of 1 disables it.
        if (builderManager.entityLimitByName.ContainsKey(entityName))
        {
            if (_toolboxItemByEntityName.ContainsKey(entityName))
            {
                var toolboxItem = _toolboxItemByEntityName[entityName];
                var buttonEnabled = count < builderManager.entityLimitByName[entityName];
                toolboxItem.SetEnabled(buttonEnabled);
            }
        }
    }

    public EntityToolboxItem ToolboxItem(string entityName)
    {
        return _toolboxItemByEntityName[entityName];
    }

    public void Refresh()
    {
        RespaceItems();
        RefreshDisplayedEntities();
    }

    private void OnRectTransformDimensionsChange()
    {
        // Skips resizes until a page has been displayed.
        if (gameObject.activeInHierarchy && entityGroup != null && !_displayedEntityNames.IsEmpty())
        {
            Refresh();
        }
    }

    /// <summary>
    /// Updates spacing and sets _itemsPerPage
    /// </summary>
    private void RespaceItems()
    {
        var gridLayoutGroup        = GetComponent<GridLayoutGroup>();
        var rectTransformRect      = GetComponent<RectTransform>().rect;
        var availableWidth       = rectTransformRect.width;
        var horizontalPaddingTotal = gridLayoutGroup.padding.left + gridLayoutGroup.padding.right;
        var itemsPerRow          = Mathf.Floor((availableWidth - horizontalPaddingTotal) / gridLayoutGroup.cellSize.x);

        var horizontalSpacing = 0.0f;
        // Starts from the most cells that fit with no spacing, then drops one cell at a time until
        // the leftover space spread over the gaps reaches the minimum. For example, a width of 100
        // with 24-wide cells fits 4 with spacing 4/3; that is below 3.6, so 3 cells are used with
        // spacing 14. When only one cell fits, spacing stays 0.
        for (var i = itemsPerRow; i > 1 && horizontalSpacing < minimumHorizontalSpacing; i--)
        {
            horizontalSpacing = (availableWidth - horizontalPaddingTotal - (i * gridLayoutGroup.cellSize.x)) / (i - 1);
            itemsPerRow = i;
        }

        var availableHeight       = rectTransformRect.height;
        var verticalPaddingTotal = gridLayoutGroup.padding.top + gridLayoutGroup.padding.bottom;
        var itemsPerColumn      = Mathf.Floor((availableHeight - verticalPaddingTotal) / gridLayoutGroup.cellSize.y);

        var verticalSpacing = 0.0f;
        for (var i = itemsPerColumn; i > 1 && verticalSpacing < minimumVerticalSpacing; i--)
        {
            verticalSpacing = (availableHeight - verticalPaddingTotal - (i * gridLayoutGroup.cellSize.y)) / (i - 1);
            itemsPerColumn = i;
        }

        gridLayoutGroup.spacing = new Vector2(horizontalSpacing, verticalSpacing);

        // Rows times columns, so 3 by 2 gives 6 per page; the page is then recomputed so the first
        // visible name stays on screen.
        _itemsPerPage = Mathf.RoundToInt((float) itemsPerColumn * itemsPerRow);

        CalculatePage();
    }

    /// <summary>
    /// Sets _page
    /// </summary>
    private void CalculatePage()
    {
        if (_displayedEntityNames.IsEmpty())
        {
            _page = 0;
            return;
        }
        
        // Keeps the page containing the previously first displayed name: at 6 per page, index 7
        // gives page 1.
        var index = entityNames.IndexOf(_displayedEntityNames[0]);
        if (index > 0)
        {
            _page = index / _itemsPerPage;
        }
    }

    private List<string> EntityNamesForPage(int page)
    {
        // The last page may be partial: 14 names at 6 per page give page 2 a count of 2.
        var firstItemIndex = page * _itemsPerPage;
        var count          = ItemCountForPage(page);
        return entityNames.GetRange(firstItemIndex, count);
    }

    private int ItemCountForPage(int page)
    {
        return Mathf.Min(_itemsPerPage, (entityNames.Count - (page * _itemsPerPage)));
    }

    private void RefreshDisplayedEntities()
    {
        var entityNames = EntityNamesForPage(_page);
        RefreshDisplayedEntities(entityNames);
    }

    private void RefreshDisplayedEntities(List<string> entityNames)
    {
        // Every item is rebuilt from the prefab on each refresh, and the lookup used by
        // ToolboxItem and count updates covers only this page.
        transform.DestroyChildren();
        _displayedEntityNames.Clear();
        _toolboxItemByEntityName.Clear();

        foreach (var name in entityNames)
        {
            _displayedEntityNames.Add(name);
            var itemObj           = Instantiate(itemPrefab, Vector3.zero, Quaternion.identity, transform);
            var entityToolboxItem = itemObj.GetComponent<EntityToolboxItem>();
            _toolboxItemByEntityName[name] = entityToolboxItem;

            var entityPrefab = LevelEntityFactory.Instance.EntityPrefab(name);
            // Items missing a prefab or a card sprite stay in the grid, blacked out and without an
            // entityPrefab.
            if (entityPrefab != null)
            {
                var sprite = BuilderManager.CardSprite(name);
                if (sprite != null)
                {
                    entityToolboxItem.entityImage.sprite = sprite;
                    entityToolboxItem.entityPrefab = entityPrefab;

                    var price = BuilderContext.Instance.BuilderItemPrice(name);
                    entityToolboxItem.priceText.text = price > 0 ? price.ToString() : string.Empty;

                    if (builderManager.entityLimitByName.ContainsKey(name) && builderManager.entityPlacer.EntityCount(name) >= builderManager.entityLimitByName[name])
                    {
                        entityToolboxItem.SetEnabled(false);
                    }
                }
                else
                {
                    entityToolboxItem.entityImage.color = Color.black;
                    this.LogWarning("Missing sprite for " + name);
                }
            }
            else
            {
                entityToolboxItem.entityImage.color = Color.black;
                this.LogWarning("Missing prefab for " + name);
            }
        }
    }

    public void PageLeft()
    {
        _page--;
        if (_page < 0)
        {
            _page = MaxPageIndex();
        }

        RefreshDisplayedEntities();
    }

    public void PageRight()
    {
        _page++;
        if (_page > MaxPageIndex())
        {
            _page = 0;
        }

        RefreshDisplayedEntities();
    }

    public int MaxPageIndex()
    {
        // The ceiling of names over page size, minus one: 14 names at 6 per page give pages 0 to
        // 2.
        return Mathf.CeilToInt((float) entityNames.Count / _itemsPerPage) - 1;
    }
}

public class EntityToolboxItemEvent : UnityEngine.Events.UnityEvent<EntityToolboxItem>
{
}
