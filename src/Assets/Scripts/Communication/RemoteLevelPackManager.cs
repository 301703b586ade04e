/*
 * Client calls on one level pack: fetching and renaming it, and adding, reordering and deleting
 * its levels. Level operations are nested under the pack's path, so each one needs the pack's id.
 * Every request goes through the inherited SendRequest with the caller's completion.
 */
using System.Collections.Generic;
using UnityEngine;

public class RemoteLevelPackManager : RemoteObjectManager
{
    #region Paths

    const string LEVEL_PACKS_PATH = "/levelPacks";

    static string LEVEL_PACK_PATH(string levelPackId)
    {
        return $"{LEVEL_PACKS_PATH}/{levelPackId}";
    }

    /// <summary>
    /// Nested path for a pack's levels; for example, pack "p1" gives /levelPacks/p1/levels. It is
    /// used for create and reorder, and with a level id appended, for delete.
    /// </summary>
    static string LEVELS_PATH(string levelPackId)
    {
        return LEVEL_PACK_PATH(levelPackId) + "/levels";
    }

    #endregion

    public void GetLevelPack(string levelPackId, MonoBehaviour requestingComponent, GenericCompletion<LevelPack> Completion)
    {
        var request = GETRequest(LEVEL_PACK_PATH(levelPackId));
        SendRequest(request, requestingComponent, Completion: Completion);
    }

    public void UpdateName(LevelPack levelPack, MonoBehaviour requestingComponent, GenericCompletion<bool> Completion)
    {
        // Renaming is a PUT on the pack's own path, with a body limited to the name field.
        var request = PUTRequest(LEVEL_PACK_PATH(levelPack.id));
        var sendData = levelPack.ToJSON(new List<string> { "name" });
        SendRequest(request, requestingComponent, sendData: sendData, Completion: Completion);
    }

    public void CreateNewLevel(Level level, LevelPack levelPack, MonoBehaviour requestingComponent, GenericCompletion<Level> Completion)
    {
        var request = POSTRequest(LEVELS_PATH(levelPack.id));
        SendRequest(request, requestingComponent, sendData: level.ToJSON(), Completion: Completion);
    }

    public void UpdateLevelsOrder(LevelPack levelPack, MonoBehaviour requestingComponent, GenericCompletion<LevelPack> Completion)
    {
        var request = PUTRequest(LEVELS_PATH(levelPack.id));
        // Only the pack's levels list is serialized into the body, and the completion receives a
        // LevelPack back.
        var sendData = levelPack.ToJSON(new List<string> { "levels" });
        SendRequest(request, requestingComponent, sendData: sendData, Completion: Completion);
    }

    public void DeleteLevel(Level level, LevelPack levelPack, MonoBehaviour requestingComponent, GenericCompletion<bool> Completion)
    {
        var request = DELETERequest($"{LEVELS_PATH(levelPack.id)}/{level.id}");
        SendRequest(request, requestingComponent, Completion: Completion);
    }
}
