/*
 * Shows the campaign's level packs in an EnhancedScroller, with at most one pack expanded. The
 * admin can add, rename, delete, reorder and open packs, and publish the campaign. The page is
 * both the scroller's data source and every cell's delegate, so cells report user actions back
 * here. _campaign is the one model the scroller reads; each completion replaces, resets or edits
 * it and reloads the scroller. Opening a pack replaces this page with the level pack page in the
 * shared panel.
 */
using I2.Loc;
using System.Collections.Generic;
using EnhancedUI.EnhancedScroller;
using UnityEngine;
using UnityEngine.UI;
using BravoNo;
using BravoNo.Networking;
using BravoNo.UI;

public class CampaignPageContent : MonoBehaviour, IEnhancedScrollerDelegate, ILevelPackCellDelegate
{
    public EnhancedScroller scroller;
    public LevelPackCell levelPackCellPrefab;
    public GameObject levelPackPageContentPrefab;
    public Button publishButton;

    private RemoteCampaignManager _campaignManager;
    private RemoteLevelPackManager _levelPackManager;
    private CampaignManagerPanel _campaignManagerPanel;
    private Canvas _canvas;
    /// <summary>
    /// Not null after Start: a failed fetch resets it to an empty campaign, so the scroller still
    /// has a list to count.
    /// </summary>
    private Campaign _campaign;
    /// <summary>
    /// The one expanded pack, or null; cleared whenever the campaign is fetched or published.
    /// </summary>
    private LevelPack _selectedLevelPack;
    
    public RemoteCampaignManager campaignManager
    {
        get
        {
            if (_campaignManager == null)
            {
                _campaignManager = GetComponent<RemoteCampaignManager>();
            }
            return _campaignManager;
        }
    }

    public RemoteLevelPackManager levelPackManager
    {
        get
        {
            if (_levelPackManager == null)
            {
                _levelPackManager = GetComponent<RemoteLevelPackManager>();
            }
            return _levelPackManager;
        }
    }

    public CampaignManagerPanel campaignManagerPanel
    {
        get
        {
            if (_campaignManagerPanel == null)
            {
                _campaignManagerPanel = GetComponentInParent<CampaignManagerPanel>();
            }
            return _campaignManagerPanel;
        }
    }

    void Start()
    {
        // Clears the remembered pack so a later admin login opens this campaign page.
        CampaignManagerScene.lastOpenedLevelPackId = null;
        _canvas = GetComponentInParent<Canvas>();
        // An empty campaign is set before the delegate, so a scroller reload before the fetch
        // completes sees zero cells.
        InitializeCampaign();
        scroller.Delegate = this;
        RefreshCampaign();
    }

    private void InitializeCampaign()
    {
        _campaign = new Campaign();
        _campaign.levelPacks = new List<LevelPack>();
    }
    
    private void RefreshCampaign()
    {
        _canvas.DisplayActivityView();
        campaignManager.GetCampaign(this, GetCampaignCompletion);
    }

    private void UpdatePublishButton()
    {
        publishButton.interactable = _campaign.IsPublishable();
    }

    private void GetCampaignCompletion(Campaign campaign, RemoteObjectManager.Error error, RequestStatus status)
    {
        _canvas.DismissActivityView();
        // Cleared in both branches, so every pack comes back collapsed after a fetch.
        _selectedLevelPack = null;
        if (status == RequestStatus.Success)
        {
            campaignManagerPanel.noInternetGlyph.gameObject.SetActive(false);
            _campaign = campaign;
        }
        else
        {
            campaignManagerPanel.DisplayErrorText(error.message, status);
            InitializeCampaign();
        }
        scroller.ReloadData();
        
        // The button is enabled only when the loaded campaign reports itself publishable.
        UpdatePublishButton();
    }
    
    public void PublishButtonPressed()
    {
        _canvas.DisplayActivityView();
        // Passes true here; reordering passes false to the same call.
        campaignManager.UpdateCampaign(_campaign, true, this, PublishCampaignCompletion);
    }
    
    private void PublishCampaignCompletion(Campaign campaign, RemoteObjectManager.Error error, RequestStatus status)
    {
        _canvas.DismissActivityView();
        _selectedLevelPack = null;
        if (status == RequestStatus.Success)
        {
            campaignManagerPanel.noInternetGlyph.gameObject.SetActive(false);
            _campaign = campaign;
        }
        else
        {
            campaignManagerPanel.DisplayErrorText(error.message, status);
            InitializeCampaign();
        }
        scroller.ReloadData();
    }

    public void AddNewPackButtonPressed()
    {
        _canvas.DisplayActivityView();
        campaignManager.CreateLevelPack(this, CreateLevelPackCompletion);
    }
    
    private void CreateLevelPackCompletion(LevelPack levelPack, RemoteObjectManager.Error error, RequestStatus status)
    {
        _canvas.DismissActivityView();
        if (status == RequestStatus.Success)
        {
            campaignManagerPanel.noInternetGlyph.gameObject.SetActive(false);
            // On success the whole campaign is fetched again so the new pack appears.
            RefreshCampaign();
        }
        else
        {
            campaignManagerPanel.DisplayErrorText(error.message, status);
        }
    }
    
    // Mark: IEnhancedScrollerDelegate
        
    int IEnhancedScrollerDelegate.GetNumberOfCells(EnhancedScroller scroller)
    {
        return _campaign.levelPacks.Count;
    }

    /// <summary>
    /// The expanded pack's row gets EXPANDED_HEIGHT and every other row DEFAULT_HEIGHT; with no
    /// selection all rows are default.
    /// </summary>
    float IEnhancedScrollerDelegate.GetCellViewSize(EnhancedScroller scroller, int dataIndex)
    {
        if (_selectedLevelPack != null)
        {
            var levelPackIndex = _campaign.levelPacks.IndexOf(_selectedLevelPack);
            if (dataIndex == levelPackIndex)
            {
                return LevelPackCell.EXPANDED_HEIGHT;
            }
        }
        return LevelPackCell.DEFAULT_HEIGHT;
    }

    EnhancedScrollerCellView IEnhancedScrollerDelegate.GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
    {
        // Cells come from the scroller's recycling pool, so the delegate, contents and both sort
        // buttons are set again on every call.
        LevelPackCell levelPackCell = scroller.GetCellView(levelPackCellPrefab) as LevelPackCell;
        levelPackCell.Delegate = this;
        LevelPack levelPack = _campaign.levelPacks[dataIndex];
        bool isSelected = levelPack == _selectedLevelPack;
        levelPackCell.Configure(levelPack, isSelected);
        // Hiding up on the first row and down on the last keeps the move handlers inside the list:
        // with 3 packs, row 0 shows only down and row 2 shows only up.
        levelPackCell.sortUpButton.gameObject.SetActive(dataIndex > 0);
        levelPackCell.sortDownButton.gameObject.SetActive(dataIndex < _campaign.levelPacks.Count - 1);
        return levelPackCell;
    }
    
    // Mark: ILevelPackCellDelegate
    
    void ILevelPackCellDelegate.CellDidToggle(LevelPackCell cell)
    {
        // Expanding a cell replaces the selection and collapsing it clears it; the reload then
        // applies the new heights.
        if (cell.isExpanded)
        {
            _selectedLevelPack = cell.levelPack;
        }
        else
        {
            _selectedLevelPack = null;
        }
        scroller.ReloadData();
    }
    
    void ILevelPackCellDelegate.CellDidPressEdit(LevelPackCell cell)
    {
        // Replaces this page, which sits in the same content area, with the pack's page.
        var levelPackPageContent = campaignManagerPanel.LoadPageContent(levelPackPageContentPrefab);
        var levelPackPageController = levelPackPageContent.GetComponent<LevelPackPageContent>();
        levelPackPageController.levelPackId = cell.levelPack.id;
    }

    void ILevelPackCellDelegate.CellDidPressRename(LevelPackCell cell)
    {
        cell.BeginNameEdit();
        Text placeholder = cell.levelPackNameInputField.GetComponentInChildren<Text>();
        // The placeholder takes raycasts only while renaming; both end paths turn this off again.
        placeholder.raycastTarget = true;
    }
    
    void ILevelPackCellDelegate.CellDidCancelRenaming(LevelPackCell cell)
    {
        Text placeholder = cell.levelPackNameInputField.GetComponentInChildren<Text>();
        placeholder.raycastTarget = false;
    }

    void ILevelPackCellDelegate.CellDidEndRenaming(LevelPackCell cell, string originalName, string name)
    {
        Text placeholder = cell.levelPackNameInputField.GetComponentInChildren<Text>();
        placeholder.raycastTarget = false;
        _canvas.DisplayActivityView();
        // The name is changed before the request. On failure, both the model and the input field
        // go back to originalName.
        cell.levelPack.name = name;
        levelPackManager.UpdateName(cell.levelPack, this, (levelPack, error, status) =>
        {
            _canvas.DismissActivityView();
            if (status == RequestStatus.Success)
            {
                campaignManagerPanel.noInternetGlyph.gameObject.SetActive(false);
                campaignManagerPanel.notificationPanel.DisplaySuccess(ScriptLocalization.LEVEL_PACK_NAME_SAVED, 2f);
            }
            else
            {
                campaignManagerPanel.DisplayErrorText(error.message, status);
                cell.levelPack.name = originalName;
                cell.levelPackNameInputField.text = originalName;
            }
        });
    }

    void ILevelPackCellDelegate.CellDidPressDelete(LevelPackCell cell)
    {
        // Cancel only dismisses; the action deletes the pack captured here.
        var actionSheet = campaignManagerPanel.DisplayActionSheet(campaignManagerPanel.DismissActionSheetAction(), DeleteLevelPackAction(cell.levelPack));
        Color color = AppInitializer.ColorPalette.errorColor;
        actionSheet.secondaryText.color = color;
        actionSheet.primaryText.color = color;
        actionSheet.primaryLocalizeKey = "DELETE_LEVEL?";
        // Fills the LEVEL_NAME parameter of the localized prompt with the pack's name.
        actionSheet.primaryLocalizeParams = new Dictionary<string, string>() { { "LEVEL_NAME", cell.levelPack.name } };
        actionSheet.actionButtonLocalizeKey = "DELETE";
        actionSheet.actionButton.MakeRedButton();
    }
    
    private UnityEngine.Events.UnityAction<PulloutActionSheet> DeleteLevelPackAction(LevelPack levelPack)
    {
        // Captures the pack when delete is pressed, so confirming deletes that pack.
        return actionSheet =>
        {
            _canvas.DisplayActivityView();
            campaignManager.DeleteLevelPack(levelPack, this, (success, error, status) =>
            {
                _canvas.DismissActivityView();
                if (status == RequestStatus.Success)
                {
                    campaignManagerPanel.noInternetGlyph.gameObject.SetActive(false);
                    // Fetches the campaign again instead of removing the pack locally.
                    RefreshCampaign();
                }
                else
                {
                    campaignManagerPanel.DisplayErrorText(error.message, status);
                }
            });
        };
    }
    
    void ILevelPackCellDelegate.CellDidPressMoveUp(LevelPackCell cell)
    {
        // The list is copied before the swap so a failed save can restore the old order. Example:
        // with [A, B, C] and C pressed, index is 2 and the result is [A, C, B].
        var originalLevelPacks = _campaign.levelPacks.Clone();
        var index = _campaign.levelPacks.IndexOf(cell.levelPack);
        var upItem = _campaign.levelPacks[index - 1];
        _campaign.levelPacks[index - 1] = cell.levelPack;
        _campaign.levelPacks[index] = upItem;
        
        UpdateCampaignLevelPacksOrder(originalLevelPacks);
    }
    
    void ILevelPackCellDelegate.CellDidPressMoveDown(LevelPackCell cell)
    {
        // Mirror of move up: with [A, B, C] and A pressed, indices 0 and 1 swap to give [B, A, C].
        var originalLevelPacks = _campaign.levelPacks.Clone();
        var index = _campaign.levelPacks.IndexOf(cell.levelPack);
        var downItem = _campaign.levelPacks[index + 1];
        _campaign.levelPacks[index + 1] = cell.levelPack;
        _campaign.levelPacks[index] = downItem;
        
        UpdateCampaignLevelPacksOrder(originalLevelPacks);
    }
    
    private void UpdateCampaignLevelPacksOrder(List<LevelPack> originalLevelPacks)
    {
        _canvas.DisplayActivityView();
        // Sends the reordered campaign with false; the scroller is reloaded only after the server
        // accepts it.
        campaignManager.UpdateCampaign(_campaign, false, this, (campaign, error, status) =>
        {
            _canvas.DismissActivityView();
            if (status == RequestStatus.Success)
            {
                campaignManagerPanel.noInternetGlyph.gameObject.SetActive(false);
                scroller.ReloadData();
            }
            else
            {
                campaignManagerPanel.DisplayErrorText(error.message, status);
                // Restores the order copied before the swap.
                _campaign.levelPacks = originalLevelPacks;
            }
        });
    }
}
