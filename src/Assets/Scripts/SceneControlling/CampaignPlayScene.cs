/*
 * Campaign flavour of CommunityPlayScene. It keeps the user's starting campaign level pointed at
 * the current level, or at the following one after a win. It chains into the next campaign level
 * through a remote request, and it keeps the cached gold counts for the level and its level pack
 * in step with remote updates.
 */
using BravoNo;
using BravoNo.Networking;
using UnityEngine;

public class CampaignPlayScene : CommunityPlayScene
{
    public override void LoadLevel( Level level, UserLevelData userLevelData, Replay replay = null )
    {
        base.LoadLevel( level, userLevelData, replay );
        User.Current.userData.startingCampaignLevelId = level.id;
    }

    public override void OnRoundWon()
    {
        base.OnRoundWon();
        var nextCampaignLevelId = CampaignIndexCache.CampaignLevelIdAfter( level.id );
        if ( nextCampaignLevelId != null )
        {
            // After the final campaign level there is no next id, so the starting level stays on
            // the level just won.
            User.Current.userData.startingCampaignLevelId = nextCampaignLevelId;
        }
    }

    protected override void LoadNextLevel()
    {
        var nextLevelId = CampaignIndexCache.CampaignLevelIdAfter( level.id );

        // At the end of the campaign, the board is reset and the pullout menu is shown in place of
        // loading another level.
        if ( nextLevelId == null )
        {
            gameplayManager.ResetEnvironment( _userLevelData );
            DismissWinLevelModal();
            DisplayPulloutMenu();
            return;
        }

        // The activity view covers the remote request. It is dismissed only on failure, because
        // success moves to a new scene.
        canvas.DisplayActivityView();

		levelManager.PlayLevel( nextLevelId, this, delegate( RemoteLevelManager.PlayLevelResponse response, RemoteObjectManager.Error error, RequestStatus status )
		{
			if ( status == RequestStatus.Success )
			{
				SceneTransitioner.TransitionToCampaignGameplayScene( response );
			}
			else
			{
				canvas.DismissActivityView();
				notificationPanel.DisplayError( error.message, 3 );
			}
            
		} );
    }
     
    protected override void OnUserLevelDataUpdatedRemotely( UserLevelData userLevelData )
    {
        base.OnUserLevelDataUpdatedRemotely( userLevelData );

        var cachedLevelProgress = CampaignProgressCache.GetLevelProgress( level.id );
        var oldFoundGoldCount = cachedLevelProgress == null ? 0 : cachedLevelProgress.goldFoundCount;
        var newFoundGoldCount = userLevelData.GoldIndexesFound().Count;
        CampaignProgressCache.SetLevelProgress( level.id, newFoundGoldCount, userLevelData.wonAt );
        var campaignIndex = CampaignIndexCache.GetLevelIndex( level.id );
        var cachedLevelPackProgress = CampaignProgressCache.GetLevelPackProgress( campaignIndex.levelPackId );
        var oldLevelPackFoundGold = cachedLevelPackProgress == null ? 0 : cachedLevelPackProgress.goldFoundCount;
        // The pack total is adjusted by the level's gold delta rather than recounted. For example,
        // if the level's cached gold was 2 and is now 3, and the pack had 10, the pack becomes 11.
        CampaignProgressCache.SetLevelPackProgress( campaignIndex.levelPackId, oldLevelPackFoundGold + ( newFoundGoldCount - oldFoundGoldCount ) );
    }
}
