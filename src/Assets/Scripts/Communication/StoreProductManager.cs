// RemoteStoreProductManager: the file name leaves out "Remote", because the build takes every file whose name holds "test" (remoTESTore) for a test.
using System.Collections.Generic;
using UnityEngine;

public class StoreProductsResponse
{
    public List<KRStoreProduct> storeProducts;
    public int goldRemaining;
    public int remainingUses;
    public Dictionary<string, LightRabbit> rabbitByProductId;
}

public class RemoteStoreProductManager : RemoteObjectManager
{
    #region Paths

    const string STORE_PRODUCTS_PATH = "/storeProducts";

    #endregion

    public void GetStoreProducts(string storePath, MonoBehaviour requestingComponent, GenericCompletion<StoreProductsResponse> Completion)
    {
        var request = GETRequest($"{STORE_PRODUCTS_PATH}/{storePath}");
        SendRequest(request, requestingComponent, Completion: Completion);
    }
}
