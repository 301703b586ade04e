/*
 * Collects a theme and a grid size from two toggle groups and enables the delegate's next button
 * only when both are chosen. It then creates a level from the two choices and opens it in the
 * builder. Delegate must be assigned before Start, which takes the next button and the activity
 * object from it. The toggle callbacks read the first active toggle of each group and store its
 * value or null.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using BravoNo;
using BravoNo.UI;
using BravoNo.Networking;

public class SelectThemePageContent : PulloutPageContent, IPulloutPageActionHandler
{
  private ISelectThemeDelegate _delegate;
  public ISelectThemeDelegate Delegate
  {
    set
    {
      _delegate = value;
    }
  }
  public ToggleGroup themeToggleGroup;
  public ToggleGroup sizeToggleGroup;
  private RemoteLevelManager _levelManager;
  private Coordinate _selectedGridSize;
  private Level.Theme? _selectedTheme;
  private Button _nextButton;
  private GameObject _activityDisplayObject;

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
    _nextButton = _delegate.NextButton();
    _activityDisplayObject = _delegate.ActivityDisplayObject();
    _nextButton.interactable = false;
  }

  public void OnThemeUpdated()
  {
    IEnumerable<Toggle> selection = themeToggleGroup.ActiveToggles();
    // With no active toggle, the choice is cleared to null and the next button is disabled.
    if (selection != null && selection.Count() > 0)
    {
      ThemeOption option = selection.First().GetComponent<ThemeOption>();
      SelectTheme(option.theme);
    }
    else
    {
      SelectTheme(null);
    }
  }

  private void SelectTheme(Level.Theme? theme)
  {
    _selectedTheme = theme;
    UpdateActionButton();
  }

  public void OnGridSizeUpdated()
  {
    IEnumerable<Toggle> selection = sizeToggleGroup.ActiveToggles();
    if (selection != null && selection.Count() > 0)
    {
      GridSizeOption option = selection.First().GetComponent<GridSizeOption>();
      SelectGridSize(option.gridSize);
    }
    else
    {
      SelectGridSize(null);
    }
  }

  private void SelectGridSize(Coordinate gridSize)
  {
    _selectedGridSize = gridSize;
    UpdateActionButton();
  }

  public void UpdateActionButton()
  {
    if (_selectedTheme != null && _selectedGridSize != null)
    {
      _nextButton.interactable = true;
    }
    else
    {
      _nextButton.interactable = false;
    }
  }

  public void DidClickActionButton()
  {
    _activityDisplayObject.DisplayActivityView();
    Level level = new Level();
    level.theme = _selectedTheme;
    level.gridSize = _selectedGridSize;
    // The level definition is built from a template sized to the chosen grid.
    level.jsonDefinition = LevelDefinitionFactory.TemplateLevelDefinition(level.gridSize).ToJSON();
    CreateLevel(level);
  }

  /// <summary>
  /// Subclasses can override how the level is sent, while CreateLevelCompletion stays shared.
  /// </summary>
  protected virtual void CreateLevel(Level level)
  {
    levelManager.CreateLevel(level, this, CreateLevelCompletion);
  }

  /// <summary>
  /// On success the activity view stays up through the scene change; on failure it is dismissed and
  /// the error passes to the delegate.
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
      _activityDisplayObject.DismissActivityView();
      _delegate.DisplayErrorText(error.message, status);
    }
  }
}
