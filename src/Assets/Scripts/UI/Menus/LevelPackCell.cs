/*
 * Row view for one level pack in a scrolling list, plus the delegate interface that receives every
 * action the row raises. Configure fills the row from a pack and a selected flag. Expansion,
 * renaming and the edit, rename, delete and reorder buttons change only this row's display state,
 * then call the delegate and leave list-wide work such as resizing rows to it.
 */
using UnityEngine;
using UnityEngine.UI;
using EnhancedUI.EnhancedScroller;
using BravoNo;
using BravoNo.UI;

public interface ILevelPackCellDelegate {
    void CellDidToggle(LevelPackCell cell);
    void CellDidPressEdit(LevelPackCell cell);
    void CellDidPressRename(LevelPackCell cell);
    void CellDidCancelRenaming(LevelPackCell cell);
    void CellDidEndRenaming(LevelPackCell cell, string originalName, string name);
    void CellDidPressDelete(LevelPackCell cell);
    void CellDidPressMoveUp(LevelPackCell cell);
    void CellDidPressMoveDown(LevelPackCell cell);
}

public class LevelPackCell : EnhancedScrollerCellView {
    // MARK: - Properties

    public InputField levelPackNameInputField;
    public GameObject levelPackOptionsPanel;
    public Button levelPackButton;
    public Button sortUpButton;
    public Button sortDownButton;
    /// <summary>
    /// Row heights for the collapsed and expanded forms: Height returns 55 or 135 depending on
    /// isExpanded.
    /// </summary>
    public static float DEFAULT_HEIGHT = 55f;
    public static float EXPANDED_HEIGHT = 135f;

    private ILevelPackCellDelegate _delegate;
    /// <summary>
    /// Write-only, and it must be assigned before any button or edit event, because every action
    /// calls it without a null check.
    /// </summary>
    public ILevelPackCellDelegate Delegate {
        set {
            _delegate = value;
        }
    }

    private bool _isExpanded;
    public bool isExpanded {
        get {
            return _isExpanded;
        }
    }

    private LevelPack _levelPack;
    public LevelPack levelPack {
        get {
            return _levelPack;
        }
    }

    // MARK: -

    public void Configure(LevelPack levelPack, bool selected) {
        _levelPack = levelPack;

        levelPackNameInputField.text = levelPack.name;
        // Expansion comes from the caller's selected flag on every Configure, so it does not carry
        // over when the scroller reuses this view for another pack.
        _isExpanded = selected;

        levelPackOptionsPanel.SetActive(selected);

        if(_levelPack.isComplete) {
            levelPackButton.MakeButterButton();
        } else {
            levelPackButton.MakePurpleLightButton();
        }
    }

    public void BeginNameEdit() {
        this.OnEndOfFrame(() => {
            levelPackNameInputField.Select();
            levelPackNameInputField.ActivateInputField();
        });
    }

    public void EndNameEdit() {
        string originalName = levelPack.name;
        // The comparison uses trimmed text. With the original name "Pack", input "  Pack " or "
        // " cancels, while "Pack 2" reports a rename with both names.
        string name = levelPackNameInputField.text.Trim();
        if(name.Length > 0 && !originalName.Equals(name)) {
            _delegate.CellDidEndRenaming(this, originalName, levelPackNameInputField.text);
        } else {
            _delegate.CellDidCancelRenaming(this);
        }
    }

    // MARK: - EnhancedScrollerCellView Compliance

    public float Height() {
        return _isExpanded ? EXPANDED_HEIGHT : DEFAULT_HEIGHT;
    }

    // MARK: - Actions

    public void ToggleExpansion() {
        // The flip runs at the end of the frame. Expand and Retract update the flag and panel
        // before notifying the delegate, so the delegate sees the new isExpanded.
        this.OnEndOfFrame(() => {
            if(_isExpanded) {
                Retract();
            } else {
                Expand();
            }
        });
    }

    private void Expand() {
        _isExpanded = true;
        levelPackOptionsPanel.SetActive(true);
        _delegate.CellDidToggle(this);
    }

    private void Retract() {
        _isExpanded = false;
        levelPackOptionsPanel.SetActive(false);
        _delegate.CellDidToggle(this);
    }

    public void EditButtonPressed() {
        _delegate.CellDidPressEdit(this);
    }

    public void RenameButtonPressed() {
        _delegate.CellDidPressRename(this);
    }

    public void DeleteButtonPressed() {
        _delegate.CellDidPressDelete(this);
    }

    public void MoveUpButtonPressed() {
        _delegate.CellDidPressMoveUp(this);
    }

    public void MoveDownButtonPressed() {
        _delegate.CellDidPressMoveDown(this);
    }
}
