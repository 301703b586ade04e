/*
 * Page listing the levels of one campaign level pack, fetched by levelPackId. Start wires the
 * scroller and fetches the pack. Create, delete and unpublish refetch the pack on success, while
 * rename and reorder change local data first and restore it if the request fails. Rows are built
 * from levelPack.levels, with _selectedLevel marking the single expanded row. Row callbacks come
 * back here to open action sheets, call the remote managers, or leave for the builder or
 * validation scene.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System;
using EnhancedUI.EnhancedScroller;
using BravoNo.Networking;
using BravoNo.UI;

/// <summary>
/// The lazy properties below find both managers with GetComponent on this GameObject, so the
/// managers must sit beside this component.
/// </summary>
[RequireComponent(typeof(RemoteLevelPackManager), typeof(RemoteLevelManager))]
public class LevelPackPageContent : MonoBehaviour, IEnhancedScrollerDelegate, ILevelCellDelegate {

    /// <summary>
    /// Set by whoever loads this page before Start runs. It is the only input used to fetch the
    /// pack.
    /// </summary>
    public string levelPackId;
    public EnhancedScroller scroller;
    public LevelCell levelCellPrefab;
    public GameObject campaignPageContentPrefab;
    public GameObject selectThemePageContentPrefab;
    public Text nameText;
    public Text countText;

    private LevelPack _levelPack;
    /// <summary>
    /// The setter dereferences the new value to refresh the upper-cased name and the count label,
    /// so only a non-null pack may be assigned.
    /// </summary>
    private LevelPack levelPack {
        get {
            return _levelPack;
        }
        set {
            _levelPack = value;
            nameText.text = _levelPack.name.ToUpper();
            UpdateCountText();
        }
    }

    private RemoteLevelPackManager _levelPackManager;
    public RemoteLevelPackManager levelPackManager {
        get {
            if(_levelPackManager == null) {
                _levelPackManager = GetComponent<RemoteLevelPackManager>();
            }
            return _levelPackManager;
        }
    }

    private RemoteLevelManager _levelManager;
    public RemoteLevelManager levelManager {
        get {
            if(_levelManager == null) {
                _levelManager = GetComponent<RemoteLevelManager>();
            }
            return _levelManager;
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

    private Canvas _canvas;
    /// <summary>
    /// Level whose row is expanded, or null. Rows and sizes match it by reference against
    /// levelPack.levels.
    /// </summary>
    private Level _selectedLevel;

    // MARK: -

    void Start() {
        // Cached before RefreshLevelPack, because that method and most request handlers show their
        // activity view on it.
        _canvas = GetComponentInParent<Canvas>();
        scroller.Delegate = this;

        RefreshLevelPack();
    }

    private void RefreshLevelPack() {
        _canvas.DisplayActivityView();
        levelPackManager.GetLevelPack(levelPackId, this, GetLevelPackCompletion);
    }

    /// <summary>
    /// Clears the selection so the reloaded list starts fully collapsed. On failure the previous
    /// levelPack is kept, which is null on the first load and gives zero rows, and the list is
    /// still reloaded.
    /// </summary>
    private void GetLevelPackCompletion(LevelPack levelPack, RemoteObjectManager.Error error, RequestStatus status) {
        _canvas.DismissActivityView();

        _selectedLevel = null;
        if(status == RequestStatus.Success) {
            campaignManagerPanel.noInternetGlyph.gameObject.SetActive(false);
            this.levelPack = levelPack;
            CampaignManagerScene.lastOpenedLevelPackId = levelPack.id;
        } else {
            campaignManagerPanel.DisplayErrorText(error.message, status);
        }
        scroller.ReloadData();
    }

    // MARK: -

    private void UpdateCountText() {
        countText.text = levelPack.levels.Count.ToString();
    }

    // MARK: -

    public void BackButtonPressed() {
        campaignManagerPanel.LoadPageContent(campaignPageContentPrefab);
    }

    public void AddNewLevelButtonPressed() {
        CreateNewLevel();
    }

    private void CreateNewLevel() {
        _canvas.DisplayActivityView();
        // The level is built from LevelFactory's template and added through the pack manager. It
        // appears only after the success path refetches the whole pack.
        levelPackManager.CreateNewLevel(LevelFactory.TemplateLevel(20), levelPack, this, CreateLevelCompletion);
    }

    private void CreateLevelCompletion(Level level, RemoteObjectManager.Error error, RequestStatus status) {
        _canvas.DismissActivityView();

        if(status == RequestStatus.Success) {
            RefreshLevelPack();
        } else {
            campaignManagerPanel.DisplayErrorText(error.message, status);
        }
    }

    // MARK: - IEnhancedScrollerDelegate & ILevelCellDelegate Compliance

    int IEnhancedScrollerDelegate.GetNumberOfCells(EnhancedScroller scroller) {
        // Zero rows until a pack has loaded, or when the pack has no level list.
        return levelPack == null || levelPack.levels == null ? 0 : levelPack.levels.Count;
    }

    float IEnhancedScrollerDelegate.GetCellViewSize(EnhancedScroller scroller, int dataIndex) {
        // Only the row at the selected level's index is tall. If the selected level sits at index
        // 2, dataIndex 2 gets EXPANDED_HEIGHT and every other row gets DEFAULT_HEIGHT. If the
        // level is no longer in the list, IndexOf gives -1 and no row expands.
        if(_selectedLevel != null) {
            var dataProvider = levelPack.levels;
            int index = dataProvider.IndexOf(_selectedLevel);
            if(dataIndex == index) {
                return LevelCell.EXPANDED_HEIGHT;
            }
        }
        return LevelCell.DEFAULT_HEIGHT;
    }

    EnhancedScrollerCellView IEnhancedScrollerDelegate.GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex) {
        // The scroller recycles views, so the delegate and all row state are set again on every
        // call.
        var cellView = scroller.GetCellView(levelCellPrefab) as LevelCell;
        cellView.Delegate = this;

        var dataProvider = levelPack.levels;
        var level = dataProvider[dataIndex];
        bool selected = (level == _selectedLevel);
        cellView.Configure(level, selected);

        // End rows lose one sort button: row 0 has no up button and the last row has no down
        // button, so a one-level pack shows neither. This keeps index-1 and index+1 in range in
        // the move handlers.
        cellView.sortUpButton.gameObject.SetActive(dataIndex > 0);
        cellView.sortDownButton.gameObject.SetActive(dataIndex < dataProvider.Count - 1);

        return cellView;
    }

    void ILevelCellDelegate.CellDidToggle(LevelCell cell) {
        // Only one row can be expanded because a single field holds the selection. Expanding a
        // second row replaces it, and the reload resizes every row.
        if(cell.isExpanded) {
            _selectedLevel = cell.level;
        } else {
            _selectedLevel = null;
        }
        scroller.ReloadData();
    }

    void ILevelCellDelegate.CellDidPressEdit(LevelCell cell) {
        _canvas.DisplayActivityView();
        // On success the activity view stays up while the scene changes. It is dismissed here only
        // on failure.
        levelManager.GetLevel(cell.level.id, this, (level, error, status) => {
            if(status == RequestStatus.Success) {
                BuilderManager.DestroyUndoManager();
                SceneTransitioner.TransitionToBuilderScene(level);
            } else {
                _canvas.DismissActivityView();
                campaignManagerPanel.DisplayErrorText(error.message, status);
            }
        });
    }

    void ILevelCellDelegate.CellDidPressPlay(LevelCell cell) {
        _canvas.DisplayActivityView();
        // Same flow as edit, but the fetched level opens in the validation scene.
        levelManager.GetLevel(cell.level.id, this, (level, error, status) => {
            if(status == RequestStatus.Success) {
                BuilderManager.DestroyUndoManager();
                SceneTransitioner.TransitionToValidationScene(level);
            } else {
                _canvas.DismissActivityView();
                campaignManagerPanel.DisplayErrorText(error.message, status);
            }
        });
    }

    void ILevelCellDelegate.CellDidPressRename(LevelCell cell) {
        cell.BeginNameEdit();
        // The name text receives raycasts only while renaming. Both the cancel and end handlers
        // turn this off again.
        var text = cell.levelNameInputField.GetComponentInChildren<Text>();
        text.raycastTarget = true;
    }

    void ILevelCellDelegate.CellDidCancelRenaming(LevelCell cell) {
        var text = cell.levelNameInputField.GetComponentInChildren<Text>();
        text.raycastTarget = false;
    }

    void ILevelCellDelegate.CellDidEndRenaming(LevelCell cell, string originalName, string name) {
        var text = cell.levelNameInputField.GetComponentInChildren<Text>();
        text.raycastTarget = false;

        _canvas.DisplayActivityView();
        // The name changes locally before the request. On failure, both the level and the input
        // field go back to originalName.
        cell.level.name = name;
        levelManager.UpdateLevelName(cell.level, this, (success, error, status) => {
            _canvas.DismissActivityView();
            if(status == RequestStatus.Success) {
                campaignManagerPanel.notificationPanel.DisplaySuccess(I2.Loc.ScriptLocalization.LEVEL_NAME_SAVED, 2f);
            } else {
                campaignManagerPanel.DisplayErrorText(error.message, status);

                cell.level.name = originalName;
                cell.levelNameInputField.text = originalName;
            }
        });
    }

    void ILevelCellDelegate.CellDidPressPublish(LevelCell cell) {
    }

    void ILevelCellDelegate.CellDidPressUnpublish(LevelCell cell) {
        // Opens a confirm sheet whose cancel action dismisses it and whose confirm action
        // unpublishes this level. Its texts are red, and the message gets the level name as its
        // LEVEL_NAME parameter.
        var actionSheet = campaignManagerPanel.DisplayActionSheet(campaignManagerPanel.DismissActionSheetAction(), UnpublishLevelAction(cell.level));
        actionSheet.secondaryText.color = actionSheet.primaryText.color = AppInitializer.ColorPalette.errorColor;
        actionSheet.primaryLocalizeKey = "UNPUBLISH_LEVEL_DESC";
        actionSheet.primaryLocalizeParams = new System.Collections.Generic.Dictionary<string, string> {
            { "LEVEL_NAME", cell.level.name }
        };
        actionSheet.actionButtonLocalizeKey = "UNPUBLISH";
        actionSheet.actionButton.MakeRedButton();
    }

    private UnityAction<PulloutActionSheet> UnpublishLevelAction(Level level) {
        // The closure captures the level when the sheet opens. This path uses the panel's activity
        // view, not _canvas.
        return (actionSheet) => {
            campaignManagerPanel.DisplayActivityView();
            levelManager.UnpublishLevel(level, this, (unpublishLevelResponse, error, status) => {
                campaignManagerPanel.DismissActivityView();
                if(status == RequestStatus.Success) {
                    // The response may carry user data. When it does, the current user's remaining
                    // gold is replaced with its value.
                    if(unpublishLevelResponse.userData != null) {
                        User.Current.userData.goldRemaining = unpublishLevelResponse.userData.goldRemaining;
                    }
                    // The sheet is dismissed only on success. On failure it stays open under the
                    // error text.
                    campaignManagerPanel.DismissActionSheetAction().Invoke(actionSheet);
                    RefreshLevelPack();
                } else {
                    campaignManagerPanel.DisplayErrorText(error.message, status);
                }
            });
        };
    }

    void ILevelCellDelegate.CellDidPressDelete(LevelCell cell) {
        // Same confirm-sheet setup as unpublish, with delete texts and DeleteLevelAction as the
        // confirm action.
        var actionSheet = campaignManagerPanel.DisplayActionSheet(campaignManagerPanel.DismissActionSheetAction(), DeleteLevelAction(cell.level));
        actionSheet.secondaryText.color = actionSheet.primaryText.color = AppInitializer.ColorPalette.errorColor;
        actionSheet.primaryLocalizeKey = "DELETE_LEVEL?";
        actionSheet.primaryLocalizeParams = new System.Collections.Generic.Dictionary<string, string> {
            { "LEVEL_NAME", cell.level.name }
        };
        actionSheet.actionButtonLocalizeKey = "DELETE";
        actionSheet.actionButton.MakeRedButton();
    }

    private UnityAction<PulloutActionSheet> DeleteLevelAction(Level level) {
        return (actionSheet) => {
            _canvas.DisplayActivityView();
            levelPackManager.DeleteLevel(level, levelPack, this, (success, error, status) => {
                _canvas.DismissActivityView();
                if(status == RequestStatus.Success) {
                    campaignManagerPanel.DismissActionSheetAction().Invoke(actionSheet);
                    RefreshLevelPack();
                } else {
                    campaignManagerPanel.DisplayErrorText(error.message, status);
                }
            });
        };
    }

    void ILevelCellDelegate.CellDidPressMoveUp(LevelCell cell) {
        // Kept so UpdateLevelsOrder can put the old order back if the server rejects the new one.
        var originalLevels = levelPack.levels.Clone();

        // Swaps the level with its predecessor, so index 3 trades places with index 2. The hidden
        // up button on row 0 keeps index-1 from reaching -1.
        int index = levelPack.levels.IndexOf(cell.level);
        var swapLevel = levelPack.levels[index-1];
        levelPack.levels[index-1] = cell.level;
        levelPack.levels[index] = swapLevel;

        UpdateLevelsOrder(originalLevels);
    }

    void ILevelCellDelegate.CellDidPressMoveDown(LevelCell cell) {
        var originalLevels = levelPack.levels.Clone();

        int index = levelPack.levels.IndexOf(cell.level);
        // Mirror of move up: the level trades places with index+1, which exists because the last
        // row has no down button.
        var swapLevel = levelPack.levels[index+1];
        levelPack.levels[index+1] = cell.level;
        levelPack.levels[index] = swapLevel;

        UpdateLevelsOrder(originalLevels);
    }

    private void UpdateLevelsOrder(System.Collections.Generic.List<Level> originalLevels) {
        _canvas.DisplayActivityView();
        // Sends the already reordered levelPack. On success only the list reloads, with no
        // refetch. On failure the saved list replaces levelPack.levels.
        levelPackManager.UpdateLevelsOrder(this.levelPack, this, (levelPack, error, status) => {
            _canvas.DismissActivityView();
            if(status == RequestStatus.Success) {
                scroller.ReloadData();
            } else {
                campaignManagerPanel.DisplayErrorText(error.message, status);

                this.levelPack.levels = originalLevels;
            }
        });
    }
}
