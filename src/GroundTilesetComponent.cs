/*
 * Picks a ground tile's look from its eight neighbors. It decides for each direction whether the
 * neighbor is ground this tile joins, turns the four cardinal results into a directions string
 * that names the Spine idle animation, and marks inner corners where a diagonal is open but both
 * sides beside it are joined. It then shows or hides a separate corner skeleton and a depth sprite
 * to match. UpdateTileset runs these steps in a fixed order because each later step reads state
 * the earlier ones fill.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Events;
using BravoNo;
using Spine;
using Spine.Unity;

#pragma warning disable 0109
public class GroundTilesetComponent : TilesetComponent {
    /// <summary>
    /// Shared by all instances and set once, by the first Awake to run, from the length of that
    /// entity's "s_idle" animation; later instances reuse it.
    /// </summary>
    private static float? _FoamAnimationDuration;
    
    /// <summary>
    /// Gives every tile the same offset into the foam loop at a given moment, so tiles updated at
    /// different times stay in phase; e.g. with a loop of 2 and Time.time 5.237 the remainder is
    /// 1.237 before Round(2). Relies on Awake having set the duration first.
    /// </summary>
    private static float UniversalFoamTime() => (Time.time % _FoamAnimationDuration.GetValueOrDefault()).Round(2);
    
    private GroundComponent _groundComponent;
    /// <summary>
    /// Indexed by a Direction8 value cast to short; only the four diagonal slots are ever set true,
    /// and only by UpdateCorners.
    /// </summary>
    private bool[] _cornerDirections = new bool[9];
    private List<string> _cornerDirectionStrings = new List<string>();
    /// <summary>
    /// True where the neighbor in that direction is ground this tile joins; cleared and refilled
    /// for all eight directions before anything reads it.
    /// </summary>
    private Dictionary<Direction8, bool> _isTileableGroundByDirection = new Dictionary<Direction8, bool>();
    /// <summary>
    /// Neighbor ground types that leave this tile's edge exposed instead of joined.
    /// </summary>
    private static GroundComponent.Type[] ExposedNeighborGroundTypes { get; } = new GroundComponent.Type[] {
        GroundComponent.Type.None, GroundComponent.Type.Breakable, GroundComponent.Type.Potion
    };

    public GroundTilesetComponent() {}
    public GroundComponent groundComponent {
        get {
            if (_groundComponent == null) {
                _groundComponent = GetComponent<GroundComponent>();
            }
            return _groundComponent;
        }
    }
    /// <summary>
    /// Resets per-tile corner state so a reused pooled instance does not keep corners from its
    /// previous position.
    /// </summary>
    public override void OnPool() {
        base.OnPool();
        ClearCornerDirections();
        _cornerDirectionStrings.Clear();
    }
    private void ClearCornerDirections() {
        for (int i = 0; i < _cornerDirections.Length; i++) {
            _cornerDirections[i] = false;
        }
    }
    private void Awake() {
        if (!_FoamAnimationDuration.HasValue) {
            _FoamAnimationDuration = entity.skeletonAnimationComponent.skeleton.FindAnimation("s_idle").Duration;
        }
    }

    /// <summary>
    /// The order matters: the tileable map must be filled before DirectionsString and UpdateCorners
    /// read it, and the depth sprite reads both the directions string and the corner array.
    /// </summary>
    public override void UpdateTileset(IEntityTracker tracker, Level.Theme theme) {
        UpdateTileableGroundDirections(tracker);

        this.directionsString = DirectionsString(tracker);
        UpdateCorners(tracker, theme);
        UpdateGroundSkeleton();
        UpdateCornerSkeleton();
        UpdateDepthSprite();
    }
    private void UpdateTileableGroundDirections(IEntityTracker tracker) {
        _isTileableGroundByDirection.Clear();
        if (entity.HasPositionalMovement()) {
            SetTileableGroundDirectionsForMovingGround(entity.tileObject, tracker);
        } else {
            SetTileableGroundDirectionsForNeighbors(entity.tileObject.startCoordinate, tracker);
        }
    }
    private void SetTileableGroundDirectionsForMovingGround(TileObject tileObject, IEntityTracker tracker) {
        Coordinate coordinate = tileObject.startCoordinate;
        foreach (Direction8 direction in DirectionHelper.Enumerator8()) {
            Coordinate neighborCoordinate = coordinate.CoordinateInDirection(direction);
            _isTileableGroundByDirection[direction] = ShouldLinkMovingGround(tileObject, tracker?.TileAtCoordinate(neighborCoordinate)?.GroundObject(), tracker);
        }
    }
    private bool ShouldLinkMovingGround(TileObject tileObject, TileObject otherTileObject, IEntityTracker tracker) {
        if (otherTileObject == null) {
            return false;
        }
        GroundComponent.Type otherType = (GroundComponent.Type)otherTileObject.SubType;
        bool sameType = otherType == GroundComponent.Type.Solid;
        List<string> otherIds = tracker?.LinkedTileObjectIds(tileObject);
        // Joins only a Solid neighbor whose id is in the tracker's linked list for this tile; any
        // other type, or a missing list, leaves the edge open.
        return sameType && otherIds != null && otherIds.Contains(otherTileObject.id);
    }
    private void SetTileableGroundDirectionsForNeighbors(Coordinate coordinate, IEntityTracker tracker) {
        // A level tracker is asked for live entities, while other trackers are read through tile
        // objects. In both paths a neighbor with positional movement counts as None, so static
        // ground never joins a moving piece. With a null tracker every neighbor is null and every
        // direction ends up not tileable.
        if (tracker is ILevelEntityTracker) {
            ILevelEntityTracker levelTracker = tracker as ILevelEntityTracker;

            foreach (Direction8 direction in DirectionHelper.Enumerator8()) {
                Coordinate neighborCoordinate = coordinate.CoordinateInDirection(direction);

                LevelEntity neighbor = levelTracker.GroundEntityAtStartCoordinate(neighborCoordinate);
                GroundComponent.Type neighborGroundType = neighbor != null && !neighbor.HasPositionalMovement() ? neighbor.groundComponent.type : GroundComponent.Type.None;
                SetTileableGroundDirection(direction, neighborGroundType);
            }
            return;
        }
        foreach (Direction8 direction in DirectionHelper.Enumerator8()) {
            Coordinate neighborCoordinate = coordinate.CoordinateInDirection(direction);
            TileObject neighbor = tracker?.TileAtCoordinate(neighborCoordinate)?.GroundObject();
            GroundComponent.Type neighborGroundType = neighbor != null && !tracker.HasPositionalMovement(neighbor) ? (GroundComponent.Type)neighbor.SubType : GroundComponent.Type.None;
            SetTileableGroundDirection(direction, neighborGroundType);
        }
    }
    /// <summary>
    /// Starts as tileable and flips to false if the type is one of the exposed types; e.g. a
    /// Breakable neighbor leaves that edge open.
    /// </summary>
    private void SetTileableGroundDirection(Direction8 direction, GroundComponent.Type groundType) {
        _isTileableGroundByDirection[direction] = true;
        foreach (GroundComponent.Type exposedType in ExposedNeighborGroundTypes) {
            if (exposedType == groundType) {
                _isTileableGroundByDirection[direction] = false;
                break;
            }
        }
    }
    /// <summary>
    /// A diagonal gets an inner corner only when the diagonal itself is open but both cardinals
    /// beside it are joined; e.g. North and West joined with NorthWest open marks NorthWest.
    /// </summary>
    protected override void UpdateCorners(IEntityTracker tracker, Level.Theme theme) {
        ClearCornerDirections();

        _cornerDirections[(short)Direction8.NorthWest] = !_isTileableGroundByDirection[Direction8.NorthWest] && _isTileableGroundByDirection[Direction8.North] && _isTileableGroundByDirection[Direction8.West];
        _cornerDirections[(short)Direction8.NorthEast] = !_isTileableGroundByDirection[Direction8.NorthEast] && _isTileableGroundByDirection[Direction8.North] && _isTileableGroundByDirection[Direction8.East];
        _cornerDirections[(short)Direction8.SouthWest] = !_isTileableGroundByDirection[Direction8.SouthWest] && _isTileableGroundByDirection[Direction8.South] && _isTileableGroundByDirection[Direction8.West];
        _cornerDirections[(short)Direction8.SouthEast] = !_isTileableGroundByDirection[Direction8.SouthEast] && _isTileableGroundByDirection[Direction8.South] && _isTileableGroundByDirection[Direction8.East];
    }
    private void UpdateGroundSkeleton() {
        // The animation name is the directions string plus "_idle", and its track time is moved to
        // the shared foam time so this loop matches the other tiles.
        TrackEntry trackEntry = entity.SetAnimation(Constants.AnimationTrack.Primary, $"{directionsString}_idle", true);
        trackEntry.TrackTime = UniversalFoamTime();
        // The render separator is turned off for the "n" and "c" layouts and on for every other
        // string.
        entity.skeletonAnimationComponent.skeletonRenderSeparator.enabled = !(directionsString == "n" || directionsString == "c");
    }
    private void UpdateCornerSkeleton() {
        _cornerDirectionStrings.Clear();
        for (int i = 0; i < _cornerDirections.Length; i++) {
            if (_cornerDirections[i]) {
                _cornerDirectionStrings.Add(((Direction8)i).ToChar());
            }
        }

        SkeletonAnimation cornerSkeleton = entity.groundComponent.cornerSkeleton;
        // With no corners, the corner skeleton is cleared and hidden so it does not keep showing
        // old attachments.
        if (_cornerDirectionStrings.IsEmpty()) {
            cornerSkeleton.ClearAnimation();
            cornerSkeleton.gameObject.SetActive(false);
        } else {
            cornerSkeleton.gameObject.SetActive(true);
            for (int i = 0; i < cornerSkeleton.Skeleton.Slots.Count; i++) {
                Slot slot = cornerSkeleton.Skeleton.Slots.Items[i];
                string slotName = slot.Data.Name;

                // Every slot name must contain an underscore, or this line throws; the part after
                // the first underscore is compared with the corner strings.
                string slotNameDirs = slotName.Split('_')[1];

                bool shouldShow = _cornerDirectionStrings.Contains(slotNameDirs);
                // Foam slots ignore that part: those with "east" in the name follow the "es"
                // corner, and all other foam slots follow "sw".
                if (slotName.Contains("foam")) {
                    if (slotName.Contains("east")) {
                        shouldShow = _cornerDirectionStrings.Contains("es");
                    } else {
                        shouldShow = _cornerDirectionStrings.Contains("sw");
                    }
                }

                string attachmentName = slot.Data.AttachmentName;
                // Hidden slots get no attachment, and shown slots get their default attachment
                // fetched by slot index.
                slot.Attachment = shouldShow
                    ? cornerSkeleton.Skeleton.GetAttachment(i, attachmentName)
                    : null;
            }
            TrackEntry trackEntry = cornerSkeleton.SetAnimation(0, "idle", true);
            trackEntry.TrackTime = UniversalFoamTime();
        }
    }
    private void UpdateDepthSprite() {
        if (entity.HasPositionalMovement() || entity.environment == null) {
            groundComponent.depthRenderer.gameObject.SetActive(false);
            return;
        }

        string depthFolder = $"{resourceBaseFolder}depth/";
        bool missingWest = directionsString.Contains("w");
        bool missingEast = directionsString.Contains("e");
        // An open south edge picks a side sprite by which of west and east are also open: both
        // give "ew", one gives "w" or "e", and neither gives "c"; e.g. "esw" loads
        // "{resourceBaseFolder}depth/ew".
        if (directionsString.Contains("s")) {
            groundComponent.depthRenderer.gameObject.SetActive(true);
            string spriteSuffix = "c";
            if (missingWest && missingEast) {
                spriteSuffix = "ew";
            } else if (missingWest) {
                spriteSuffix = "w";
            } else if (missingEast) {
                spriteSuffix = "e";
            }
            string spriteName = $"{depthFolder}{spriteSuffix}";
            groundComponent.depthRenderer.sprite = Resources.Load<Sprite>(spriteName);
            return;
        }

        // With the south edge joined, open southern inner corners still need depth: both give
        // "corner_sw_es", only southwest gives "corner_sw", and only southeast gives "corner_es".
        bool missingSouthWest = _cornerDirections[(short)Direction8.SouthWest];
        bool missingSouthEast = _cornerDirections[(short)Direction8.SouthEast];
        if (missingSouthWest || missingSouthEast) {
            groundComponent.depthRenderer.gameObject.SetActive(true);
            string cornerSuffix = "es";
            if (missingSouthWest && missingSouthEast) {
                cornerSuffix = "sw_es";
            } else if (missingSouthWest) {
                cornerSuffix = "sw";
            }
            string spriteName = $"{depthFolder}corner_{cornerSuffix}";
            groundComponent.depthRenderer.sprite = Resources.Load<Sprite>(spriteName);
        } else {
            groundComponent.depthRenderer.gameObject.SetActive(false);
        }
    }

    #region Helpers
    /// <summary>
    /// Without a tracker the tile is drawn fully exposed as "nesw". Otherwise the string holds
    /// ToChar of each cardinal that is not tileable, in enumerator order, or "c" when all four are
    /// joined.
    /// </summary>
    protected override string DirectionsString(IEntityTracker tracker) {
        if (tracker == null) {
            return "nesw";
        }
        string String = string.Empty;
        foreach (Direction8 direction in DirectionHelper.Enumerator8Cardinal()) {
            if (!_isTileableGroundByDirection[direction]) {
                String += direction.ToChar();
            }
        }
        return String.IsEmpty() ? "c" : String;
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
