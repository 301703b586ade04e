/*
 * Runs the level-complete modal: it loads its content page into a Modal, wires the retry, next and
 * home callbacks, and shows and reads back the player's vote and gold tip. Configure is expected
 * to run before Start, which uses the stored user data to play the gold-found animations.
 */
using BravoNo;
using BravoNo.UI;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class WinLevelModal : MonoBehaviour {
    public GameObject modalPageContentPrefab;

    private Modal _modal;
    private WinLevelModalContent _modalContent;

    private UserLevelData _userLevelData;
    private UnityAction _OnNextButtonPressed;

    private void Awake() {
        _modal = GetComponentInChildren<Modal>();
        // The content page is loaded in Awake so it exists before Configure or Start use it.
        _modalContent = _modal.LoadContent(modalPageContentPrefab, null, null).GetComponent<WinLevelModalContent>();
    }

    public void Configure(Level level, UserLevelData userLevelData,
        UnityAction OnRetryButtonPressed,
        UnityAction OnNextButtonPressed,
        UnityAction OnHomeButtonPressed) {
        _userLevelData = userLevelData;
        _OnNextButtonPressed = OnNextButtonPressed;
        // The modal's close button acts as retry and its action button as next.
        _modal.onCloseButtonPressed.AddListener(OnRetryButtonPressed);
        _modal.onActionButtonPressed.AddListener(OnNextButtonPressed);
        _modalContent.onHomeButtonPressed.AddListener(OnHomeButtonPressed);

        _modal.headerText.SetLocalizedParam("LEVEL_NAME", level.name);
        _modal.headerText.SetLocalizedParam("USERNAME", level.username);
        // Tipping is hidden on campaign levels.
        _modalContent.SetTippingEnabled(!level.isCampaign);

        // Without user data, the toggles keep the state they already have.
        if (userLevelData != null) {
            SetRating(userLevelData.rating);
            SetBuilderTip(userLevelData.builderTip);
        }
    }

    public void ReturnPressed() {
        // Reuses the next callback stored by Configure.
        _OnNextButtonPressed();
    }

    // MARK: -

    public void SetRating(int rating) {
        // A rating of -1 turns on the down vote, 1 the up vote, and any other value turns both
        // off.
        _modalContent.downVoteToggle.isOn = rating == -1;
        _modalContent.upVoteToggle.isOn = rating == 1;
    }

    public void SetBuilderTip(int? builderTip) {
        // Clears every tip through the toggle group of the first toggle, so at least one tip
        // toggle is required.
        _modalContent.tipToggles[0].group.SetAllTogglesOff();
        foreach (var tipToggle in _modalContent.tipToggles) {
            if (!builderTip.HasValue) {
                // Each label is parsed as a gold amount: a toggle showing 10 with 7 gold remaining
                // is disabled.
                var goldTip = int.Parse(tipToggle.GetComponentInChildren<Text>().text);
                tipToggle.interactable = (goldTip <= User.Current.userData.goldRemaining);
            }
            else {
                tipToggle.interactable = false;
            }
        }
        if (builderTip.HasValue) {
            _modalContent.tipHeaderText.SetLocalizedTerm("ALREADY_TIPPED");
        }
    }

    // MARK: -

    private void Start() {
        // With no user data the gold count is 0 and no reward animation plays.
        var goldCount = _userLevelData != null ? _userLevelData.GoldIndexesFound().Count : 0;
        StartCoroutine(_modalContent.PlayGoldFoundAnimations(goldCount));
    }

    public int CurrentRating() {
        // The down vote is checked first, so it wins if both toggles are on.
        if (_modalContent.downVoteToggle.isOn) {
            return -1;
        }

        if (_modalContent.upVoteToggle.isOn) {
            return 1;
        }

        return 0;
    }

    public int? CurrentBuilderTip() {
        foreach (var toggle in _modalContent.tipToggles) {
            if (toggle.isOn) {
                // The first tip toggle that is on gives the tip, parsed from its label text.
                return int.Parse(toggle.GetComponentInChildren<Text>().text);
            }
        }
        return null;
    }
}
