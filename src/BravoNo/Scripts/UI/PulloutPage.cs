/*
 * Hosts one pullout page. A nav area and a content area have their children swapped by LoadPageNav
 * and LoadPageContent, and a shared action button sends clicks to the loaded content's
 * IPulloutPageActionHandler. A notification panel, an action sheet and a no-internet glyph give
 * feedback. PulloutMenu sets the title and button text, then loads nav and content in that order.
 * Loading content resets the button and hides the sheet, so button and sheet state from one page
 * does not reach the next.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BravoNo.UI {
  public class PulloutPage : MonoBehaviour {
    private PulloutPageNav _pageNav;

    private PulloutPageContent _pageContent;

    private Button _actionButton;

    private IPulloutPageActionHandler _actionHandler;

    public Text                 titleText;

    /// <summary>
    ///   Anchor area for currently displayed navigation.
    /// </summary>
    public GameObject           pageNavArea;

    /// <summary>
    ///   Anchor area for currently displayed pageContent.
    /// </summary>
    /// <remarks>
    ///   This variable is used by <see cref="PulloutMenu" />
    /// </remarks>
    public GameObject           pageContentArea;

    /// <summary>
    ///   A notification panel.
    /// </summary>
    public NotificationPanel    notificationPanel;

    /// <summary>
    ///   Action sheet
    /// </summary>
    public PulloutActionSheet   actionSheet;

    /// <summary>
    ///   The currently loaded content page object.
    /// </summary>
    /// <remarks>
    ///   This variable is used by <see cref="PulloutMenu" />
    /// </remarks>
    public PulloutPageContent   pageContent {
      get { return _pageContent; }
    }

    /// <summary>
    ///   A navigation object on the top of the pullout.
    /// </summary>
    public PulloutPageNav       pageNav {
      get { return _pageNav; }
    }

     public Image               noInternetGlyph;

    public string actionButtonTextKey {
      set {
        // Includes inactive children, so the label can be set while the text object is hidden.
        actionButton.GetComponentInChildren<Text>(true).GetComponent<I2.Loc.Localize>().SetTerm(value);
      }
    }

    public Button actionButton {
      get {
        if (_actionButton == null) {
          _actionButton = transform.Find("ActionButton").GetComponent<Button>();
        }
        return _actionButton;
      }
    }



    public string                      defaultActionButtonColorName;
    public Color                       defaultActionButtonTextColor;
    private void Awake() {
      actionButton.onClick.AddListener(OnActionButtonClick);
    }

    /// <summary>
    /// A duration of 0 dismisses both without a visible slide when the page goes away.
    /// </summary>
    private void OnDisable() {
      notificationPanel.Dismiss(0);
      actionSheet.Dismiss(0);
    }

    /// <summary>
    /// Old nav children are always destroyed; pageNav stays null when there is no prefab or the
    /// instance lacks a PulloutPageNav.
    /// </summary>
    public void LoadPageNav(GameObject pageNavPrefab, PulloutMenu pulloutMenu) {
      pageNavArea.transform.DestroyChildren();
      _pageNav = null;
      if (pageNavPrefab != null) {
        Transform parentTransform = pageNavArea.transform;
        GameObject prefabInstance = Instantiate(pageNavPrefab, Vector3.zero, Quaternion.identity, parentTransform);
        PulloutPageNav pulloutPageNav = prefabInstance.GetComponent<PulloutPageNav>();
        if (pulloutPageNav != null) {
          _pageNav = pulloutPageNav;
        }
        prefabInstance.transform.FillParent();
      }
    }

    /// <summary>
    /// Restores the action button to interactable, default color and default label color before
    /// content is swapped, so state set by the previous page does not carry over.
    /// </summary>
    public PulloutPageContent LoadPageContent(GameObject pageContentPrefab) {
      actionSheet.gameObject.SetActive(false);
      noInternetGlyph.gameObject.SetActive(false);
      actionButton.interactable = true;
      actionButton.MakeButton(defaultActionButtonColorName);
      actionButton.GetComponentInChildren<Text>(true).color = defaultActionButtonTextColor;
      
      // Deselect the action button first
      if (EventSystem.current && (EventSystem.current.currentSelectedGameObject == actionButton.gameObject)) {
        EventSystem.current.SetSelectedGameObject(null);
      }

      pageContentArea.transform.DestroyChildren();

      // Clearing all four explicit links keeps keyboard navigation off the destroyed content;
      // Navigation is a struct, so the edited copy is assigned back.
      UnityEngine.UI.Navigation nav = actionButton.navigation;
      Selectable none = null;
      nav.selectOnUp = none;
      nav.selectOnRight = none;
      nav.selectOnLeft = none;
      nav.selectOnDown = none;
      actionButton.navigation = nav;

      Transform parentTransform = pageContentArea.transform;

      RectTransform rectTransform = null;

      if (Application.isPlaying) { // instantiating a UI object in editor mode deletes the Rect Transform
        GameObject prefabInstance = Instantiate(pageContentPrefab, Vector3.zero, Quaternion.identity, parentTransform);
        rectTransform = prefabInstance.transform.FillParent();
      }

      // Z is zeroed so the content lies in the canvas plane whatever the prefab's offset.
      rectTransform.position = rectTransform.position.With(null, null, 0);

      // Both lookups use the instance's root object only; content without an
      // IPulloutPageActionHandler makes the action button do nothing.
      PulloutPageContent pulloutPageContent = rectTransform.GetComponent<PulloutPageContent>();
      _pageContent = pulloutPageContent;
      _actionHandler = rectTransform.GetComponent<IPulloutPageActionHandler>();

      return pulloutPageContent;
    }

    public void OnActionButtonClick() {
      if (_actionHandler != null) {
        _actionHandler.DidClickActionButton();
      }
    }

    /// <summary>
    /// Assigns the key to the panel, then displays whatever text the panel holds afterward.
    /// </summary>
    public void DisplayNotificationTextKey(string localizedTextKey) {
      notificationPanel.localizedTextKey = localizedTextKey;
      notificationPanel.DisplayInfo(notificationPanel.text.text);
    }

    public void DisplayNotificationText(string localizedText) {
      notificationPanel.DisplayInfo(localizedText);
    }

    /// <summary>
    /// Success and error messages hide the no-internet glyph; plain info messages leave it as is.
    /// </summary>
    public void DisplaySuccessTextKey(string localizedTextKey) {
      notificationPanel.localizedTextKey = localizedTextKey;
      notificationPanel.DisplaySuccess(notificationPanel.text.text);
      noInternetGlyph.gameObject.SetActive(false);
    }

    public void DisplaySuccessText(string localizedText) {
      notificationPanel.DisplaySuccess(localizedText);
      noInternetGlyph.gameObject.SetActive(false);
    }

    public void DisplayErrorTextKey(string localizedErrorTextKey, float duration = 3f) {
      notificationPanel.localizedTextKey = localizedErrorTextKey;
      notificationPanel.DisplayError(notificationPanel.text.text, duration);
      noInternetGlyph.gameObject.SetActive(false);
    }

    /// <summary>
    /// The glyph shows only when status is NoInternet.
    /// </summary>
    public void DisplayErrorText(string localizedErrorText, Networking.RequestStatus status, float duration = 3f) {
      notificationPanel.DisplayError(localizedErrorText, duration);
      noInternetGlyph.gameObject.SetActive(status == Networking.RequestStatus.NoInternet);
    }

    public PulloutActionSheet DisplayActionSheet(UnityEngine.Events.UnityAction<PulloutActionSheet> OnCancel, UnityEngine.Events.UnityAction<PulloutActionSheet> OnAction) {
      actionSheet.Configure(OnCancel, OnAction);
      actionSheet.Display();
      return actionSheet;
    }

    /// <summary>
    /// Returns a callback for DisplayActionSheet that slides away the sheet it receives, using the
    /// default duration.
    /// </summary>
    public UnityEngine.Events.UnityAction<PulloutActionSheet> DismissActionSheetAction() {
      return (PulloutActionSheet actionSheet) => { actionSheet.Dismiss(); };
    }

    public void SetActionButtonActive(bool active) {
      actionButton.gameObject.SetActive(active);
    }


  }

}
