/*
 * Holds the UI references for the win modal's page and plays the reward gold animations one after
 * another. Home button clicks are forwarded to onHomeButtonPressed once Start has run.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Spine.Unity;
using BravoNo.UI;

public class WinLevelModalContent : MonoBehaviour {

    public Toggle downVoteToggle;
    public Toggle upVoteToggle;
    public Toggle[] tipToggles;
    public Button homeButton;
    public Text tipHeaderText;

    public GameObject tipGrouper;

    public SkeletonGraphic[] rewardGoldGraphics;

    public UnityEvent onHomeButtonPressed = new UnityEvent();

    // MARK: -

    void Start() {
        homeButton.onClick.AddListener(onHomeButtonPressed.Invoke);
    }

    public IEnumerator PlayGoldFoundAnimations(int goldFoundCount) {
        yield return new WaitForSeconds(0.5f);

        // After a half-second pause, each of the first goldFoundCount graphics plays "get" once
        // and then loops "idle_gold", 0.2 seconds apart; goldFoundCount must not exceed the length
        // of rewardGoldGraphics.
        for (int i = 0; i < goldFoundCount; i++) {
            var state = rewardGoldGraphics[i].AnimationState;
            state.SetAnimation(0, "get", false);
            state.AddAnimation(0, "idle_gold", true, 0);
            yield return new WaitForSeconds(0.2f);
        }
    }

    /// <summary>
    /// Shows or hides the tip toggles together with their header text.
    /// </summary>
    public void SetTippingEnabled(bool enabled) {
        tipGrouper.SetActive(enabled);
        tipHeaderText.gameObject.SetActive(enabled);
    }
}
