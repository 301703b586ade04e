/*
 * Hosts one page of the campaign admin UI at a time and gives pages shared helpers for errors and
 * the pullout action sheet.
 */
using BravoNo;
using BravoNo.Networking;
using BravoNo.UI;
using UnityEngine;
using UnityEngine.Events;

public class CampaignManagerPanel : MonoBehaviour
{
    public GameObject pageContentArea;
    public GameObject noInternetGlyph;
    public NotificationPanel notificationPanel;
    public PulloutActionSheet actionSheet;

    public GameObject LoadPageContent(GameObject pageContentPrefab)
    {
        // Loading a page hides any sheet or no-internet glyph left by the previous page.
        actionSheet.gameObject.SetActive(false);
        noInternetGlyph.gameObject.SetActive(false);
        pageContentArea.transform.DestroyChildren();
        var parentTransform = pageContentArea.transform;
        GameObject pageContent = Instantiate(pageContentPrefab, Vector3.zero, Quaternion.identity, parentTransform);
        RectTransform recTransform = pageContent.transform as RectTransform;
        // Zero offsets stretch the page to its parent's anchors; z is then reset to 0.
        recTransform.offsetMin = Vector2.zero;
        recTransform.offsetMax = Vector2.zero;
        recTransform.position = recTransform.position.With(z: 0f);
        return pageContent;
    }
    
    public void DisplayErrorText(string localizedErrorText, RequestStatus status = RequestStatus.Unknown)
    {
        notificationPanel.DisplayError(localizedErrorText, 3f);
        // The glyph shows only for NoInternet; any other status hides it.
        noInternetGlyph.gameObject.SetActive(status == RequestStatus.NoInternet);
    }

    public PulloutActionSheet DisplayActionSheet(UnityAction<PulloutActionSheet> OnCancel, UnityAction<PulloutActionSheet> OnAction)
    {
        actionSheet.Configure(OnCancel, OnAction);
        actionSheet.Display(8f);
        return actionSheet;
    }
    
    /// <summary>
    /// Returned as a closure so pages can pass it as the cancel handler of DisplayActionSheet.
    /// </summary>
    public UnityAction<PulloutActionSheet> DismissActionSheetAction()
    {
        return actionSheet => actionSheet.Dismiss(8f);
    }
}
