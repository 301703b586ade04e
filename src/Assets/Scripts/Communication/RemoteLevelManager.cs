/*
 * Client calls for levels on the server: playing one by id or through quickplay, creating,
 * fetching, renaming, saving content, publishing, unpublishing and deleting. Every method builds a
 * path under /levels, attaches JSON where the endpoint takes a body, and passes the request to the
 * inherited SendRequest. The caller's completion then gets the typed result.
 * CheckNewLevelAvailable is the only method that supplies its own parser, which unwraps a
 * one-field object into a bool.
 */
using BravoNo;
using System.Collections.Generic;
using UnityEngine;

public class RemoteLevelManager : RemoteObjectManager
{
    #region Classes

    /// <summary>
    /// Body returned by both play endpoints: the level itself plus this user's data for it.
    /// </summary>
    public class PlayLevelResponse
    {
        public Level level;
        public UserLevelData userLevelData;
    }

    /// <summary>
    /// Body posted by PublishLevel, carrying the level and a hint replay together.
    /// </summary>
    public class PublishLevelRequest
    {
        public Level level;
        public UserLevelReplay hint;
    }

    /// <summary>
    /// Returned by publish and unpublish: the level updates plus refreshed user data.
    /// </summary>
    public class UpdateLevelResponse
    {
        public Level updates;
        public UserData userData;
    }

    /// <summary>
    /// Private because callers only see the unwrapped bool that CheckNewLevelAvailable produces.
    /// </summary>
    class NewLevelAvailableResponse
    {
        public bool available;
    }

    #endregion

    #region Paths

    const string LEVELS_PATH = "/levels";
    const string USER_LEVELS_PATH = LEVELS_PATH + "/user";
    const string QUICKPLAY_PATH = LEVELS_PATH + "/quickplay";
    const string NEW_LEVEL_AVAILABLE_PATH = LEVELS_PATH + "/newLevelAvailable";

    static string LEVEL_PATH(string levelId)
    {
        return $"{LEVELS_PATH}/{levelId}";
    }

    #endregion

    public void PlayLevel(string levelId, MonoBehaviour requestingComponent, GenericCompletion<PlayLevelResponse> Completion)
    {
        // For example, id "x7" gives GET /levels/x7/play.
        var request = GETRequest(LEVEL_PATH(levelId) + "/play");
        SendRequest(request, requestingComponent, Completion: Completion);
    }

    public void QuickplayLevel(MonoBehaviour requestingComponent, GenericCompletion<PlayLevelResponse> Completion)
    {
        var request = GETRequest(QUICKPLAY_PATH);
        SendRequest(request, requestingComponent, Completion: Completion);
    }

    public void CheckNewLevelAvailable(MonoBehaviour requestingComponent, GenericCompletion<bool> Completion)
    {
        var request = GETRequest(NEW_LEVEL_AVAILABLE_PATH);
        // The arguments are positional here. The null is the empty body, and the lambda is the
        // success parser: it turns a raw reply such as {"available":true} into true before
        // Completion sees it.
        SendRequest(request, requestingComponent, null, (string responseString) =>
        {
            return GenericHelper.FromJSON<NewLevelAvailableResponse>(responseString).available;

        }, Completion);
    }

    public void CreateLevel(Level level, MonoBehaviour requestingComponent, GenericCompletion<Level> Completion)
    {
        var request = POSTRequest(LEVELS_PATH);
        SendRequest(request, requestingComponent, sendData: level.ToJSON(), Completion: Completion);
    }

    public void GetLevel(string levelId, MonoBehaviour requestingComponent, GenericCompletion<Level> Completion)
    {
        var request = GETRequest(LEVEL_PATH(levelId));
        SendRequest(request, requestingComponent, Completion: Completion);
    }

    public void GetUserLevels(MonoBehaviour requestingComponent, GenericCompletion<List<Level>> Completion)
    {
        var request = GETRequest(USER_LEVELS_PATH);
        SendRequest(request, requestingComponent, Completion: Completion);
    }

    public void UpdateLevelName(Level level, MonoBehaviour requestingComponent, GenericCompletion<bool> Completion)
    {
        var request = PUTRequest(LEVEL_PATH(level.id) + "/name");
        // ToJSON is given the list {"name"}, which limits the body to the level's name field.
        var sendData = level.ToJSON(new List<string> { "name" });
        SendRequest(request, requestingComponent, sendData: sendData, Completion: Completion);
    }

    public void UpdateLevelContent(Level level, MonoBehaviour requestingComponent, GenericCompletion<bool> Completion)
    {
        var request = PUTRequest(LEVEL_PATH(level.id) + "/content");
        SendRequest(request, requestingComponent, sendData: level.ToJSON(), Completion: Completion);
    }

    public void PublishLevel(PublishLevelRequest publishLevelRequest, MonoBehaviour requestingComponent, GenericCompletion<UpdateLevelResponse> Completion)
    {
        // The level id goes in the path, while the whole request, both level and hint, is the
        // body.
        var request = POSTRequest(LEVEL_PATH(publishLevelRequest.level.id) + "/publish");
        SendRequest(request, requestingComponent, sendData: publishLevelRequest.ToJSON(), Completion: Completion);
    }

    public void UnpublishLevel(Level level, MonoBehaviour requestingComponent, GenericCompletion<UpdateLevelResponse> Completion)
    {
        var request = POSTRequest(LEVEL_PATH(level.id) + "/unpublish");
        SendRequest(request, requestingComponent, Completion: Completion);
    }

    public void DeleteLevel(string levelId, MonoBehaviour requestingComponent, GenericCompletion<bool> Completion)
    {
        var request = DELETERequest(LEVEL_PATH(levelId));
        SendRequest(request, requestingComponent, Completion: Completion);
    }
}
