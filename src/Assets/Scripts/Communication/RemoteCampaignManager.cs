/*
 * Wraps the server's campaign and level-pack endpoints. Each public method builds a request
 * through the inherited GET/POST/PUT/DELETE helpers and passes it to SendRequest, which hands the
 * typed result or error to the caller's completion. No state is kept between calls, and every path
 * here is relative to the server URL that the base class prepends.
 */
using UnityEngine;

public class RemoteCampaignManager : RemoteObjectManager
{
    #region Classes

    /// <summary>
    /// Shape of the GetCampaignData response: one call returns both the index and the progress.
    /// </summary>
    public class GetCampaignDataResponse
    {
        public CampaignIndex campaignIndex;
        public CampaignProgress campaignProgress;
    }

    #endregion

    #region Paths

    const string CAMPAIGN_PATH = "/campaign";
    const string CAMPAIGN_DATA_PATH = CAMPAIGN_PATH + "/data";
    const string PUBLISH_CAMPAIGN_PATH = CAMPAIGN_PATH + "/publish";
    const string LEVEL_PACKS_PATH = "/levelPacks";

    #endregion

    public void GetCampaignData(MonoBehaviour requestingComponent, GenericCompletion<GetCampaignDataResponse> Completion)
    {
        var request = GETRequest(CAMPAIGN_DATA_PATH);
        SendRequest(request, requestingComponent, Completion: Completion);
    }

    public void GetCampaign(MonoBehaviour requestingComponent, GenericCompletion<Campaign> Completion)
    {
        var request = GETRequest(CAMPAIGN_PATH);
        SendRequest(request, requestingComponent, Completion: Completion);
    }

    public void UpdateCampaign(Campaign campaign, bool publish, MonoBehaviour requestingComponent, GenericCompletion<Campaign> Completion)
    {
        // The publish flag chooses the endpoint, not a field in the body: the same serialized
        // campaign goes to /campaign/publish when true and to /campaign otherwise.
        var request = PUTRequest(publish ? PUBLISH_CAMPAIGN_PATH : CAMPAIGN_PATH);
        SendRequest(request, requestingComponent, sendData: campaign.ToJSON(), Completion: Completion);
    }

    public void CreateLevelPack(MonoBehaviour requestingComponent, GenericCompletion<LevelPack> Completion)
    {
        var request = POSTRequest(LEVEL_PACKS_PATH);
        SendRequest(request, requestingComponent, Completion: Completion);
    }

    public void DeleteLevelPack(LevelPack levelPack, MonoBehaviour requestingComponent, GenericCompletion<bool> Completion)
    {
        // The pack is named only by its id in the path and no body is sent; for example, id "abc"
        // gives DELETE /levelPacks/abc.
        var request = DELETERequest($"{LEVEL_PACKS_PATH}/{levelPack.id}");
        SendRequest(request, requestingComponent, Completion: Completion);
    }
}
