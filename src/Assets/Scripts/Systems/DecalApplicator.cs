/*
 * Scatters random decals over solid ground entities and tracks each one under its ground's tile
 * object id, so decals can be destroyed, detached and reattached later. RefreshGroundDecals
 * reloads theme sprites into common and rare pools, destroys the tracked decals, then places new
 * ones. UnparentDecals and ReapplyGroundDecals move existing decals off entities and back without
 * recreating them. It also runs in edit mode, and DestroyImmediate works there too.
 */
using System.Collections.Generic;
using UnityEngine;
using Spine.Unity;
using BravoNo;
using Random = UnityEngine.Random;

[ExecuteInEditMode]
public class DecalApplicator : MonoBehaviour
{
    public bool log;

    private LevelEnvironment _environment;

    public string resourceBaseFolder = "/Sprites/Decals/Ground";
    public GameObject groundDecalPrefab;

    /// <summary>
    /// The total is rounded: 2.0 × 7 grounds gives 14 decals.
    /// </summary>
    public float decalsPerGround = 2.0f;
    /// <summary>
    /// Sets a share, not a per-decal roll: 14 × 0.15 = 2.1 rounds to 2 rare slots.
    /// </summary>
    public float rareDecalChance = 0.15f;
    /// <summary>
    /// Rolled independently for each decal.
    /// </summary>
    public float animatedDecalChance = 0.1f;
    public List<GameObject> animatedDecalPrefabs = new List<GameObject>();

    private List<Sprite> _applicableSprites = new List<Sprite>();
    private List<Sprite> _applicableRareSprites = new List<Sprite>();

    /// <summary>
    /// Entries change only through TrackDecalObject, UntrackDecal and DestroyPlacedDecals.
    /// </summary>
    private Dictionary<string, List<GameObject>> _placedDecalsByTileObjectId 
        = new Dictionary<string, List<GameObject>>();

    public LevelEnvironment environment
    {
        get
        {
            if (_environment == null)
            {
                _environment = GetComponent<LevelEnvironment>();
            }
            return _environment;
        }
    }

    void Log(string message)
    {
        if (log) ObjectExtensions.Log(this, message);
    }

    /// <summary>
    /// Sprites match by substring: a name containing the theme's asset name is selected, and one
    /// also containing "rare" goes to the rare pool.
    /// </summary>
    public void RefreshGroundDecals(Level.Theme theme)
    {
        _applicableSprites.Clear();
        _applicableRareSprites.Clear();
        Sprite[] sprites = Resources.LoadAll<Sprite>(resourceBaseFolder);
        string theme_id = Level.AssetNameForTheme(theme);
        foreach (Sprite sprite in sprites)
        {
            if (sprite.name.Contains(theme_id))
            {
                if (sprite.name.Contains("rare"))
                {
                    _applicableRareSprites.Add(sprite);
                }
                else
                {
                    _applicableSprites.Add(sprite);
                }
            }
        }

        DestroyPlacedDecals();
        List<LevelEntity> groundEntities = environment.SolidGroundEntities();
        AddGroundDecals(groundEntities);
    }

    /// <summary>
    /// Iterates a copy of each list, so a list may change while its decals are destroyed; the map
    /// is emptied afterwards.
    /// </summary>
    void DestroyPlacedDecals()
    {
        foreach(List<GameObject> decalsOnObject in _placedDecalsByTileObjectId.Values)
        {
            foreach(GameObject decal in decalsOnObject.ToArray())
            {
                DestroyImmediate(decal);
            }
        }

        _placedDecalsByTileObjectId.Clear();
    }

    /// <summary>
    /// Each decal picks its ground independently, so one ground may get several and another none.
    /// The first rareCount indices are rare, but an animated roll takes priority, so rareCount is
    /// only an upper bound.
    /// </summary>
    void AddGroundDecals(List<LevelEntity> groundEntities)
    {
        int count = Mathf.RoundToInt(decalsPerGround * groundEntities.Count);
        int rareCount = Mathf.RoundToInt(count * rareDecalChance);
        for (int i = 0; i < count; i++)
        {
            bool isRare = i < rareCount;
            bool isAnimated = Random.Range(0.0f, 1.0f) <= animatedDecalChance;
            LevelEntity groundEntity = groundEntities.RandomObject();

            GameObject instance;
            if (isAnimated)
            {
                // Animated decals are offset between (-0.3, -0.3) and (0.3, 0.3) from the center;
                // plain sprites use ±0.4 on each axis.
                Vector2 randomOffset = VectorHelper.RandomBetween(
                    new Vector2(-0.3f, -0.3f), new Vector2(0.3f, 0.3f));
                Vector2 worldPosition = groundEntity.WorldCenter() + randomOffset;

                GameObject animatedDecalsPrefab = animatedDecalPrefabs.RandomObject();
                instance = Instantiate(animatedDecalsPrefab, worldPosition,
                    Quaternion.identity, groundEntity.transform);
                this.ApplyRandomSkin(instance);
            }
            else
            {
                Vector2 randomOffset = VectorHelper.RandomBetween(
                    new Vector2(-0.4f, -0.4f), new Vector2(0.4f, 0.4f));
                Vector2 worldPosition = groundEntity.WorldCenter() + randomOffset;

                instance = Instantiate(groundDecalPrefab, worldPosition,
                    Quaternion.identity, groundEntity.transform);

                Sprite sprite = isRare ? _applicableRareSprites.RandomObject()
                    : _applicableSprites.RandomObject();
                instance.GetComponent<SpriteRenderer>().sprite = sprite;
                instance.name = "Decal-Ground-" + sprite.name;
            }

            // Tracked under the ground's tile object id so ReapplyDecals can find it for that
            // entity.
            TrackDecalObject(instance, groundEntity.tileObject.id);
        }
    }

    /// <summary>
    /// Sets a random skin from those SkeletonInfo lists for the skeleton.
    /// </summary>
    void ApplyRandomSkin(GameObject decalObject)
    {
        SkeletonAnimation skeletonAnimation = decalObject.GetComponent<SkeletonAnimation>();
        List<string> skinNames = SkeletonInfo.Instance.SkinNames(skeletonAnimation);
        string skinName = skinNames.RandomObject();
        skeletonAnimation.Skeleton.SetSkin(skinName);
    }

    /// <summary>
    /// Creates the list on first use; the same object tracked twice appears twice.
    /// </summary>
    public void TrackDecalObject(GameObject decalObject, string parentEntityId)
    {
        Log("Tracking decal on parentEntityId: " + parentEntityId);
        if (_placedDecalsByTileObjectId.ContainsKey(parentEntityId))
        {
            _placedDecalsByTileObjectId[parentEntityId].Add(decalObject);
        }
        else
        {
            _placedDecalsByTileObjectId[parentEntityId]
                = new List<GameObject> { decalObject };
        }
    }

    /// <summary>
    /// Removes the first occurrence; unknown ids are ignored, and a list left empty stays in the
    /// map.
    /// </summary>
    public void UntrackDecal(GameObject decal, string parentEntityId)
    {
        if (_placedDecalsByTileObjectId.ContainsKey(parentEntityId))
        {
            Log("Untracking decal with parentEntityId: " + parentEntityId);
            _placedDecalsByTileObjectId[parentEntityId].Remove(decal);
        }
    }

    /// <summary>
    /// Tracking is unchanged; with worldPositionStays false, each decal's local position is kept
    /// and becomes its world position.
    /// </summary>
    public void UnparentDecals(LevelEntity entity)
    {
        Decal[] decals = entity.GetComponentsInChildren<Decal>();
        foreach (Decal decal in decals)
        {
            decal.transform.SetParent(null, false);
        }
    }

    public void ReapplyGroundDecals(IEnumerable<TileObject> tileObjectsToReuseDecals)
    {
        foreach (TileObject tileObject in tileObjectsToReuseDecals)
        {
            LevelEntity entity = environment.EntityWithObjectId(tileObject.id);
            ReapplyDecals(entity);
        }
    }

    /// <summary>
    /// Reparents with worldPositionStays false, so together with UnparentDecals a decal keeps its
    /// offset from the entity. Ids with nothing tracked only log a warning.
    /// </summary>
    void ReapplyDecals(LevelEntity entity)
    {
        string parentEntityId = entity.tileObject.id;
        if (!_placedDecalsByTileObjectId.ContainsKey(parentEntityId))
        {
            this.LogWarning("No decals have been placed for entity: " + entity.Description);
            return;
        }

        List<GameObject> decalsOnEntity = _placedDecalsByTileObjectId[parentEntityId];
        foreach (GameObject decal in decalsOnEntity)
        {
            Log("Reapplying decal on parentEntityId: " + parentEntityId);
            decal.transform.SetParent(entity.transform, false);
        }
    }
}
