/*
 * Play page that lists campaign level packs in a scroller, followed by one community cell. At most
 * one pack is selected: at first the pack holding the current level, later whichever pack the user
 * expanded. The selected pack gets the expanded height, and its cell, recorded while cells are
 * built, gets the current level highlighted. Pressing a level or the community cell requests play
 * from the level manager. On success the scene changes; on failure the activity view is removed
 * and the error is shown.
 */
using BravoNo;
using BravoNo.Networking;
using BravoNo.UI;
using UnityEngine;
using EnhancedUI.EnhancedScroller;

public class PlayPageContent : PulloutPageContent, IEnhancedScrollerDelegate, IPlayLevelPackCellDelegate, IPlayCommunityCellDelegate {

	public EnhancedScroller scroller;
	public PlayLevelPackCell playLevelPackCellPrefab;
    public PlayCommunityCell playCommunityCellPrefab;

	private RemoteLevelManager _levelManager;
    public RemoteLevelManager levelManager {
        get {
			if (_levelManager == null) { _levelManager = GetComponent<RemoteLevelManager>(); }
			return _levelManager;
        }
    }

	/// <summary>
	/// These hold the selected pack and the cell currently showing it. The cell reference is set as
	/// cells are built and can go stale when the scroller reuses cells.
	/// </summary>
	private LevelPackIndex _selectedLevelPackIndex;
    private PlayLevelPackCell _selectedLevelPackCell;

	private void Start() {
		scroller.Delegate = this;
		LoadCampaignLevelPacks();
	}

    private void LoadCampaignLevelPacks() {
        // If the current level appears in several packs, the last pack in the list becomes
        // selected.
        foreach (var levelPackIndex in CampaignIndexCache.LevelPackIndexes) {
            if (LevelContext.Instance.level != null && levelPackIndex.levelIds.Contains(LevelContext.Instance.level.id)) {
                _selectedLevelPackIndex = levelPackIndex;
            }
        }
        
        // The reload must come before highlighting. Building the cells records
        // _selectedLevelPackCell and rebuilds its level list, which hides any earlier highlight.
        scroller.ReloadData();
        UpdateCampaignLevelHighlight();
	}

    private void UpdateCampaignLevelHighlight() {
        // Comparing the cell's levelPackIndex guards against a reused cell that now shows another
        // pack. The level's position in levelIds serves as the level cell index.
        if (LevelContext.Instance.level != null && _selectedLevelPackIndex != null && _selectedLevelPackCell != null && _selectedLevelPackCell.levelPackIndex == _selectedLevelPackIndex && _selectedLevelPackIndex.levelIds.Contains(LevelContext.Instance.level.id)) {
            int levelIndex = _selectedLevelPackIndex.levelIds.IndexOf(LevelContext.Instance.level.id);
            _selectedLevelPackCell.HighlightLevelIndex(levelIndex);
        }
    }

	public void DiscordButtonPressed() {
		Application.OpenURL("https://community.example/discord");
	}

    #region IEnhancedScrollerDelegate
    EnhancedScrollerCellView IEnhancedScrollerDelegate.GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex) {
        // Data indices 0 to N-1 are level packs, and index N, one past the last pack, is the
        // community cell. GetNumberOfCells returns N+1 to match.
        if (dataIndex == PlayCommunityCellIndex()) {
            var communityCell = scroller.GetCellView(playCommunityCellPrefab) as PlayCommunityCell;
            communityCell.Delegate = this;
            return communityCell;
        } else {
            var levelPackCell = scroller.GetCellView(playLevelPackCellPrefab) as PlayLevelPackCell;
            levelPackCell.Delegate = this;
            var levelPackIndex = CampaignIndexCache.LevelPackIndexes[dataIndex];
            bool isSelected = levelPackIndex == _selectedLevelPackIndex;
            if (isSelected) {
                _selectedLevelPackCell = levelPackCell;
            }
            levelPackCell.Configure(levelPackIndex, isSelected);
            return levelPackCell;
        }
    }

    private int PlayCommunityCellIndex() {
        return CampaignIndexCache.LevelPackIndexes.Count;
    }

    float IEnhancedScrollerDelegate.GetCellViewSize(EnhancedScroller scroller, int dataIndex) {
        if (dataIndex == PlayCommunityCellIndex()) {
            return PlayCommunityCell.CELL_HEIGHT;
        }
        // Only the selected pack is tall. For example, a selected four-level pack is 296, while
        // the other packs are 86 and the community cell is 106.
        if (_selectedLevelPackIndex != null) {
            int index = CampaignIndexCache.LevelPackIndexes.IndexOf(_selectedLevelPackIndex);
            if (dataIndex == index) {
                return PlayLevelPackCell.ExpandedCellHeight(_selectedLevelPackIndex);
            }
        }
        return PlayLevelPackCell.DEFAULT_HEIGHT;
    }

    int IEnhancedScrollerDelegate.GetNumberOfCells(EnhancedScroller scroller) {
        return CampaignIndexCache.LevelPackIndexes.Count + 1;
    }
    #endregion

    #region IPlayLevelPackCellDelegate
    void IPlayLevelPackCellDelegate.CellDidToggle(PlayLevelPackCell cell) {
        // Expanding replaces the selection and collapsing clears it. The reload then reconfigures
        // every visible pack cell, so a previously expanded pack collapses.
        if (cell.isExpanded) {
			_selectedLevelPackIndex = cell.levelPackIndex;
            _selectedLevelPackCell = cell;
        } else {
            _selectedLevelPackIndex = null;
            _selectedLevelPackCell = null;
        }
		scroller.ReloadData();
        UpdateCampaignLevelHighlight();
    }

    void IPlayLevelPackCellDelegate.CellDidPressPlay(PlayLevelPackCell levelPackCell, PlayLevelCell levelCell) {
        pulloutMenu.DisplayActivityView();
        // On success the activity view stays up through the scene transition; only the failure
        // path dismisses it before showing the error.
        levelManager.PlayLevel(levelCell.levelIndex.id, this, (response, error, status) => {
            if (status == RequestStatus.Success) {
                SceneTransitioner.TransitionToCampaignGameplayScene(response);
            } else {
              pulloutMenu.DismissActivityView();
              pulloutPage.DisplayErrorText(error.message, status);
            }
        });
    }
    #endregion

    #region IPlayCommunityCellDelegate
    void IPlayCommunityCellDelegate.CellDidPressPlay(PlayCommunityCell cell) {
        pulloutMenu.DisplayActivityView();
        levelManager.QuickplayLevel(this, (quickplayResponse, error, status) => {
            if (status == RequestStatus.Success) {
                SceneTransitioner.TransitionToCommunityGameplayScene(quickplayResponse);
            } else {
              pulloutMenu.DismissActivityView();
              pulloutPage.DisplayErrorText(error.message, status);
            }
        });
    }
    #endregion
}
