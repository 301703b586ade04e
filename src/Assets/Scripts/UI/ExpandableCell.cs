/*
 * Base scroller cell that keeps an expanded flag. ToggleExpansion flips it at the end of the frame
 * and reports the new state through toggleListener, which subclasses replace.
 */
using System;
using BravoNo;
using UnityEngine;
using EnhancedUI.EnhancedScroller;

public class ExpandableCell : EnhancedScrollerCellView {
    //---------------------------------------------------------------------------------------------
    #region IVars
    //---------------------------------------------------------------------------------------------

    protected bool _isExpanded;
    /// <summary>
    /// The default is a no-op, so Expand and Retract can call the listener before a subclass
    /// assigns one.
    /// </summary>
    protected Action<bool> toggleListener = (bool expanded) => { return; };

    #endregion
    //---------------------------------------------------------------------------------------------
    #region Properties
    //---------------------------------------------------------------------------------------------

    public bool isExpanded {
        get {
            return _isExpanded;
        }
    }

    #endregion
    //---------------------------------------------------------------------------------------------
    #region Public
    //---------------------------------------------------------------------------------------------
    public void ToggleExpansion() {
        // The flag is read when the deferred callback runs, not when ToggleExpansion is called.
        this.OnEndOfFrame(() => {
            if (_isExpanded) {
                Retract();
            } else {
                Expand();
            }
        });
    }
    #endregion
    //---------------------------------------------------------------------------------------------
    #region Private
    //---------------------------------------------------------------------------------------------
    private void Expand() {
        _isExpanded = true;
        toggleListener(true);        
    }
    private void Retract() {
        _isExpanded = false;
        toggleListener(false);
    }

    #endregion
}
