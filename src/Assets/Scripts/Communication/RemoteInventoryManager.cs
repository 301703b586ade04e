/*
 * Client calls for the user's inventory: fetching it, redeeming a store product and spending a
 * hint on a level. Each builds a path relative to the server URL and passes the request to the
 * inherited SendRequest with the caller's completion.
 */
using UnityEngine;

public class RemoteInventoryManager : RemoteObjectManager
{
    #region Classes

    /// <summary>
    /// Serialized as the body of RedeemProduct; storeProductId names the product being redeemed.
    /// </summary>
    public class RedeemRequest
    {
        public string storeProductId;
        public string annotation;
    }

    #endregion

    #region Paths

    const string INVENTORY_PATH = "/inventory";
    const string REDEEM_PATH = INVENTORY_PATH + "/redeem";

    /// <summary>
    /// Builds the per-level hint path; for example, level id "L1" gives /inventory/hints/L1.
    /// </summary>
    static string HINT_PATH(string levelId)
    {
        return $"{INVENTORY_PATH}/hints/{levelId}";
    }

    #endregion

    public void GetInventory(MonoBehaviour requestingComponent, GenericCompletion<Inventory> Completion)
    {
        var request = GETRequest(INVENTORY_PATH);
        SendRequest(request, requestingComponent, Completion: Completion);
    }

    public void RedeemProduct(RedeemRequest redeemRequest, MonoBehaviour requestingComponent, GenericCompletion<bool> Completion)
    {
        var request = POSTRequest(REDEEM_PATH);
        SendRequest(request, requestingComponent, sendData: redeemRequest.ToJSON(), Completion: Completion);
    }

    /// The level's hint replay; the first use on a level spends one of the user's hints.
    public void UseHint(Level level, MonoBehaviour requestingComponent, GenericCompletion<UserLevelReplay> Completion)
    {
        var request = POSTRequest(HINT_PATH(level.id));
        SendRequest(request, requestingComponent, Completion: Completion);
    }
}
