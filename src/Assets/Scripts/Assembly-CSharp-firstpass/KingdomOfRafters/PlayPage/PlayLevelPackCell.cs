/*
 * Expandable scroller cell for a level pack. It shows the pack's name and its gold found out of
 * the total, and builds its embedded level list, which is visible only while the cell is expanded.
 * Toggles and level presses are passed up to the page delegate.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;

public class PlayLevelPackCell : ExpandableCell, ILevelPackLevelsListDelegate {
	public static float DEFAULT_HEIGHT = 86f;
    public static float ExpandedCellHeight(LevelPackIndex levelPackIndex) {
        // The height is a base of 96 plus 50 per level, so a five-level pack expands to 346.
        return 96 + levelPackIndex.levelIds.Count * 50;
    }

    public LevelPackIndex levelPackIndex;

    public Text nameText;
    public Text goldFoundText;
	public LevelPackLevelsList levelsList;

	private IPlayLevelPackCellDelegate _delegate;
    public IPlayLevelPackCellDelegate Delegate {
        set {
            _delegate = value;
        }
    }

	private void Awake() {
		// The toggle listener shows or hides the level list, then lets the delegate reload the
		// scroller with the new sizes.
		toggleListener = (bool expanded) => {
            levelsList.gameObject.SetActive(expanded);
			_delegate.CellDidToggle(this);
		};
	}

    public void Configure(LevelPackIndex levelPackIndex, bool isSelected) {
        this.levelPackIndex = levelPackIndex;
        _isExpanded = isSelected;
        levelsList.gameObject.SetActive(isSelected);
		levelsList.Delegate = this;
		levelsList.Configure(levelPackIndex.levelIndexes);
        nameText.text = levelPackIndex.name;
        LevelPackProgress levelPackProgress = CampaignProgressCache.GetLevelPackProgress(levelPackIndex.id);
        int goldFoundCount = levelPackProgress == null ? 0 : levelPackProgress.goldFoundCount;
        // Shows found / total, for example "4 / 9". The found count defaults to 0 when the pack
        // has no progress.
        goldFoundText.text = goldFoundCount + " / " + CampaignIndexCache.GetLevelPackIndex(levelPackIndex.id).goldCount;
    }

    private int GoldFoundSum(List<int> goldFoundCounts) {
        int sum = 0;
        foreach (int goldFoundCount in goldFoundCounts) {
            sum += goldFoundCount;
        }
        return sum;
    }

    public void HighlightLevelIndex(int index) {
        levelsList.HighlightIndex(index);
    }

    #region LevelPackLevelsListDelegate
    void ILevelPackLevelsListDelegate.CellDidPressPlay(PlayLevelCell cell) {
        _delegate.CellDidPressPlay(this, cell);
    }
    #endregion
}
