/*
 * Keeps the row of page nav buttons in sync. Each button reports its clicks here, and the bar
 * picks the one active button, recolors all icons and tells its Delegate which page was chosen.
 * Button indexes follow child order. SelectPageNavButton lets the menu mark a page without being
 * notified back.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace BravoNo.UI {

  public class PulloutNavBar : MonoBehaviour, IPageNavButtonDelegate {
    public IPulloutNavBarDelegate Delegate;
    public Color activeNavIconColor;
    public Color inactiveNavIconColor;
    public Color disabledNavIconColor;

    private List<PageNavButton> _pageNavButtons = new List<PageNavButton>();

    /// <summary>
    /// Only direct children with a PageNavButton are registered, in sibling order, and that order
    /// defines every page index used here.
    /// </summary>
    private void Awake() {
      foreach (GameObject child in transform.Children()) {
        PageNavButton pnb = child.GetComponent<PageNavButton>();
        if (pnb != null) {
          pnb.Delegate = this;
          _pageNavButtons.Add(pnb);
        }
      }
    }

    /// <summary>
    /// Indexes outside the button list are ignored; active flags are left unchanged.
    /// </summary>
    public void SetPageIndexesEnabled(IEnumerable<int> pageIndexes, bool enabled) {
      foreach (int pageIndex in pageIndexes) {
        if (_pageNavButtons.IsValidIndex(pageIndex)) {
          PageNavButton pageNavButton = _pageNavButtons[pageIndex];
          pageNavButton.isEnabled = enabled;
        }
      }
      ColorButtonIcons();
    }

    public void OnPageNavButtonClick(PageNavButton pageNavButton) {
      int pageIndex = _pageNavButtons.IndexOf(pageNavButton);
      OnPageNavButtonSelected(pageIndex);
    }

    /// <summary>
    /// An index of -1, from an unregistered button or an unknown page, clears every active flag. A
    /// disabled button keeps the current selection and only reports OnDisabledPageSelect.
    /// </summary>
    public void OnPageNavButtonSelected(int pageIndex, bool notifyDelegate = true) {
      if (!_pageNavButtons.IsValidIndex(pageIndex)) {
        _pageNavButtons.ForEach((pnb) => { pnb.isActive = false; });

        ColorButtonIcons();
        return;
      }

      PageNavButton pageNavButton = _pageNavButtons[pageIndex];
      if (pageNavButton.isEnabled) {
        _pageNavButtons.ForEach((pnb) => { pnb.isActive = (pnb == pageNavButton); });
        ColorButtonIcons();

        if (notifyDelegate && Delegate != null) {
          Delegate.OnPageSelect(pageIndex, pageNavButton.pageData);
        }
      } else if (notifyDelegate && Delegate != null) {
        Delegate.OnDisabledPageSelect(pageIndex, pageNavButton.pageData);
      }
    }

    private void ColorButtonIcons() {
      foreach (PageNavButton pnb in _pageNavButtons) {
        // Active takes precedence over enabled, so a disabled button that is still active keeps
        // the active color.
        Color iconColor = pnb.isActive ? activeNavIconColor : pnb.isEnabled ? inactiveNavIconColor : disabledNavIconColor;
        pnb.UpdateIconColor(iconColor);
      }
    }

    public int PageIndex(PulloutPageData pageData) {
      return _pageNavButtons.Select((pnb) => { return pnb.pageData; }).ToList().IndexOf(pageData);
    }

    /// <summary>
    /// Alpha1 maps to index 0 through Alpha6 to index 5, then takes the same path as a click.
    /// </summary>
    public void PageNumberKeyPressed(KeyCode keyCode) {
      List<KeyCode> numberedKeyCodes = new List<KeyCode>() {
        KeyCode.Alpha1,
        KeyCode.Alpha2,
        KeyCode.Alpha3,
        KeyCode.Alpha4,
        KeyCode.Alpha5,
        KeyCode.Alpha6
      };
      int pageIndex = numberedKeyCodes.IndexOf(keyCode);
      OnPageNavButtonClick(_pageNavButtons[pageIndex]);
    }

    public void SelectPageNavButton(PulloutPageData pageData) {
      int pageIndex = PageIndex(pageData);
      OnPageNavButtonSelected(pageIndex, false);
    }

  }

}
