/*
 * Reads and writes the current user's data record at one endpoint. A GET fetches it as a UserData,
 * and a PUT sends only the named properties of User.Current.userData.
 */
using BravoNo;
using BravoNo.Networking;
using System.Collections.Generic;
using UnityEngine;

public class RemoteUserDataManager : RemoteObjectManager
{
    const string USER_DATA_PATH = "/userData";

    public void GetUserData(MonoBehaviour requestingComponent, GenericCompletion<UserData> Completion)
    {
        var request = GETRequest(USER_DATA_PATH);
        SendRequest(request, requestingComponent, Completion: Completion);
    }

    public void UpdateUserData(string propertyName, MonoBehaviour requestingComponent = null, GenericCompletion<bool> Completion = null)
    {
        // Wraps the single name in a one-item list and defers to the list overload.
        UpdateUserData(new List<string> { propertyName }, requestingComponent, Completion);
    }

    public void UpdateUserData(List<string> propertyNames, MonoBehaviour requestingComponent = null, GenericCompletion<bool> Completion = null)
    {
        var request = PUTRequest(USER_DATA_PATH);
        // Serializes only the listed properties, so fields not named are left out of the PUT body.
        var sendData = User.Current.userData.ToJSON(propertyNames);
        SendRequest(request, requestingComponent, sendData: sendData, Completion: Completion);
    }
}
