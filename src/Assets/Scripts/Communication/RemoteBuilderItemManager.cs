/*
 * Builds REST requests for builder items and hands them to SendRequest, along with an optional
 * parser that turns the response string into the completion's result. Only GetBuilderItems fills
 * HttpCache. GetCachedBuilderItems reads from it and falls back to that fetch on a miss. The other
 * calls pass no parser, except CreateNewBuilderItem, which reduces the response to the new item's
 * id.
 */
using BravoNo;
using BravoNo.Networking;
using System.Collections.Generic;
using UnityEngine;

public class RemoteBuilderItemManager : RemoteObjectManager
{
    #region Paths

    const string BUILDER_ITEMS_PATH = "/builderItems";

    static string BUILDER_ITEM_PATH(string builderItemId)
    {
        return $"{BUILDER_ITEMS_PATH}/{builderItemId}";
    }

    #endregion

    public void GetBuilderItems(MonoBehaviour requestingComponent = null, GenericCompletion<List<BuilderItem>> Completion = null)
    {
        var request = GETRequest(BUILDER_ITEMS_PATH);
        SendRequest(request, requestingComponent, null, (string responseString) =>
        {
            // The raw string is stored before parsing, so a later GetCachedBuilderItems reuses it
            // until HttpCache is cleared.
            HttpCache.Instance.StoreResponse(BUILDER_ITEMS_PATH, responseString);
            return GenericHelper.FromJSON<List<BuilderItem>>(responseString);

        }, Completion);
    }

    public void GetCachedBuilderItems(MonoBehaviour requestingComponent, GenericCompletion<List<BuilderItem>> Completion)
    {
        string responseString;
        if (HttpCache.Instance.TryGetResponse(BUILDER_ITEMS_PATH, out responseString))
        {
            // On a hit, Completion runs at once with the list parsed anew from the stored string,
            // null and Success. On a miss, GetBuilderItems fetches the list and fills the cache.
            Completion?.Invoke(GenericHelper.FromJSON<List<BuilderItem>>(responseString), null, RequestStatus.Success);
        }
        else
        {
            GetBuilderItems(requestingComponent, Completion);
        }
    }

    public void GetBuilderItem(BuilderItem builderItem, MonoBehaviour requestingComponent, GenericCompletion<BuilderItem> Completion)
    {
        var request = GETRequest(BUILDER_ITEM_PATH(builderItem.id));
        SendRequest(request, requestingComponent, Completion: Completion);
    }

    public void CreateNewBuilderItem(string name, MonoBehaviour requestingComponent, GenericCompletion<string> Completion)
    {
        var request = POSTRequest(BUILDER_ITEMS_PATH);
        // Only "name" is passed as the property list to serialize.
        var sendData = new BuilderItem { name = name }.ToJSON(new List<string> { "name" });
        SendRequest(request, requestingComponent, sendData, (string responseString) =>
        {
            return GenericHelper.FromJSON<BuilderItem>(responseString).id;

        }, Completion);
    }

    public void UpdateBuilderItem(BuilderItem builderItem, MonoBehaviour requestingComponent, GenericCompletion<bool> Completion)
    {
        var request = PUTRequest(BUILDER_ITEM_PATH(builderItem.id));
        var sendData = builderItem.ToJSON(builderItem.RemoteUpdatableProperties());
        SendRequest(request, requestingComponent, sendData: sendData, Completion: Completion);
    }

    public void DeleteBuilderItem(BuilderItem builderItem, MonoBehaviour requestingComponent, GenericCompletion<bool> Completion)
    {
        var request = DELETERequest(BUILDER_ITEM_PATH(builderItem.id));
        SendRequest(request, requestingComponent, Completion: Completion);
    }
}
