/*
 * Reports a failed replay by POSTing a dictionary of failure details to a path built from the
 * replay's id.
 */
using BravoNo;
using BravoNo.Networking;
using System.Collections.Generic;
using UnityEngine;

public class RemoteUserLevelReplayManager : RemoteObjectManager
{
    const string USER_LEVEL_REPLAYS_BASE_PATH = "/userLevelReplays";

    static string USER_LEVEL_REPLAY_PATH(string levelId)
    {
        return $"{USER_LEVEL_REPLAYS_BASE_PATH}/level/{levelId}";
    }

    static string FAILURE_PATH(string userLevelReplayId)
    {
        // For example, replay id "r7" gives "/userLevelReplays/r7/failure".
        return $"{USER_LEVEL_REPLAYS_BASE_PATH}/{userLevelReplayId}/failure";
    }

    public void SubmitFailure(UserLevelReplay userLevelReplay, Dictionary<string, object> failureInfo, MonoBehaviour requestingComponent, GenericCompletion<UserLevelReplay> Completion)
    {
        var path = FAILURE_PATH(userLevelReplay.id);
        var request = POSTRequest(path);
        // The whole dictionary is serialized as the body; its keys are not checked here.
        var sendData = failureInfo.ToJSON();
        SendRequest(request, requestingComponent, sendData: sendData, Completion: Completion);
    }
}
