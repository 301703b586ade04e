/*
 * Keeps the tileset visuals of level entities current and maintains one sand sprite object per
 * sand coordinate, placed SAND_DEPTH_IN_TILES tiles offset from it. Sand coordinates are the
 * static solid ground tiles plus neighbouring spots whose surrounding directions all appear in
 * that ground's tileset string. Each sprite is picked from Resources by which neighbours are not
 * solid. UpdateAllTilesetComponents rebuilds every sand object, while UpdateTilesetsAtCoordinates
 * refreshes only the given tiles, recomputes the sand sets and destroys objects whose coordinates
 * dropped out. The coordinate sets are created by RefreshSandSprites, so a full update must have
 * run before a partial one.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using BravoNo;

public class TilesetSystem : MonoBehaviour {
    /// <summary>
    /// Offset in tiles between a coordinate and where its sand sprite is placed and sorted.
    /// </summary>
    public const int SAND_DEPTH_IN_TILES = 2;
    private const string SAND_SPRITES_PARENT_NAME = "SandSprites";

    public GameObject sandSpritePrefab;

    private LevelEnvironment _environment;
    public LevelEnvironment environment {
        get {
            if (_environment == null) {
                _environment = GetComponent<LevelEnvironment>();
            }
            return _environment;
        }
    }

    private Transform _sandSpritesParent;
    /// <summary>
    /// Found by name under the environment; RefreshSandSprites creates it if it does not exist.
    /// </summary>
    public Transform sandSpritesParent {
        get {
            if (_sandSpritesParent == null) {
                _sandSpritesParent = environment.transform.Find(SAND_SPRITES_PARENT_NAME);
            }
            return _sandSpritesParent;
        }
    }

    /// <summary>
    /// One sand object per coordinate, reused across refreshes so that only its sprite changes.
    /// </summary>
    private Dictionary<Coordinate, GameObject> _sandObjectByCoordinate = new Dictionary<Coordinate, GameObject>();

    /// <summary>
    /// Both sets are replaced with new instances on each refresh instead of being cleared.
    /// </summary>
    private HashSet<Coordinate> _solidStaticGroundCoordinates;
    private HashSet<Coordinate> _sandSpriteCoordinates;

    public void UpdateAllTilesetComponents() {
        foreach (LevelEntity entity in environment.EntityEnumerator<TilesetComponent>()) {
            entity.tilesetComponent.UpdateTileset(environment, LevelEntityFactory.Instance.theme);
        }

        // Destroy all sand sprites, then repopulate them
        foreach (var coordinate in _sandObjectByCoordinate.Keys) {
            Destroy(_sandObjectByCoordinate[coordinate]);
        }

        _sandObjectByCoordinate.Clear();
        RefreshSandSprites(environment.gameState.levelDefinition);
    }

    public void UpdateTilesetsAtCoordinates(IEnumerable<Coordinate> coordinates) {
        foreach (var coordinate in coordinates) {
            UpdateTilesetsAtCoordinate(coordinate);
        }
        
        // The Union is lazy and holds the set objects current at this point; because
        // RefreshSandSprites assigns new sets rather than clearing these, it still yields the old
        // coordinates after the refresh.
        var oldCoordinates = _sandSpriteCoordinates.Union(_solidStaticGroundCoordinates);

        RefreshSandSprites(environment.gameState.levelDefinition);

        var newCoordinates = _sandSpriteCoordinates.Union(_solidStaticGroundCoordinates);
        // Coordinates present before but not after, e.g. a sand spot whose ground was removed;
        // their objects are destroyed and dropped from the cache.
        var decayedCoordinates = oldCoordinates.Except(newCoordinates);
        foreach (var decayedCoordinate in decayedCoordinates) {
            Destroy(_sandObjectByCoordinate[decayedCoordinate]);
            _sandObjectByCoordinate.Remove(decayedCoordinate);
        }
    }

    private void UpdateTilesetsAtCoordinate(Coordinate coordinate) {
        var entitiesAtCoordinate = environment.EntitiesWithStartCoordinate(coordinate);
        if (!entitiesAtCoordinate.IsEmpty()) {
            foreach (LevelEntity entity in entitiesAtCoordinate) {
                if (entity.tilesetComponent != null) {
                    entity.tilesetComponent.UpdateTileset(environment, LevelEntityFactory.Instance.theme);
                }
            }
        }
    }

    private void RefreshSandSprites(LevelDefinition levelDefinition) {
        if (sandSpritesParent == null) {
            _sandSpritesParent = new GameObject(SAND_SPRITES_PARENT_NAME).transform;
            sandSpritesParent.SetParent(environment.transform);
        }

        _solidStaticGroundCoordinates = new HashSet<Coordinate>();
        _sandSpriteCoordinates = new HashSet<Coordinate>();
        // The map is padded by two cells on every side and indices are shifted by +2: ground at
        // (0,0) may add sand at (-1,-1), whose neighbour (-2,-1) maps to index (0,1).
        var solidGroundMap = new bool[environment.gameState.level.gridSize.x + 4, environment.gameState.level.gridSize.y + 4];
        foreach (LevelEntity groundEntity in environment.EntityEnumerator<GroundTilesetComponent>()) {
            // Only look at non empty and solid grounds
            if (groundEntity.tilesetComponent.directionsString.IsEmpty() ||
                groundEntity.tilesetComponent.directionsString == Direction8.None.ToChar() ||
                !groundEntity.tileObject.IsStaticSolidGround(levelDefinition)) {
                continue;
            }

            _solidStaticGroundCoordinates.Add(groundEntity.tileObject.startCoordinate);
            solidGroundMap[groundEntity.tileObject.startCoordinate.x + 2, groundEntity.tileObject.startCoordinate.y + 2] = true;

            // Find coordinates where no tile, but they make a valid tileset when combined with the groudn around it
            foreach (var direction in DirectionHelper.Enumerator8()) {
                var neighborDirections = direction.ToDirections();
                var allDirectionsAreNonEmpty = true;
                foreach (var neighborDirection in neighborDirections) {
                    if (groundEntity.tilesetComponent.directionsString.Contains(neighborDirection.ToChar())) {
                        continue;
                    }
                    allDirectionsAreNonEmpty = false;
                    break;
                }

                if (allDirectionsAreNonEmpty) {
                    var coordinateToCheck = groundEntity.tileObject.startCoordinate.CoordinateInDirection(direction);
                    _sandSpriteCoordinates.Add(coordinateToCheck);
                    solidGroundMap[coordinateToCheck.x + 2, coordinateToCheck.y + 2] = true;
                }
            }
        }

        var coordinatesToConsider = _sandSpriteCoordinates.Union(_solidStaticGroundCoordinates);
        foreach (var coordinate in coordinatesToConsider) {
            // The tileset string lists, in enumeration order, the chars of neighbour directions
            // whose map cell is not solid.
            string sandTilesetString = string.Empty;
            foreach (var direction in DirectionHelper.Enumerator()) {
                var neighborCoordinate = coordinate.CoordinateInDirection(direction);
                if (!solidGroundMap[neighborCoordinate.x + 2, neighborCoordinate.y + 2]) {
                    sandTilesetString += direction.ToChar(); 
                }
            }
            // All directions solid ground
            if (sandTilesetString.IsEmpty()) {
                // A coordinate surrounded by solid cells on every side uses the None char as its
                // sprite name.
                sandTilesetString = Direction.None.ToChar();
            }

            GameObject newSandObject;
            // A cached object is reused as is; its position, name and sorting order are set only
            // when it is created.
            if (_sandObjectByCoordinate.ContainsKey(coordinate)) {
                newSandObject = _sandObjectByCoordinate[coordinate];
            }
            else {
                // For coordinate (3,5) the sprite goes at the top-left of (3,3), while its sorting
                // order comes from the center of (3,7).
                var sandCoordinateToUse = coordinate + new Coordinate(0, -SAND_DEPTH_IN_TILES);
                newSandObject = Instantiate(sandSpritePrefab, environment.TopLeftForCoordinate(sandCoordinateToUse),
                                            Quaternion.identity, sandSpritesParent);
                newSandObject.name = coordinate.Description + "SAND".Bracketed();
                newSandObject.GetComponent<Renderer>().sortingOrder = LevelEntitySorter.SortingOrderForPosition(environment.CenterForCoordinate(coordinate + new Coordinate(0, SAND_DEPTH_IN_TILES)));
                _sandObjectByCoordinate[coordinate] = newSandObject;
            }

            var spriteString = "Sprites/Grounds/sand/" + sandTilesetString;
            // The sprite is loaded by path on every refresh; a name with no matching resource
            // leaves the renderer with no sprite.
            newSandObject.GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>(spriteString);
        }
    }

    public bool HasSandSpriteAtCoordinate(Coordinate coordinate) {
        // True only for coordinates whose sand object is in the cache.
        return _sandObjectByCoordinate.ContainsKey(coordinate);
    }
}
