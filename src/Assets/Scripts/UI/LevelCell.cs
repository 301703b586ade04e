/*
 * Scroller cell for one level. Configure fills in the name, the rating (visible only for published
 * levels), the expanded state and the button style. Expanding or collapsing shows the matching
 * options panel and notifies the delegate. Option presses, rename and move actions are passed to
 * ILevelCellDelegate with this cell. Because both toggling and the actions call _delegate, it must
 * be set before the user interacts.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using BravoNo;
using BravoNo.UI;
using System;
using EnhancedUI.EnhancedScroller;

public class LevelCell : ExpandableCell, ILevelOptionsDelegate {
    //---------------------------------------------------------------------------------------------
    #region IVars
    //---------------------------------------------------------------------------------------------

    public static float DEFAULT_HEIGHT = 55;
    public static float EXPANDED_HEIGHT = 135;

    public InputField levelNameInputField;
    public Text ratingText;

    public LevelOptions draftLevelOptions;
    public LevelOptions publishedLevelOptions;

    public Button levelButton;
    public Button sortUpButton;
    public Button sortDownButton;

    /// <summary>
    /// Only set through the write-only Delegate property, and used by every action and toggle.
    /// </summary>
    private ILevelCellDelegate _delegate;
    private Level _level;

    #endregion
    //---------------------------------------------------------------------------------------------
    #region Properties
    //---------------------------------------------------------------------------------------------

    public ILevelCellDelegate Delegate {
        set {
            _delegate = value;
        }
    }
    public Level level {
        get {
            return _level;
        }
    }

    #endregion
    //---------------------------------------------------------------------------------------------
    #region MonoBehaviour
    //---------------------------------------------------------------------------------------------
    private void Awake() {
        // Replaces the base no-op listener, so each toggle shows or hides the options and then
        // calls _delegate.CellDidToggle.
        toggleListener = (bool isToggled) => {
            SetLevelOptionsDisplayed(isToggled);
            _delegate.CellDidToggle(this);
        };
        draftLevelOptions.Delegate = this;
        publishedLevelOptions.Delegate = this;
    }
    private void Start() {
        // This reads _level, so Configure must have run before Unity calls Start.
        SetLevelOptionsDisplayed(false);
    }
    #endregion
    //---------------------------------------------------------------------------------------------
    #region Public
    //---------------------------------------------------------------------------------------------
    public void Configure(Level level, bool selected) {
        _level = level;

        levelNameInputField.text = level.name;
        ratingText.text = level.rating.ToString();
        ratingText.gameObject.SetActive(level.IsPublished);

        // The flag is set directly rather than through Expand or Retract, so configuring a cell
        // never calls CellDidToggle.
        _isExpanded = selected;
        SetLevelOptionsDisplayed(selected);

        if (_level.IsPublished) {
            // Published levels get the butter style and drafts get the light purple style.
            levelButton.MakeButterButton();
        } else {
            levelButton.MakePurpleLightButton();
        }
    }
    #endregion
    //---------------------------------------------------------------------------------------------
    #region Actions
    //---------------------------------------------------------------------------------------------
    public void BeginNameEdit() {
        // Focus and input activation are deferred to the end of the frame.
        this.OnEndOfFrame(() => {
            levelNameInputField.Select();
            levelNameInputField.ActivateInputField();
        });
    }

    public void EndNameEdit() {
        string oldName = level.name;
        string newName = levelNameInputField.text.Trim();
        // Trimming guards the check. Blank names, or names that match after trimming, cancel. For
        // example, "  Castle " on a level named "Castle" trims to "Castle" and cancels.
        if (newName.Length > 0 && !oldName.Equals(newName)) {       
            _delegate.CellDidEndRenaming(this, oldName, levelNameInputField.text);
        } else {
            _delegate.CellDidCancelRenaming(this);
        }
    }

    public void MoveUpButtonPressed() {
        _delegate.CellDidPressMoveUp(this);
    }

    public void MoveDownButtonPressed() {
        _delegate.CellDidPressMoveDown(this);
    }
    #endregion
    //---------------------------------------------------------------------------------------------
    #region ILevelOptionsDelegate
    //---------------------------------------------------------------------------------------------
    void ILevelOptionsDelegate.OptionsDidPressEdit() {
        _delegate.CellDidPressEdit(this);
    }

    void ILevelOptionsDelegate.OptionsDidPressPlay() {
        _delegate.CellDidPressPlay(this);
    }

    void ILevelOptionsDelegate.OptionsDidPressRename() {
        _delegate.CellDidPressRename(this);
    }

    void ILevelOptionsDelegate.OptionsDidPressPublish() {
        _delegate.CellDidPressPublish(this);
    }

    void ILevelOptionsDelegate.OptionsDidPressUnpublish() {
        _delegate.CellDidPressUnpublish(this);
    }

    void ILevelOptionsDelegate.OptionsDidPressDelete() {
        _delegate.CellDidPressDelete(this);
    }
    #endregion
    //---------------------------------------------------------------------------------------------
    #region Private
    //---------------------------------------------------------------------------------------------
    private void SetLevelOptionsDisplayed(bool displayed) {
        // Draft options show only when expanded and unpublished, the publish button only when
        // expanded and validated, and published options only when expanded and published. For
        // example, a collapsed level hides all three, and an expanded validated draft shows the
        // draft panel with its publish button.
        draftLevelOptions.gameObject.SetActive(displayed && !_level.IsPublished);
        draftLevelOptions.publishButton.gameObject.SetActive(displayed && _level.IsValidated);
        publishedLevelOptions.gameObject.SetActive(displayed && _level.IsPublished);
    }
    #endregion
}
