/*
 * Sends partial updates of one user-level-data record with a PUT to its id-specific path.
 */
using BravoNo;
using BravoNo.Networking;
using System.Collections.Generic;
using UnityEngine;

public class RemoteUserLevelDataManager : RemoteObjectManager
{
    const string USER_LEVEL_DATA_BASE_PATH = "/userLevelData";

    static string USER_LEVEL_DATA_PATH(string userLevelDataId)
    {
        // For example, id "x1" gives "/userLevelData/x1".
        return $"{USER_LEVEL_DATA_BASE_PATH}/{userLevelDataId}";
    }

    public void UpdateUserLevelData(UserLevelData userLevelData, List<string> propertyNames, MonoBehaviour requestingComponent, GenericCompletion<UserLevelData> Completion)
    {
        var path = USER_LEVEL_DATA_PATH(userLevelData.id);
        var request = PUTRequest(path);
        var sendData = userLevelData.ToJSON(propertyNames);
        // The parser ignores the response body and hands back the same userLevelData instance that
        // was sent, so the completion receives the local object.
        SendRequest(request, requestingComponent, sendData, new StringToObject<UserLevelData>((string responseString) => { return userLevelData; }), Completion);
    }
}
