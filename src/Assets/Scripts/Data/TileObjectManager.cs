/*
 * Loads the reference list of tile-object kinds from an encrypted resource into static caches: a
 * list and an index by name. Every lookup first makes sure the data is loaded. Lookups by name, or
 * by type, subtype and skin, return a new TileObject with a random id. ApplyReferenceData copies
 * reference attributes onto an existing object. In the editor, Start exposes the list for editing,
 * and SaveReferenceData sorts it, writes it back and rebuilds the index.
 */
using BravoNo;
using System;
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class TileObjectManager : MonoBehaviour
{
    const string ResourcePath = "Data/tile_objects";
    /// <summary>
    /// Key passed to both the encrypted load and the encrypted save of the resource.
    /// </summary>
    const string DEFAULT_KEY = "REPLACE_WITH_RESOURCE_KEY";

    public List<ReferenceTileObject> referenceTileObjects = new List<ReferenceTileObject>();
    static List<ReferenceTileObject> _ReferenceTileObjects;
    /// <summary>
    /// Name index, filled by RefreshTileObjectByName; entries are overwritten by name and never
    /// removed.
    /// </summary>
    static Dictionary<string, ReferenceTileObject> _ReferenceTileObjectByEntityName = new Dictionary<string, ReferenceTileObject>();

    public static void ApplyReferenceData(TileObject referenceTileObject)
    {
        LoadReferenceTileObjects();

        // Looks the object up by its own name, so an unknown name throws KeyNotFoundException.
        var entityObject = TileObjectManager.GetTileObject(referenceTileObject.name);
        referenceTileObject.Type_ = entityObject.Type_;
        referenceTileObject.SubType = entityObject.SubType;
        referenceTileObject.SkinType = entityObject.SkinType;
        referenceTileObject.Layer = entityObject.Layer;
        referenceTileObject.Weight_ = entityObject.Weight_;
    }

    static void LoadReferenceTileObjects()
    {
        // Data counts as loaded only when the list is non-empty, so an empty list is read again on
        // every call.
        if (IsReferenceDataLoaded())
        {
            return;
        }

        var asset = Resources.Load<TextAsset>(ResourcePath);
        if (!asset)
        {
            BravoNo.Logger.LogError(nameof(TileObjectManager), $"Resource doesn't exist: {ResourcePath}");
        }
        else
        {
            FileManager.LoadEncryptedResource<List<ReferenceTileObject>>(ResourcePath, out _ReferenceTileObjects, DEFAULT_KEY);
            // Throws when the resource exists but does not decode to a list.
            if (_ReferenceTileObjects == null)
            {
                throw new Exception("Failed to load reference data");
            }
        }

        RefreshTileObjectByName();
    }

    static void RefreshTileObjectByName()
    {
        foreach (var referenceTileObject in _ReferenceTileObjects)
        {
            // If two entries share a name, the later one in list order wins.
            _ReferenceTileObjectByEntityName[referenceTileObject.name] = referenceTileObject;
        }
    }

    static bool IsReferenceDataLoaded()
    {
        return _ReferenceTileObjects != null && _ReferenceTileObjects.Count > 0;
    }

    public static TileObject GetObstacleObject(ObstacleComponent.Type type, int skinType = 0)
    {
        return GetTileObject(TileObject.Type.Obstacle, (int)type, skinType);
    }

    private static TileObject GetTileObject(TileObject.Type type, int subType = 0, int skinType = 0)
    {
        LoadReferenceTileObjects();

        // Linear scan returning the first match in list order, or null if nothing matches.
        foreach (var index in _ReferenceTileObjects)
        {
            if (index.type == type && index.subType == subType && index.skinType == skinType)
            {
                // Resolves by name, so the result also gets a fresh random id.
                return GetTileObject(index.name);
            }
        }
        return null;
    }

    public static TileObject GetTileObject(string name)
    {
        LoadReferenceTileObjects();

        if (!_ReferenceTileObjectByEntityName.ContainsKey(name))
        {
            // Unknown names throw instead of returning null.
            throw new KeyNotFoundException($"Missing tile object with name: {name}");
        }
        var tileObject = _ReferenceTileObjectByEntityName[name].ToTileObject();
        // Each call yields a new object with its own id, so two lookups never return the same
        // instance.
        tileObject.AssignRandomId();
        return tileObject;
    }

    void Start()
    {
        LoadReferenceTileObjects();
        // The component's field and the static cache now point to the same list, so inspector
        // edits change the cache directly.
        referenceTileObjects = _ReferenceTileObjects;
    }

    public void SaveReferenceData()
    {
        // Sorts by name with string.CompareTo, which is a culture-sensitive comparison, so the
        // saved file has a stable order.
        referenceTileObjects.Sort(delegate (ReferenceTileObject a, ReferenceTileObject b)
        {
            return a.name.CompareTo(b.name);
        });
        if (!BravoNo.FileManager.SaveObjectToEncryptedResource(referenceTileObjects, ResourcePath, DEFAULT_KEY))
        {
            throw new Exception("Failed to save reference data");
        }
        this.Log($"Saved reference data to {ResourcePath}");
        // After a successful save the edited list becomes the cache and the name index is
        // refreshed from it.
        _ReferenceTileObjects = referenceTileObjects;
        RefreshTileObjectByName();
    }
}
