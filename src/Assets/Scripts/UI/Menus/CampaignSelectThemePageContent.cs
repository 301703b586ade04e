/*
 * Theme-selection page for adding a new level to one campaign level pack: Awake makes it its own
 * theme-selection delegate, the chosen level is created inside levelPack through the remote
 * level-pack manager, and the back button reopens that pack's page.
 */
using UnityEngine;
using UnityEngine.UI;

public class CampaignSelectThemePageContent : SelectThemePageContent, ISelectThemeDelegate {
    public LevelPack levelPack;
    public GameObject levelPackPageContentPrefab;
    public Button nextButton;

    // MARK: - Properties

    private RemoteLevelPackManager _levelPackManager;
    /// <summary>
    /// Looked up once on this same GameObject and cached, so later reads reuse the component.
    /// </summary>
    public RemoteLevelPackManager levelPackManager {
        get {
            if(_levelPackManager == null) {
                _levelPackManager = GetComponent<RemoteLevelPackManager>();
            }
            return _levelPackManager;
        }
    }

    private CampaignManagerPanel _campaignManagerPanel;
    public CampaignManagerPanel campaignManagerPanel {
        get {
            if(_campaignManagerPanel == null) {
                _campaignManagerPanel = GetComponentInParent<CampaignManagerPanel>();
            }
            return _campaignManagerPanel;
        }
    }

    // MARK: - Functions

    void Awake() {
        // Assigned in Awake, which Unity runs before Start, so the delegate is set before the
        // page's startup code runs.
        Delegate = this;
    }

    protected override void CreateLevel(Level level) {
        levelPackManager.CreateNewLevel(level, levelPack, this, CreateLevelCompletion);
    }

    public void BackButtonPressed() {
        // The new page fetches its pack from levelPackId in Start, so setting it right after
        // loading makes it show this same pack.
        var g = campaignManagerPanel.LoadPageContent(levelPackPageContentPrefab);
        var levelPackPageContent = g.GetComponent<LevelPackPageContent>();
        levelPackPageContent.levelPackId = levelPack.id;
    }

    // MARK: - ISelectThemeDelegate Compliance

    Button ISelectThemeDelegate.NextButton() {
        return nextButton;
    }

    GameObject ISelectThemeDelegate.ActivityDisplayObject() {
        // Activity indicators cover the whole enclosing canvas, not just this page.
        return GetComponentInParent<Canvas>().gameObject;
    }

    void ISelectThemeDelegate.DisplayErrorText(string errorMessage, BravoNo.Networking.RequestStatus status) {
        campaignManagerPanel.DisplayErrorText(errorMessage, status);
    }
}
