/*
 * Lists the current user's levels in a scroller in three runs: published levels, one header cell,
 * then unpublished levels. It also handles the actions a level cell raises. Each remote call first
 * shows the pullout menu's activity view, and the callback dismisses it, except when a success
 * leads straight into a scene change. Edit and play fetch the level and leave the scene. Rename,
 * unpublish and delete change the level on the server, then either reload the list or roll the
 * name back. _selectedLevel marks the one expanded cell and is cleared whenever the list reloads.
 */
using System.Collections.Generic;
using UnityEngine;
using EnhancedUI.EnhancedScroller;
using UnityEngine.UI;
using BravoNo;
using BravoNo.UI;
using BravoNo.Networking;

public class MyLevelsPageContent : PulloutPageContent, IPulloutPageActionHandler, IEnhancedScrollerDelegate, ILevelCellDelegate
{
  /// <summary>
  /// Row height returned for the header cell that separates published from unpublished levels.
  /// </summary>
  private const float HEADER_HEIGHT = 60;

  /// <summary>
  /// Raised after a successful unpublish with the level and the server's updates; onLevelDeleted is
  /// raised after a successful delete with the deleted level.
  /// </summary>
  public LevelEvent2 onLevelUnpublished = new LevelEvent2();
  public LevelEvent onLevelDeleted = new LevelEvent();

  public EnhancedScroller scroller;
	public LevelCell levelCellPrefab;
	public EnhancedScrollerCellView headerCellPrefab;

	List<Level> _publishedLevels = new List<Level>();
  List<Level> _unpublishedLevels = new List<Level>();
	RemoteLevelManager _levelManager;
	Level _selectedLevel;
	/// <summary>
	/// Data index of the header cell, equal to the published count; with 3 published levels the
	/// header sits at index 3 and unpublished levels start at 4.
	/// </summary>
	int _unpublishedHeaderCellIndex;
	/// <summary>
	/// Price overlay placed on the unpublish sheet's action button and destroyed when that sheet is
	/// dismissed.
	/// </summary>
	GameObject _goldButtonText;

	/// <summary>
	/// Found lazily on the same GameObject and cached after the first successful lookup.
	/// </summary>
	public RemoteLevelManager levelManager
	{
		get
		{
			if (_levelManager == null)
			{
				_levelManager = GetComponent<RemoteLevelManager>();
			}
			return _levelManager;
		}
	}

	// Start is called before the first frame update
	void Start()
	{
		// Set before the first reload so the scroller asks this class for cell counts, sizes and
		// views.
		scroller.Delegate = this;
    RefreshLevels();
	}

	/// <summary>
	/// The activity view shown here is dismissed in LevelListCompletion on both success and
	/// failure.
	/// </summary>
	void RefreshLevels()
	{
		pulloutMenu.DisplayActivityView();
		levelManager.GetUserLevels(this, LevelListCompletion);
	}

	void LevelListCompletion(List<Level> levels, RemoteObjectManager.Error error, RequestStatus status)
	{
		pulloutMenu.DismissActivityView();
		// Cleared because the lists are rebuilt from the response, so no cell stays expanded
		// across a reload.
		_selectedLevel = null;
    if (status == RequestStatus.Success)
		{
      pulloutPage.noInternetGlyph.gameObject.SetActive(false);
			PopulateLevelLists(levels);
    }
    else
		{
      pulloutPage.DisplayErrorText(error.message, status);
			// On failure both lists are emptied, so the scroller shows only the header cell at
			// index 0.
			PopulateLevelLists(new List<Level>());
    }
		scroller.ReloadData();
	}

  /// <summary>
  /// Splits by IsPublished while keeping the response order within each group, then places the
  /// header right after the published levels.
  /// </summary>
  private void PopulateLevelLists(List<Level> levels)
  {
    _publishedLevels.Clear();
    _unpublishedLevels.Clear();
    foreach (Level level in levels)
    {
      if (level.IsPublished)
      {
        _publishedLevels.Add(level);
      }
      else
      {
        _unpublishedLevels.Add(level);
      }
    }
    _unpublishedHeaderCellIndex = _publishedLevels.Count;
  }

  /// <summary>
  /// Shows a save confirmation for the named level; OnSave runs when the action button is pressed,
  /// and the other action only dismisses the sheet.
  /// </summary>
  public void DisplaySaveChangesPrompt(string levelName, UnityEngine.Events.UnityAction<PulloutActionSheet> OnSave)
  {
    PulloutActionSheet actionSheet = pulloutPage.DisplayActionSheet(pulloutMenu.pulloutPage.DismissActionSheetAction(), OnSave);

    Color color = AppInitializer.ColorPalette.errorColor;
    actionSheet.primaryText.color = color;
    actionSheet.secondaryText.color = color;
    actionSheet.primaryLocalizeKey = "SAVE_CHANGES?";
    actionSheet.primaryLocalizeParams = new Dictionary<string, string>() {{"LEVEL_NAME", levelName}};
    actionSheet.actionButtonLocalizeKey = "SAVE";
    actionSheet.actionButton.MakeGoldButton();
  }

  #region IEnhancedScrollerDelegate

  int IEnhancedScrollerDelegate.GetNumberOfCells(EnhancedScroller scroller)
	{
    // The +1 is the header cell, which is counted even when both lists are empty; in that case the
    // count is 1 and the header index is 0.
    return _publishedLevels.Count + _unpublishedLevels.Count + 1;
	}

	float IEnhancedScrollerDelegate.GetCellViewSize(EnhancedScroller scroller, int dataIndex)
	{
		if (dataIndex == _unpublishedHeaderCellIndex)
		{
			return HEADER_HEIGHT;
		}
		else if (_selectedLevel != null)
		{
			// Maps the selected level to its data index. A published level keeps its list index,
			// and an unpublished one is shifted past the header: with 2 published levels,
			// unpublished index 1 gives 1+2+1 = 4. A level found in neither list gives -1+2+1 = 2,
			// which is the header index, and the header is returned above, so no row expands.
			int index = _publishedLevels.IndexOf(_selectedLevel);
			if (index == -1)
			{
				index = _unpublishedLevels.IndexOf(_selectedLevel) + _unpublishedHeaderCellIndex + 1;
			}
			if (dataIndex == index)
			{
				return LevelCell.EXPANDED_HEIGHT;
			}
		}
		return LevelCell.DEFAULT_HEIGHT;
	}

	EnhancedScrollerCellView IEnhancedScrollerDelegate.GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
	{
		if (dataIndex == _unpublishedHeaderCellIndex)
		{
			return scroller.GetCellView(headerCellPrefab);
		}
		else
		{
			// Cell views are recycled, so the delegate and content are set again on every request.
			LevelCell cellView = scroller.GetCellView(levelCellPrefab) as LevelCell;
			cellView.Delegate = this;
			Level level;
			// Indices above the header map into the unpublished list; with the header at 2, data
			// index 3 gives _unpublishedLevels[0].
			if (dataIndex > _unpublishedHeaderCellIndex)
			{
				level = _unpublishedLevels[dataIndex - _unpublishedHeaderCellIndex - 1];
			}
			else
			{
				level = _publishedLevels[dataIndex];
			}
			// Comparing with _selectedLevel here must agree with the height chosen in
			// GetCellViewSize for the same row.
			bool isSelected = level == _selectedLevel;
			cellView.Configure(level, isSelected);
			return cellView;
		}
	}

  #endregion

  #region ILevelCellDelegate
  /// <summary>
  /// Only one level can be expanded at a time: expanding a cell replaces the selection, and
  /// collapsing it clears the selection. The reload then recomputes every row height.
  /// </summary>
  void ILevelCellDelegate.CellDidToggle(LevelCell cell)
  {
    if (cell.isExpanded)
    {
      _selectedLevel = cell.level;
    }
    else
    {
      _selectedLevel = null;
    }
    scroller.ReloadData();
  }

  void ILevelCellDelegate.CellDidPressEdit(LevelCell cell)
  {
		pulloutMenu.DisplayActivityView();
    // Fetches the full level by id before leaving. On success the undo manager is destroyed, and
    // the activity view is left up through the transition into the builder.
    levelManager.GetLevel(cell.level.id, this, (Level level, RemoteObjectManager.Error error, RequestStatus status) =>
    {
      if (status == RequestStatus.Success)
      {
        BuilderManager.DestroyUndoManager();
        SceneTransitioner.TransitionToBuilderScene(level);
      }
      else
      {
        pulloutMenu.DismissActivityView();
        pulloutPage.DisplayErrorText(error.message, status);
      }
    });
  }

  void ILevelCellDelegate.CellDidPressPlay(LevelCell cell)
  {
		pulloutMenu.DisplayActivityView();
    // Follows the same path as edit but enters the validation scene instead of the builder.
    levelManager.GetLevel(cell.level.id, this, (Level level, RemoteObjectManager.Error error, RequestStatus status) =>
    {
      if (status == RequestStatus.Success)
      {
        BuilderManager.DestroyUndoManager();
        SceneTransitioner.TransitionToValidationScene(level);
      }
      else
      {
        pulloutMenu.DismissActivityView();
        pulloutPage.DisplayErrorText(error.message, status);
      }
    });
  }

  void ILevelCellDelegate.CellDidPressRename(LevelCell cell)
  {
    cell.BeginNameEdit();
    // The input's text becomes a raycast target while editing, so it can receive pointer input.
    // Cancelling or finishing the rename turns this back off.
    Text text = cell.levelNameInputField.GetComponentInChildren<Text>();
    text.raycastTarget = true;
  }

  void ILevelCellDelegate.CellDidCancelRenaming(LevelCell cell)
  {
    Text text = cell.levelNameInputField.GetComponentInChildren<Text>();
    text.raycastTarget = false;
  }

  void ILevelCellDelegate.CellDidEndRenaming(LevelCell cell, string originalName, string name)
  {
    Text text = cell.levelNameInputField.GetComponentInChildren<Text>();
    text.raycastTarget = false;
    pulloutMenu.DisplayActivityView();
    // The name is changed locally before the request. If the request fails, the Level and the
    // input field are both restored to originalName.
    cell.level.name = name;
    levelManager.UpdateLevelName(cell.level, this, (bool level, RemoteObjectManager.Error error, RequestStatus status) =>
    {
      pulloutMenu.DismissActivityView();
      if (status == RequestStatus.Success)
      {
        pulloutPage.notificationPanel.DisplaySuccess(I2.Loc.ScriptLocalization.LEVEL_NAME_SAVED, 2);
      }
      else
      {
        pulloutPage.DisplayErrorText(error.message, status);
        cell.level.name = originalName;
        cell.levelNameInputField.text = originalName;
      }
    });
  }

  void ILevelCellDelegate.CellDidPressPublish(LevelCell cell)
  {
  }

  void ILevelCellDelegate.CellDidPressUnpublish(LevelCell cell)
	{
    // Opens a confirmation sheet whose action unpublishes this cell's level.
    PulloutActionSheet actionSheet = pulloutPage.DisplayActionSheet(pulloutPage.DismissActionSheetAction(), UnpublishLevelAction(cell.level));
    Color color = AppInitializer.ColorPalette.errorColor;
    actionSheet.primaryText.color = color;
    actionSheet.secondaryText.color = color;
    actionSheet.primaryLocalizeKey = "UNPUBLISH_LEVEL_DESC";
    actionSheet.primaryLocalizeParams = new Dictionary<string, string>() {{"LEVEL_NAME", cell.level.name}};
    actionSheet.actionButtonLocalizeKey = "UNPUBLISH";
    actionSheet.actionButton.MakeRedButton();

    // Places an overlay on the action button that shows the level price prefixed with "+".
    _goldButtonText = Instantiate<GameObject>(Resources.Load<GameObject>("Prefabs/PulloutMenu/Builder/GoldButtonText"), actionSheet.actionButton.transform);
    _goldButtonText.transform.FillParent();
    Text _levelPriceButtonText = _goldButtonText.GetComponentInChildren<Text>();
    _levelPriceButtonText.text = "+ " + cell.level.price.ToString();

    // The overlay is removed when the sheet is dismissed, whether the user confirms or cancels.
    actionSheet.onDidDismiss.AddListener((PulloutActionSheet _actionSheet) => {
      Destroy(_goldButtonText);
    });
	}

  /// <summary>
  /// Returns a closure over the given level, so confirming acts on the level that opened the sheet
  /// rather than on whichever level is selected later.
  /// </summary>
  UnityEngine.Events.UnityAction<PulloutActionSheet> UnpublishLevelAction(Level level)
  {
    return (PulloutActionSheet actionSheet) =>
    {
      pulloutMenu.DisplayActivityView();
      levelManager.UnpublishLevel(level, this, (RemoteLevelManager.UpdateLevelResponse unpublishLevelResponse, RemoteObjectManager.Error error, RequestStatus status) =>
      {
        pulloutMenu.DismissActivityView();
        if (status == RequestStatus.Success)
        {
          // The shared gold total is updated only when the response carries user data.
          if (unpublishLevelResponse.userData != null)
          {
            User.Current.userData.goldRemaining = unpublishLevelResponse.userData.goldRemaining;
          }
          // The sheet is dismissed only on success; on failure this code leaves it open and shows
          // the error.
          pulloutPage.DismissActionSheetAction()(actionSheet);
          // The list reload starts before listeners receive the event with the level and the
          // server's updates.
          RefreshLevels();
          onLevelUnpublished.Invoke(level, unpublishLevelResponse.updates);
        }
        else
        {
          pulloutPage.DisplayErrorText(error.message, status);
        }
      });
    };
  }

  void ILevelCellDelegate.CellDidPressDelete(LevelCell cell)
  {
    // A level that is in the current editing context cannot be deleted; an error is shown and no
    // sheet opens.
    if (LevelContext.IsLevel(cell.level))
    {
      pulloutPage.DisplayErrorTextKey("Errors/DELETE_WHILE_EDITING");
      return;
    }

    PulloutActionSheet actionSheet = pulloutPage.DisplayActionSheet(pulloutPage.DismissActionSheetAction(), DeleteLevelAction(cell.level));
    Color color = AppInitializer.ColorPalette.errorColor;
    actionSheet.primaryText.color = color;
    actionSheet.secondaryText.color = color;
    actionSheet.primaryLocalizeKey = "DELETE_LEVEL?";
    actionSheet.primaryLocalizeParams = new Dictionary<string, string>() {{"LEVEL_NAME", cell.level.name}};
    actionSheet.actionButtonLocalizeKey = "DELETE";
    actionSheet.actionButton.MakeRedButton();
  }

  UnityEngine.Events.UnityAction<PulloutActionSheet> DeleteLevelAction(Level level)
  {
    return (PulloutActionSheet actionSheet) =>
    {
      pulloutMenu.DisplayActivityView();
      levelManager.DeleteLevel(level.id, this, (bool success, RemoteObjectManager.Error error, RequestStatus status) =>
      {
        pulloutMenu.DismissActivityView();
        if (status == RequestStatus.Success)
        {
          // On success the sheet closes, the list reloads and onLevelDeleted fires, in that order;
          // on failure only the error is shown.
          pulloutPage.DismissActionSheetAction()(actionSheet);
          RefreshLevels();
          onLevelDeleted.Invoke(level);
        }
        else
        {
          pulloutPage.DisplayErrorText(error.message, status);
        }
      });
    };
  }

    void ILevelCellDelegate.CellDidPressMoveUp(LevelCell cell)
    {
    }

    void ILevelCellDelegate.CellDidPressMoveDown(LevelCell cell)
    {
    }
    #endregion

    void IPulloutPageActionHandler.DidClickActionButton()
  {
    pulloutMenu.DisplayActivityView();

    // When the server answers successfully but reports no level available, nothing further happens
    // and no message is shown.
    levelManager.CheckNewLevelAvailable(this, (bool available, RemoteObjectManager.Error error, RequestStatus status) =>
    {
      pulloutMenu.DismissActivityView();
      if (status == RequestStatus.Success)
      {
        if (available)
        {
          CreateNewLevel();
        }
      }
      else
      {
        pulloutPage.DisplayErrorText(error.message, status);
      }
    });
  }

  private void CreateNewLevel()
  {
    pulloutMenu.DisplayActivityView();
    // Builds the new level from LevelFactory's template and passes it to CreateLevelCompletion.
    levelManager.CreateLevel(LevelFactory.TemplateLevel(20), this, CreateLevelCompletion);
  }

  /// <summary>
  /// On success the activity view stays up through the scene change; it is dismissed only on
  /// failure.
  /// </summary>
  protected void CreateLevelCompletion(Level createdLevel, RemoteObjectManager.Error error, RequestStatus status)
  {
    if (status == RequestStatus.Success)
    {
      BuilderManager.DestroyUndoManager();
      SceneTransitioner.TransitionToBuilderScene(createdLevel);
    }
    else
    {
      pulloutMenu.DismissActivityView();
      pulloutPage.DisplayErrorText(error.message, status);
    }
  }
}
