/*
 * Slides the campaign panel in after admin login. It then opens either the campaign page or, if a
 * level pack id was remembered, that pack's page.
 */
using BravoNo;
using UnityEngine;

public class CampaignManagerScene : AdminManagerScene
{
    /// <summary>
    /// Static, so it outlasts this scene instance; CampaignPageContent clears it when the campaign
    /// page starts.
    /// </summary>
    public static string lastOpenedLevelPackId;
    public CampaignManagerPanel campaignManagerPanel;
    public GameObject campaignPageContentPrefab;
    public GameObject levelPackPageContentPrefab;

    protected override void Awake()
    {
        base.Awake();
        
        RectTransform campaignManagerRect = campaignManagerPanel.GetComponent<RectTransform>();
        // Moved right by its own width at start; login moves it back by the same width.
        campaignManagerRect.anchoredPosition += new Vector2(campaignManagerRect.rect.width, 0f);
    }

    protected override void OnAdminLoginComplete(User user)
    {
        campaignManagerPanel.gameObject.SetActive(true);
        RectTransform campaignManagerRect = campaignManagerPanel.GetComponent<RectTransform>();
        Vector2 onscreenPosition = campaignManagerRect.anchoredPosition - new Vector2(campaignManagerRect.rect.width, 0f);
        this.AnimateAnchoredPosition(campaignManagerRect, 8f, campaignManagerRect.anchoredPosition, onscreenPosition);
        
        if (!string.IsNullOrEmpty(lastOpenedLevelPackId))
        {
            var levelPackPageContent = campaignManagerPanel.LoadPageContent(levelPackPageContentPrefab);
            var levelPackPageController = levelPackPageContent.GetComponent<LevelPackPageContent>();
            // The id is set after the page is instantiated, so the level pack page gets it before
            // its own setup uses it.
            levelPackPageController.levelPackId = lastOpenedLevelPackId;
        }
        else
        {
            campaignManagerPanel.LoadPageContent(campaignPageContentPrefab);
        }
    }
}
