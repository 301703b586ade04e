using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class HUDCanvas : MonoBehaviour
{
    public GameObject hudItemPrefab;

    public float yAlignment;
    public float itemSpacing;

    /// <summary>
    /// One HUD row per entity name; picking up more of the same entity only raises that row's
    /// count.
    /// </summary>
    Dictionary<string, HUDItem> _hudItemByEntityName = new Dictionary<string, HUDItem>();

    void Start() 
    {
        var canvas = GetComponent<Canvas>();
        canvas.worldCamera = Camera.main;
        canvas.sortingLayerName = "HUD";
    }

    public void AddItem(ItemComponent item)
    {
        var entityName = item.entity.entityName;
        if (_hudItemByEntityName.ContainsKey(entityName))
        {
            _hudItemByEntityName[entityName].count++;
            return;
        }

        // Determine where the new item's display should go.
        var currentItemIndex = _hudItemByEntityName.Count;
        // Rows stack downward from yAlignment. With yAlignment 100 and itemSpacing 40, the third
        // row (index 2) sits at 100 - 80 = 20.
        var positionOffset = new Vector2(0, yAlignment + currentItemIndex * -itemSpacing);

        // Create a container for the display and count text.
        var hudItem = Instantiate(hudItemPrefab).GetComponent<HUDItem>();
        hudItem.transform.Translate(positionOffset);

        // Remove the "independent" display prefab, since we already have a new copy.
        DestroyImmediate(hudItem.display);

        // Register the new item in the HUD.
        _hudItemByEntityName[entityName] = hudItem;
        

        // Create a new per-HUD instance of the item's display prefab.
        var display = Instantiate(item.entity.display, Vector3.zero, Quaternion.identity);
        display.SetActive(true);
        // Clearing the tracks keeps the HUD copy from playing the entity's animations.
        display.GetComponent<Spine.Unity.SkeletonAnimation>().state.ClearTracks();
        display.GetComponent<Renderer>().sortingLayerName = "HUD";
        // Passing false keeps the local pose, so the display sits at the row's origin.
        display.transform.SetParent(hudItem.transform, false);
        hudItem.display = display;

        // Make the HUD item part of the HUD canvas.
        hudItem.transform.SetParent(transform, false);
    }

    public void RemoveItem(ItemComponent item, Vector2 worldPosition)
    {
        var entityName = item.entity.entityName;
        if (_hudItemByEntityName.ContainsKey(entityName))
        {
            var hudItem = _hudItemByEntityName[entityName];
            hudItem.count--;
            
            // Create a copy of the display and animate it.
            var animatedDisplay = Instantiate(hudItem.display, hudItem.transform.position, Quaternion.identity, transform.parent);
            StartCoroutine(AnimateDisplay(animatedDisplay, worldPosition));

            // Remove item from HUD if all instances collected.
            if (hudItem.count <= 0)
            {
                _hudItemByEntityName.Remove(entityName);
                // Rows lower than the removed one move up one slot to close the gap.
                ShiftUpItemsBelow(hudItem.transform.position.y);
                Destroy(hudItem.gameObject);
            }
        }
    }

    IEnumerator AnimateDisplay(GameObject animatedDisplay, Vector2 worldPosition)
    {
        var positioner = new BravoNo.VectorEaser(animatedDisplay.transform.position, worldPosition, 10f, BravoNo.EaseFunction.SoftStartAndEnd);

        while(!positioner.IsComplete())
        {
            animatedDisplay.transform.position = positioner.Update(Time.deltaTime);
            if (positioner.IsComplete())
            {
                Destroy(animatedDisplay);
            }
            yield return new WaitForFixedUpdate();
        }
    }

    void ShiftUpItemsBelow(float y)
    {
        foreach (var hudItem in _hudItemByEntityName.Values)
        {
            if (hudItem.transform.position.y < y)
            {
                // The spacing is multiplied by the canvas scale so the shift matches the
                // world-space gap between rows.
                var offset = new Vector2(0, itemSpacing * transform.localScale.y);
                hudItem.transform.Translate(offset);
            }
        }
    }

    public void RemoveAllItems()
    {
        // The dictionary is cleared only after the loop, because changing it during enumeration
        // throws.
        foreach (var hudItem in _hudItemByEntityName.Values)
        {
            Destroy(hudItem.gameObject);
        }
        _hudItemByEntityName.Clear();
    }
}
