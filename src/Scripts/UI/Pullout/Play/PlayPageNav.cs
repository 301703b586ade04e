/*
 * Each public method tells the pullout menu to load one of three assigned page data assets,
 * without checking whether that page is already shown.
 */
using BravoNo.UI;
using UnityEngine;

public class PlayPageNav : PulloutPageNav
{
    public PulloutPageData campaignPageData;
    public PulloutPageData communityPageData;
    public PulloutPageData likedPageData;

    public void CampaignButtonPressed()
    {
        pulloutMenu.LoadPageData(campaignPageData);
    }

    public void CommunityButtonPressed()
    {
        pulloutMenu.LoadPageData(communityPageData);
    }

    public void LikedButtonPressed()
    {
        pulloutMenu.LoadPageData(likedPageData);
    }
}
