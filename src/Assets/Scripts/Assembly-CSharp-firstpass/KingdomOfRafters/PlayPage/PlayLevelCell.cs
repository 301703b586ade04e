/*
 * Scroller cell for one level. Configure sets its numbered name, its lock state and three coin
 * sprites. A press reaches the delegate only when the cell has a level and is unlocked.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayLevelCell : EnhancedUI.EnhancedScroller.EnhancedScrollerCellView {
    private IPlayLevelCellDelegate _delegate;
    public IPlayLevelCellDelegate Delegate {
        set {
            _delegate = value;
        }
    }

    public Text nameText;

    public LevelIndex levelIndex;

    public GameObject progressDisplay;
    public Image[] coinImages;
    public Sprite coinSprite;
    public Sprite placeholderCoinSprite;
    public GameObject lockedDisplay;

    private bool _isLocked;

    public void Configure(LevelIndex levelIndex, int number, bool isLocked, int goldFoundCount) {
        this.levelIndex = levelIndex;
        _isLocked = isLocked;
        // A null level only clears the name; the progress display, lock display and button state
        // keep their previous values.
        if (levelIndex == null) {
            nameText.text = string.Empty;
        } else {
            nameText.text = number + ". " + levelIndex.name;
            progressDisplay.SetActive(!isLocked);
            lockedDisplay.SetActive(isLocked);
            GetComponent<Button>().interactable = !isLocked;
            if (!isLocked) {
                DisplayGoldFound(goldFoundCount);
            }
        }
    }

    private void DisplayGoldFound(int goldFoundCount) {
        // There are exactly three coin slots. With goldFoundCount 2, the first two show the coin
        // sprite and the third shows the placeholder; counts above 3 fill all three.
        for (int i = 0; i < 3; i++) {
            Sprite coinSprite = i < goldFoundCount ? this.coinSprite : placeholderCoinSprite;
            coinImages[i].sprite = coinSprite;
        }
    }

    public void PlayPressed() {
        if (levelIndex != null && !_isLocked) {
            _delegate.CellDidPressPlay(this);
        }
    }
}
