/*
 * Creates play sessions for a level and fetches a session to spectate. Create POSTs a serialized
 * session to the level's path. GetSpectateSession GETs the spectate path and expects a session
 * with its level.
 */
using BravoNo;
using BravoNo.Networking;
using UnityEngine;

public class RemoteUserLevelSessionManager : RemoteObjectManager
{
    const string USER_LEVEL_SESSIONS_BASE_PATH = "/userLevelSessions";
    const string USER_LEVEL_SESSIONS_RANDOM_PATH = USER_LEVEL_SESSIONS_BASE_PATH + "/spectate";

    /// <summary>
    /// Response shape for the spectate call: the session together with the level it was played on.
    /// </summary>
    public class GetSpectateSessionResponse
    {
        public UserLevelSession session;
        public Level level;
    }

    static string USER_LEVEL_SESSION_PATH(string levelId)
    {
        // For example, level id "L2" gives "/userLevelSessions/level/L2".
        return $"{USER_LEVEL_SESSIONS_BASE_PATH}/level/{levelId}";
    }

    public void Create(UserLevelSession userLevelSession, string levelId, MonoBehaviour requestingComponent = null, GenericCompletion<bool> Completion = null)
    {
        var path = USER_LEVEL_SESSION_PATH(levelId);
        var request = POSTRequest(path);
        var sendData = userLevelSession.ToJSON();
        SendRequest(request, requestingComponent, sendData: sendData, Completion: Completion);
    }

    public void GetSpectateSession(bool isSkip = false, MonoBehaviour requestingComponent = null, GenericCompletion<GetSpectateSessionResponse> Completion = null )
    {
        // With isSkip true the path becomes "/userLevelSessions/spectate?isSkip=1"; with false it
        // is the bare spectate path.
        var path = USER_LEVEL_SESSIONS_RANDOM_PATH + (isSkip ? "?isSkip=1" : string.Empty);
        var request = GETRequest(path);
        SendRequest(request, requestingComponent, Completion: Completion);
    }
}
