/*
 * Builds one level cell per level in a pack, locks or unlocks each and fills it from cached
 * campaign progress, and can move a shared highlight onto one cell. Cell presses are forwarded to
 * the delegate, which must be set first.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class LevelPackLevelsList : MonoBehaviour, IPlayLevelCellDelegate {

    public GameObject highlight;

    private ILevelPackLevelsListDelegate _delegate;
    public ILevelPackLevelsListDelegate Delegate {
        set {
            _delegate = value;
        }
    }

    public GameObject playLevelCellPrefab;
    private PlayLevelCell[] _levelCells;

    private void OnEnable() {
        HideHighlight();
    }

    public void Configure(List<LevelIndex> levelIndexes) {
        ReloadLevelCells(levelIndexes.Count);
        // Starting at true keeps the first level open. A later level is locked only if it has no
        // progress and the level before it was not won. Example: with A won and B and C untouched,
        // B is open and C is locked.
        bool previousLevelWon = true;
        for (int i = 0; i < levelIndexes.Count; i++) {
            var levelIndex = levelIndexes[i];
            var levelCell = _levelCells[i];
            levelCell.Delegate = this;
            LevelProgress levelProgress = CampaignProgressCache.GetLevelProgress(levelIndex.id);
            int goldFoundCount = levelProgress == null ? 0 : levelProgress.goldFoundCount;
            bool locked = levelProgress == null && !previousLevelWon;
            levelCell.Configure(levelIndex, i + 1, locked, goldFoundCount);
            previousLevelWon = levelProgress != null && levelProgress.wonAt != null;
        }
    }

    private void ReloadLevelCells(int count) {
        // The highlight moves back under this list before old cells are destroyed, so it is not
        // destroyed along with a cell it was parented to. DestroyImmediate clears the old cells
        // from the hierarchy before the new ones are added.
        HideHighlight();
        if (_levelCells != null) {
            foreach (PlayLevelCell levelCell in _levelCells) {
                DestroyImmediate(levelCell.gameObject);
            }
        }

        _levelCells = new PlayLevelCell[count];
        for (int i = 0; i < _levelCells.Length; i++) {
            GameObject newLevelCellGO = Instantiate(playLevelCellPrefab, Vector3.zero, Quaternion.identity, transform);
            newLevelCellGO.transform.SetAsFirstSibling();
            // Each new cell becomes the first sibling, so filling the array from the end makes
            // array index match on-screen order. For three cells, the last one instantiated is
            // first on screen and sits at index 0.
            _levelCells[count - 1 - i] = newLevelCellGO.GetComponent<PlayLevelCell>();
        }
    }

    public void HighlightIndex(int index) {
        var levelCell = _levelCells[index];
        highlight.SetActive(true);
        highlight.transform.SetParent(levelCell.transform);
        (highlight.transform as RectTransform).anchoredPosition = Vector3.zero;
    }

    private void HideHighlight() {
        highlight.transform.SetParent(transform);
        highlight.SetActive(false);
    }

    #region IPlayLevelCellDelegate
    void IPlayLevelCellDelegate.CellDidPressPlay(PlayLevelCell cell) {
        _delegate.CellDidPressPlay(cell);
    }
    #endregion
}
