/*
 * A picker listing candidate link targets at one coordinate. Start builds one toggle item per id,
 * showing each object's card sprite, ticks those already linked to linkingTileObject, and widens
 * the panel to fit. Later toggle changes are raised as OnObjectToggled with that item's id.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using BravoNo;

public class LinkedObjectsSelectUI : MonoBehaviour
{
    public delegate void LinkedObjectSelectEvent(string tileObjectId);

    /// <summary>
    /// Starts with an empty handler, so it can be invoked without a null check.
    /// </summary>
    public event LinkedObjectSelectEvent OnObjectToggled = (string tileObjectId) => { };

    public GameObject linkableObjectItemPrefab;
    public TileObject linkingTileObject;
    public List<string> tileObjectIds;
    public Coordinate coordinate;
    public BuilderManager builderManager;

    void Start()
    {
        var linkedTileObjectIds = builderManager.levelDefinition.LinkedTileObjectIds(linkingTileObject);

        foreach (string tileObjectId in tileObjectIds)
        {
            var tileObject = builderManager.levelDefinition.TileObjectWithId(tileObjectId);
            var item = Instantiate(linkableObjectItemPrefab, Vector3.zero, Quaternion.identity, transform);

            var iconTransform = item.transform.GetChild(0).Find("ButtonIcon");
            var iconImage = iconTransform.GetComponent<Image>();
            iconImage.sprite = BuilderManager.CardSprite(tileObject.name);
            iconImage.color = Color.white;

            var toggle = item.GetComponentInChildren<Toggle>();
            // isOn is set before the listener is attached, so the starting state raises nothing.
            // If there are no linked ids, every item starts off.
            toggle.isOn = linkedTileObjectIds != null ? linkedTileObjectIds.Contains(tileObjectId) : false;

            // Listeners get only the id, not the new value.
            toggle.onValueChanged.AddListener((bool arg) =>
            {
                OnObjectToggled(tileObjectId);
            });
        }

        var t = (RectTransform)transform;
        // Each item takes 44 units and 4 are added, so three items give 136. Only the width
        // changes.
        var width = 44 * tileObjectIds.Count + 4;
        t.sizeDelta = new Vector2(width, t.sizeDelta.y);
    }
}
