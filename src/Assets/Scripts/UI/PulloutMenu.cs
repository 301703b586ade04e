/*
 * Drives a pullout panel that shows one page at a time. Pages arrive from the nav bar through the
 * IPulloutNavBarDelegate callbacks, from OnEnable, or from direct LoadPageData calls. Each load
 * fills the PulloutPage with title, action button, nav and content, then marks the matching nav
 * button. An optional Delegate can swap the requested page, veto the load and hear about user page
 * picks. currentPageData is the shared state that stops repeat loads.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace BravoNo.UI {
  public class PulloutMenu : MonoBehaviour, IPulloutNavBarDelegate {

    public IPulloutMenuDelegate Delegate;

    [Tooltip("Displays instead of the initialPageIndex pageData")]
    public  PulloutPageData initialPageData;

    /// <summary>
    /// Loaded on the next OnEnable and then cleared, so it takes effect only once.
    /// </summary>
    public  PulloutPageData     overrideInitialPageData;

    public  PulloutPageData     currentPageData;

    public PulloutPage          pulloutPage;

    public AudioClip            displaySound;

    public AudioClip            dismissSound;

    /// <summary>
    ///   Invokes when a new page content item is loaded and displayed.
    /// </summary>
    /// <remarks>
    ///   This event is used and invoked by <see cref="PulloutMenu" />
    ///   for getting interaction with pageContent objects in the pullout menu
    /// </remarks>
    public PageContentEvent onPageContentLoaded = new PageContentEvent();
    public UnityEvent onTouchDismiss = new UnityEvent();

    private PulloutNavBar       _navBar;

    /// <summary>
    /// Image on the parent object; it is enabled only while this menu is enabled.
    /// </summary>
    private Image               _dismissListener;

    public class PageContentEvent : UnityEvent<PulloutPageContent> { };


    public PulloutNavBar navBar {
      get {
        if (_navBar == null) {
          _navBar = GetComponentInChildren<PulloutNavBar>();
        }
        return _navBar;
      }
    }

    private void Awake() {
      _dismissListener = transform.parent.GetComponent<Image>();

      navBar.Delegate = this;
    }

    void OnEnable() {
      _dismissListener.enabled = true;

      // initialPageData loads only when nothing has been shown yet, so reopening the menu keeps
      // the last page.
      if (overrideInitialPageData) {
        LoadPageData(overrideInitialPageData);
        overrideInitialPageData = null;
      }
      else if(currentPageData == null && initialPageData != null){
        LoadPageData(initialPageData);
      }
    }

    void IPulloutNavBarDelegate.OnPageSelect(int pageIndex, PulloutPageData pageData) {
      LoadPageData(pageData);
      if (Delegate != null) {
        Delegate.PageSelected(pageIndex, pageData);
      }
    }
    /// <summary>
    /// A disabled nav button still loads its page, but Delegate.PageSelected is not told.
    /// </summary>
    void IPulloutNavBarDelegate.OnDisabledPageSelect(int pageIndex, PulloutPageData pageData) {
      LoadPageData(pageData);
    }

    void OnDisable() {
      _dismissListener.enabled = false;
    }

    public void TouchDimissClicked(){
      onTouchDismiss.Invoke();
    }

    public void DisplayDefaultPage() {
      LoadPageData(initialPageData);
    }

    /// <summary>
    /// Returns the displayed content, or null when pageData is null or the load is vetoed. Asking
    /// for the current page returns the existing content without reloading or raising
    /// onPageContentLoaded; that check compares the page before replacement.
    /// </summary>
    public PulloutPageContent LoadPageData(PulloutPageData pageData) {
      if (pageData == null) {
        return null;
      }
      if (currentPageData == pageData) {
        return pulloutPage.pageContent;
      }

      pageData = GetReplacementPageData(pageData);
      if (!ShouldLoadPageData(pageData)) {
        return null;
      }

      currentPageData = pageData;

      // Calls back into the nav bar with notification off, so this does not loop back into
      // OnPageSelect; a page absent from the nav bar leaves every button inactive.
      navBar.SelectPageNavButton(pageData);


      pulloutPage.titleText.SetLocalizationEnabled(true);
      pulloutPage.titleText.SetLocalizedTerm(pageData.titleText);
      pulloutPage.actionButtonTextKey = pageData.actionButtonText;
      pulloutPage.actionButton.gameObject.SetActive(pageData.displayActionButton);

      // Account for the space that the actionbutton would take, and also add bottom padding
      RectTransform contentAreaTransform = pulloutPage.pageContentArea.transform as RectTransform;
      // For example, an action button with no nav prefab gives a height of 518 + 20 = 538 at y
      // -58; no action button with a nav prefab gives 588 at y -78.
      int height = pageData.displayActionButton ? 518 : 588;
      height += pageData.pageNavPrefab == null ? 20 : 0;
      contentAreaTransform.sizeDelta = new Vector2(contentAreaTransform.sizeDelta.x, height);
      float yPosition = pageData.pageNavPrefab == null ? -58 : -78;
      contentAreaTransform.anchoredPosition = contentAreaTransform.anchoredPosition.With(null, yPosition);
      pulloutPage.LoadPageNav(pageData.pageNavPrefab, this);
      PulloutPageContent pageContent = pulloutPage.LoadPageContent(pageData.pageContentPrefab);

      // The content-loaded event is handed to the OnUpdate helper rather than invoked inline,
      // while the content is returned at once.
      this.OnUpdate(delegate {
        onPageContentLoaded.Invoke(pageContent);
      });
      return pageContent;
    }

    private PulloutPageData GetReplacementPageData(PulloutPageData pageData) {
      if (Delegate != null) {
        return Delegate.ReplacementPageData(pageData);
      } else {
        return pageData;
      }
    }
    /// <summary>
    /// Without a Delegate, a load goes ahead only if the possibly replaced page differs from the
    /// current one.
    /// </summary>
    private bool ShouldLoadPageData(PulloutPageData pageData) {
      return (Delegate != null) ? Delegate.ShouldLoadPageData(this, pageData) : currentPageData != pageData;
    }

  }

}
