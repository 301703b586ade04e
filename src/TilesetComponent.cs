/*
 * Base for components that pick a sprite from which sides of a tile connect to their neighbors.
 * UpdateTileset sets directionsString from the overridable DirectionsString and loads the sprite
 * named from the base asset, the theme and that string. It then rebuilds optional corner sprites
 * as child objects registered with the entity's sorter. Subclasses override DirectionsString,
 * ShouldConnectWithTile and the update steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Events;
using BravoNo;

#pragma warning disable 0109
public partial class TilesetComponent : EntityComponent, ISortedRendererProvider {
    public string baseAssetName;
    /// <summary>
    /// Joined directly to every Resources.Load path, so it must end with a slash.
    /// </summary>
    public string resourceBaseFolder = "Sprites/";
    /// <summary>
    /// Set by each UpdateTileset call and read afterwards by sprite naming and corner creation.
    /// </summary>
    [ReadOnly] public string directionsString;
    [Tooltip("The sprite display prefab to use for corner sprites. Leave unset if tileset does not use corners.")] public GameObject cornerSpriteDisplayPrefab;
    /// <summary>
    /// Holds at most one corner renderer per diagonal; entries are destroyed and cleared before new
    /// ones are made.
    /// </summary>
    protected Dictionary<Direction8, SpriteRenderer> _cornerSpriteDisplayByDirection;

    public TilesetComponent() {
        cornerOffset = Vector2.zero;
        _cornerSpriteDisplayByDirection = new Dictionary<Direction8, SpriteRenderer>(4);
    }
    public override void OnPool() {
        base.OnPool();
        // Corner objects are destroyed so a pooled entity does not carry them into its next use.
        RemoveCornerSpriteDisplays();
    }
    /// <summary>
    /// DirectionsString must run first because SpriteName and UpdateCorners read the stored string.
    /// </summary>
    public virtual void UpdateTileset(IEntityTracker tracker, Level.Theme theme) {
        this.directionsString = DirectionsString(tracker);

        string spriteName = SpriteName(theme);
        UpdateSprite(spriteName);

        UpdateCorners(tracker, theme);
    }
    protected virtual void UpdateSprite(string spriteName) {
        // A sprite that is not found loads as null and leaves the renderer without a sprite.
        Sprite sprite = Resources.Load<Sprite>(resourceBaseFolder + spriteName);
        entity.spriteRenderer.sprite = sprite;
    }
    public string SpriteName(Level.Theme theme) {
        string themeString = ThemeAssetString(theme);
        // E.g. base asset "rock", theme text "desert" and directions "ne" give "rock_desert_ne".
        return $"{baseAssetName}_{themeString}_{directionsString}";
    }
    protected string ThemeAssetString(Level.Theme theme) {
        TileObject tileObject = entity.tileObject;
        // A SkinType above zero overrides the level theme for this tile.
        return tileObject.SkinType > 0 ? TileObject.AssetNameForThemeSkinType((TileObject.ThemeSkinType)tileObject.SkinType) : Level.AssetNameForTheme(theme);
    }
    #region Directions
    protected virtual string DirectionsString(IEntityTracker tracker) {
        return string.Empty;
    }
    #endregion
    #region Helpers
    public virtual bool ShouldUseTileset() {
        return true;
    }
    protected virtual bool ShouldConnectWithTile(Tile tile, IEntityTracker tracker) {
        return true;
    }
    #endregion
    #region Corners

    /// <summary>
    /// Does nothing without a corner prefab. With one, old corners are always removed, new ones are
    /// added only when a tracker exists, and the sorter is refreshed so it picks up the changed
    /// set.
    /// </summary>
    protected virtual void UpdateCorners(IEntityTracker tracker, Level.Theme theme) {
        if (cornerSpriteDisplayPrefab != null) {
            RemoveCornerSpriteDisplays();

            if (tracker != null) {
                CreateCornerSpriteDisplays(tracker, theme);
            }
            entity.sorter.ResortRenderers();
        }
    }
    private void RemoveCornerSpriteDisplays() {
        if (_cornerSpriteDisplayByDirection != null) {
            foreach (SpriteRenderer spriteRenderer in _cornerSpriteDisplayByDirection.Values) {
                Destroy(spriteRenderer.gameObject);
            }
            _cornerSpriteDisplayByDirection.Clear();
        }
    }

    private void CreateCornerSpriteDisplays(IEntityTracker tracker, Level.Theme theme) {
        Dictionary<Direction, bool> directionsIndicator = new Dictionary<Direction, bool>();
        foreach (Direction direction in DirectionHelper.FullEnumerator()) {
            string directionChar = direction.ToChar();
            directionsIndicator[direction] = this.directionsString.Contains(directionChar);
        }

        string themeString = ThemeAssetString(theme);
        string baseSpriteName = $"{baseAssetName}_{themeString}_corner_";
        Direction8[] cornerDirections = { Direction8.NorthWest, Direction8.NorthEast, Direction8.SouthWest, Direction8.SouthEast };
        foreach (Direction8 direction8 in cornerDirections) {
            
            // The same for every corner: whether the Direction.None entry was set from the
            // directions string.
            bool isMissingDirection = directionsIndicator[Direction.None];
            Coordinate coordinate = entity.tileObject.startCoordinate.CoordinateInDirection(direction8);
            bool connects = ShouldConnectWithTile(tracker.TileAtCoordinate(coordinate), tracker);
            Direction[] sideDirections = direction8.ToDirections();

            // A corner is drawn when the diagonal neighbor does not connect and either that entry
            // is set or neither side direction appears in the directions string.
            if (!connects && (isMissingDirection || !directionsIndicator[sideDirections[0]] && !directionsIndicator[sideDirections[1]])) {
                string cornerSpriteName = baseSpriteName + direction8.ToChar();
                CreateCornerSpriteDisplay(cornerSpriteName, direction8);
            }
        }
    }

    private void CreateCornerSpriteDisplay(string spriteName, Direction8 direction8) {
        if (_cornerSpriteDisplayByDirection == null) {
            _cornerSpriteDisplayByDirection = new Dictionary<Direction8, SpriteRenderer>();
        }

        // Placed at the display's position plus cornerOffset and parented to the entity so it
        // follows it; its sorting order is one above the entity's so it draws on top.
        GameObject cornerDisplay = Instantiate(
            cornerSpriteDisplayPrefab,
            entity.display.transform.position + (Vector3)cornerOffset,
            Quaternion.identity,
            entity.transform);
        SpriteRenderer baseSpriteRenderer = cornerDisplay.GetComponent<SpriteRenderer>();
        baseSpriteRenderer.sprite = Resources.Load<Sprite>(resourceBaseFolder + spriteName);
        baseSpriteRenderer.sortingLayerName = entity.sorter.sortingLayerName;
        baseSpriteRenderer.sortingOrder = entity.sorter.sortingOrder + 1;

        _cornerSpriteDisplayByDirection[direction8] = baseSpriteRenderer;
    }
    #endregion
    #region SortedRenderer
    List<SortedRenderer> ISortedRendererProvider.SortedRenderers() {
        // Returns null instead of an empty list when there are no corners.
        if (_cornerSpriteDisplayByDirection.IsEmpty()) {
            return null;
        }
        List<SortedRenderer> sortedRenderers = new List<SortedRenderer>();

        foreach (SpriteRenderer spriteRenderer in _cornerSpriteDisplayByDirection.Values) {
            SortedRenderer sortedRenderer = new SortedRenderer(spriteRenderer, priority: SortedRenderer.Priority.Medium);
            sortedRenderers.Add(sortedRenderer);
        }
        return sortedRenderers;
    }
    #endregion
    #region UNetVersion
private void UNetVersion() {}
public override bool OnSerialize(UnityEngine.Networking.NetworkWriter writer, bool forceAll) {
return base.OnSerialize(writer, forceAll);
}
public override void OnDeserialize(UnityEngine.Networking.NetworkReader reader, bool initialState) {
base.OnDeserialize(reader, initialState);
}
    #endregion
}
