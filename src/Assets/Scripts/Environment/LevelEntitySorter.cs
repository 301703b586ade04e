/*
 * Gives each level entity's renderers their draw order and sorting layer so that entities lower on
 * screen draw in front. Renderers are gathered lazily from the base list and from sibling
 * ISortedRendererProvider components into one map keyed by renderer. LateUpdate then recomputes
 * the order from the entity's centre each frame unless it is locked. Pooling moves the object to
 * the pool layer and clears the cache, so the next use gathers renderers again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Object = UnityEngine.Object;
using UnityEngine;
using UnityEngine.Events;
using BravoNo;

public class LevelEntitySorter : EntityComponent
{
    /// <summary>
    /// Order steps per world unit of height; with 100, an entity at y = 2.34 gets order -234 and
    /// one at y = -1.5 gets 150.
    /// </summary>
    private const int SORTING_ORDER_SEPARATION = 100; // if entries are directly below another

    [ReadOnly]
    public string sortingLayerName;
    [ReadOnly]
    public int sortingOrder;
    /// <summary>
    /// Subtracted from the centre height before setting the transform's z.
    /// </summary>
    public float sortFudge;
    public List<Renderer> baseRenderers;
    /// <summary>
    /// When true, LateUpdate leaves the sorting order alone; OnPool restores the value captured in
    /// Awake.
    /// </summary>
    public bool lockSortingOrder;

    private bool _defaultLockSortingOrder;
    /// <summary>
    /// Keyed by renderer so that a later source replaces an earlier entry for the same renderer;
    /// _sortedRenderers is the ordered copy used to assign orders.
    /// </summary>
    private Dictionary<Renderer, SortedRenderer> _sortedRenderersByRenderer = new Dictionary<Renderer, SortedRenderer>();
    private List<SortedRenderer> _sortedRenderers = new List<SortedRenderer>();
    private Constants.Layer _defaultLayer;

    public StringEvent onSortingLayerUpdated = new StringEvent();
    public LayerEvent onObjectLayerUpdated = new LayerEvent();

    public static int SortingOrderForPosition(Vector2 position)
    {
        return Mathf.RoundToInt(position.y * -SORTING_ORDER_SEPARATION);
    }

    #region - Lifecycle -

    /// <summary>
    /// Captures the prefab's lock setting and layer so that pooling can restore them.
    /// </summary>
    private void Awake()
    {
        _defaultLockSortingOrder = lockSortingOrder;
        _defaultLayer = (Constants.Layer)gameObject.layer;
    }

    public override void OnUnpooled()
    {
        base.OnUnpooled();
        UpdateObjectLayer(_defaultLayer);
    }

    public override void OnPool()
    {
        base.OnPool();
        UpdateObjectLayer(Constants.Layer.EntityPool);
        lockSortingOrder = _defaultLockSortingOrder;
        _sortedRenderersByRenderer.Clear();
        _sortedRenderers.Clear();
    }

    #endregion

    /// <summary>
    /// Base renderers are added first, and provider entries then overwrite them per renderer.
    /// Entries are sorted by priority with instance id as the tie-break, which keeps the sequence
    /// stable between rebuilds. Layers are then applied, and listeners receive the map.
    /// </summary>
    public void ResortRenderers()
    {
        _sortedRenderersByRenderer.Clear();
        _sortedRenderers.Clear();

        if (baseRenderers != null)
        {
            foreach (var renderer in baseRenderers)
            {
                _sortedRenderersByRenderer[renderer] = new SortedRenderer(renderer, SortedRenderer.Priority.Default);
            }
        }

        var sortedRendererProviders = entity.GetComponents<ISortedRendererProvider>();
        foreach (var provider in sortedRendererProviders)
        {
            var sortedRenderers = provider.SortedRenderers();
            if (sortedRenderers != null)
            {
                foreach (var sortedRenderer in sortedRenderers)
                {
                    _sortedRenderersByRenderer[sortedRenderer.renderer] = sortedRenderer;
                }
            }
        }
        _sortedRenderers.AddRange(_sortedRenderersByRenderer.Values);
        _sortedRenderers.Sort((a, b) =>
        {
            var priorityResult = a.priority.CompareTo(b.priority);
            return priorityResult == 0 ? a.renderer.GetInstanceID().CompareTo(b.renderer.GetInstanceID()) : priorityResult;
        });

        UpdateSortedRenderersSortingLayer();

        var sortedRendererListeners = entity.GetComponents<ISortedRendererListener>();
        foreach (var sortedRendererListener in sortedRendererListeners)
        {
            sortedRendererListener.OnSortedRenderersDidUpdate(_sortedRenderersByRenderer);
        }
    }

    /// <summary>
    /// The ordered list is built from the map's values, so it holds at most one entry per renderer
    /// and the loop stops at the first match.
    /// </summary>
    public void RemoveRenderer(Renderer renderer)
    {
        _sortedRenderersByRenderer.Remove(renderer);
        foreach (var sortedRenderer in _sortedRenderers.ToArray())
        {
            if (sortedRenderer.renderer == renderer)
            {
                _sortedRenderers.Remove(sortedRenderer);
                break;
            }
        }
    }

    protected virtual void LateUpdate()
    {
        UpdateSortingOrder();
    }

    /// <summary>
    /// Also writes z from the centre height, then derives the order from the transform position,
    /// whose y is unchanged.
    /// </summary>
    public void UpdateSortingOrder()
    {
        if (lockSortingOrder)
        {
            return;
        }

        EnsureSortedRenderersExist();

        var newZAxis = entity.WorldCenter().y - sortFudge;
        transform.position = transform.position.With(z: newZAxis);
        var nextSortingOrder = SortingOrderForPosition(transform.position);
        UpdateSortingOrder(nextSortingOrder);
    }

    public void UpdateSortingOrder(int sortingOrder)
    {
        // The stored sortingOrder is always taken from the transform position; the argument is
        // only used as the base for the per-renderer offsets below.
        this.sortingOrder = SortingOrderForPosition(transform.position);

        // Renderers without a custom order get consecutive orders in sorted sequence, so a base of
        // -234 gives -234, -233 and -232 to three of them; custom-ordered renderers use no offset
        // step.
        var counter = 0; // override each renderer separately when there are multiple
        var rendererToRemove = new List<SortedRenderer>();
        foreach (var sortedRenderer in _sortedRenderers)
        {
            //An error was thrown one night that a renderer was null. No idea why. Delete any that are null and keep going.
            if(sortedRenderer.renderer == null)
            {
                rendererToRemove.Add(sortedRenderer);
            }
            else if (sortedRenderer.CustomSortOrder != null)
            {
                sortedRenderer.renderer.sortingOrder = sortedRenderer.CustomSortOrder(sortedRenderer.renderer);
            }
            else
            {
                sortedRenderer.renderer.sortingOrder = sortingOrder + counter;
                ++counter;
            }
        }
        // Null renderers are removed only after the loop, since removing them while enumerating
        // the list would throw.
        foreach(var removeRenderer in rendererToRemove)
        {
            _sortedRenderers.Remove(removeRenderer);
        }
    }

    /// <summary>
    /// If an entity has no renderers at all, the map stays empty and a rebuild is attempted on
    /// every call.
    /// </summary>
    private void EnsureSortedRenderersExist()
    {
        // Created when not set.
        if (_sortedRenderersByRenderer.IsEmpty())
        {
            ResortRenderers();
        }
    }


    #region - Sorting Layers -

    public void UpdateSortingLayer(Tile.Layer tileObjectLayer)
    {
        UpdateSortingLayer(Constants.SortingLayerName(tileObjectLayer));
    }

    public void UpdateSortingLayer(string sortingLayerName, bool forceSortingLayer = false)
    {
        EnsureSortedRenderersExist();
        this.sortingLayerName = sortingLayerName;
        UpdateSortedRenderersSortingLayer(forceSortingLayer);
        onSortingLayerUpdated.Invoke(sortingLayerName);
    }

    /// <summary>
    /// Renderers that lock their sorting layer keep it unless forceSortingLayer is set.
    /// </summary>
    private void UpdateSortedRenderersSortingLayer(bool forceSortingLayer = false)
    {
        foreach (var sortedRenderer in _sortedRenderersByRenderer.Values)
        {
            if (!sortedRenderer.lockSortingLayer || forceSortingLayer)
            {
                sortedRenderer.renderer.sortingLayerName = sortingLayerName;
            }
        }
    }

    #endregion

    #region - Object Layers - 

    /// <summary>
    /// Moves this object and each sorted renderer's object to the layer, since renderers can sit on
    /// child objects that would otherwise keep the old layer.
    /// </summary>
    public void UpdateObjectLayer(Constants.Layer layer)
    {
        EnsureSortedRenderersExist();
        gameObject.layer = (int)layer;
        foreach (var sortedRenderer in _sortedRenderersByRenderer.Values)
        {
            sortedRenderer.renderer.gameObject.layer = (int)layer;
        }
        onObjectLayerUpdated.Invoke(layer);
    }

    #endregion

    public bool IsAboveGround()
    {
        return Constants.AboveGroundSortingLayerNames.Contains(sortingLayerName);
    }
}

public static class LevelEntitySorterExtensions
{
    /// <summary>
    /// Both entities need a sorter; two entities are on the same plane when both are above ground
    /// or both are not.
    /// </summary>
    public static bool IsOnSamePlane(this LevelEntity self, LevelEntity otherEntity)
    {
        return self.sorter != null && otherEntity.sorter != null && (self.sorter.IsAboveGround() == otherEntity.sorter.IsAboveGround());
    }
}
