/*
 * Client calls for purchases: creating one, starting its Steam payment and validating it. The last
 * two build their paths from purchase.id, so they need a purchase that already has an id, such as
 * the one CreateNew's completion delivers.
 */
using System.Collections.Generic;
using UnityEngine;

public class RemotePurchaseManager : RemoteObjectManager
{
    #region Classes

    public class SteamPurchaseRequest
    {
        public string steamId;
        public string language;
    }

    #endregion

    #region Paths

    const string PURCHASES_PATH = "/purchases";

    static string PURCHASE_PATH(string purchaseId)
    {
        return $"{PURCHASES_PATH}/{purchaseId}";
    }

    #endregion

    public void CreateNew(Purchase purchase, MonoBehaviour requestingComponent, GenericCompletion<Purchase> Completion)
    {
        var request = POSTRequest(PURCHASES_PATH);
        SendRequest(request, requestingComponent, sendData: purchase.ToJSON(), Completion: Completion);
    }

    public void InitSteamPurchase(Purchase purchase, SteamPurchaseRequest steamPurchaseRequest, MonoBehaviour requestingComponent = null, GenericCompletion<bool> completion = null)
    {
        var request = POSTRequest(PURCHASE_PATH(purchase.id) + "/steam");
        SendRequest(request, requestingComponent, sendData: steamPurchaseRequest.ToJSON(), Completion: completion);
    }

    public void Validate(Purchase purchase, string propertyName = null, MonoBehaviour requestingComponent = null, GenericCompletion<bool> completion = null)
    {
        var request = POSTRequest(PURCHASE_PATH(purchase.id) + "/validate");
        // With no propertyName, the POST has no body. Otherwise ToJSON is limited to that single
        // property; for example, passing "x" sends only field x.
        var sendData = propertyName == null ? null : purchase.ToJSON(new List<string> { propertyName });
        SendRequest(request, requestingComponent, sendData: sendData, Completion: completion);
    }
}
