/*
 * Edits one builder item's price and can delete it. Results go out through public callbacks, so
 * the owning scene decides what to show next. Configure must run before either button, because it
 * sets the item that save and delete send. Both requests show the canvas activity view while they
 * are pending and hide it in their completions.
 */
using System;
using I2.Loc;
using BravoNo;
using BravoNo.UI;
using UnityEngine;
using UnityEngine.UI;

public class BuilderItemEditMenu : MonoBehaviour
{
    public PulloutActionSheet actionSheet;
    public Image itemImage;
    public Text nameText;
    public InputField priceField;
    public Action<BuilderItem> OnBuilderItemUpdated;
    public Action<BuilderItem> OnBuilderItemDeleted;
    public Action<string> OnBuilderItemRequestFailed;
    public Action OnDismissPanelClicked;
    
    private Canvas _canvas;
    private RemoteBuilderItemManager _builderItemManager;
    private BuilderItem _builderItem;
    
    /// <summary>
    /// Looked up once from the parents and cached; a null result is looked up again on the next
    /// access.
    /// </summary>
    public Canvas canvas
    {
        get
        {
            if (_canvas == null)
            {
                _canvas = GetComponentInParent<Canvas>();
            }
            return _canvas;
        }
    }

    /// <summary>
    /// Expects a RemoteBuilderItemManager on this same GameObject, looked up lazily like canvas.
    /// </summary>
    public RemoteBuilderItemManager builderItemManager
    {
        get
        {
            if (_builderItemManager == null)
            {
                _builderItemManager = GetComponent<RemoteBuilderItemManager>();
            }
            return _builderItemManager;
        }
    }

    /// <summary>
    /// Fills the card sprite, the upper-cased name and the price text from the item, and keeps the
    /// item as the target of later saves and deletes.
    /// </summary>
    public void Configure(BuilderItem builderItem)
    {
        _builderItem = builderItem;
        itemImage.sprite = BuilderManager.CardSprite(builderItem.name);
        nameText.text = _builderItem.name.ToUpper();
        priceField.text = builderItem.price.ToString();
    }

    public void OnSaveButtonPressed()
    {
        // The typed price is copied onto the item first, so the request sends it.
        UpdateBuilderItemProperties();
        canvas.DisplayActivityView();
        builderItemManager.UpdateBuilderItem(_builderItem, this, (success, error, status) =>
        {
            canvas.DismissActivityView();
            if (success)
            {
                // Passes the same item object that was just edited and sent.
                OnBuilderItemUpdated?.Invoke(_builderItem);
            }
            else
            {
                OnBuilderItemRequestFailed?.Invoke(error.message);
            }
        });
    }

    public void OnDeleteButtonPressed()
    {
        // Cancel only dismisses the sheet; the action button goes to the confirmation handler.
        actionSheet.Configure(actionSheet => actionSheet.Dismiss(8f), OnConfirmDeletePressed);
        actionSheet.Display(8f);
        actionSheet.actionButtonLocalizeKey = "DELETE";
        actionSheet.actionButton.MakeRedButton();
    }

    private void OnConfirmDeletePressed(PulloutActionSheet actionSheet)
    {
        actionSheet.Dismiss(8f);
        canvas.DisplayActivityView();
        builderItemManager.DeleteBuilderItem(_builderItem, this, (success, error, status) =>
        {
            canvas.DismissActivityView();
            if (success)
            {
                OnBuilderItemDeleted?.Invoke(_builderItem);
            }
            else
            {
                OnBuilderItemRequestFailed?.Invoke(error.message);
            }
        });
    }
    
    /// <summary>
    /// Text that does not parse as an int, such as empty or "12.5", leaves the price unchanged;
    /// "40" sets it to 40.
    /// </summary>
    private void UpdateBuilderItemProperties()
    {
        if (int.TryParse(priceField.text, out int result))
        {
            _builderItem.price = result;
        }
    }

    public void DismissPanelClicked() => OnDismissPanelClicked?.Invoke();
    /// <summary>
    /// Hides any open action sheet when the menu is disabled, passing 0 where the button handlers
    /// pass 8.
    /// </summary>
    void OnDisable() => actionSheet.Dismiss(0f);
}
