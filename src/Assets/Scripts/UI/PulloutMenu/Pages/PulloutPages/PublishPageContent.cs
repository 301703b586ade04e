/*
 * Drives the publish page for one level. It compares the level's price with the user's gold, then
 * either publishes the level or, through the publish-later button, saves it without publishing.
 * Start puts a price overlay on the page's action button and fetches fresh gold from the server.
 * RefreshLevelPrice writes to that overlay, so it relies on Start having run. It reads the shared
 * User.Current gold and, while gold falls short, disables publishing and shows the gold store.
 * Save and publish both switch the menu to the My Levels page on success.
 */
using UnityEngine;
using UnityEngine.UI;
using BravoNo;
using BravoNo.UI;
using BravoNo.Networking;

/// <summary>
/// RequireComponent makes sure both managers are present, so the lazy getters below can find them.
/// </summary>
[RequireComponent(typeof(RemoteLevelManager), typeof(RemoteUserDataManager))]
public class PublishPageContent : PulloutPageContent, IPulloutPageActionHandler
{
  private RemoteLevelManager _levelManager;
  private RemoteUserDataManager _userDataManager;
  private RemoteLevelManager.PublishLevelRequest _publishLevelRequest;
  /// <summary>
  /// These events collect the callbacks passed to Configure; AddListener appends, so every
  /// Configure call adds further listeners.
  /// </summary>
  private LevelEvent _onLevelSaved = new LevelEvent();
  private LevelEvent _onLevelPublished = new LevelEvent();
  private ActionEvent _onBuilderItemPriceError = new ActionEvent();

  /// <summary>
  /// Heights of the price summary; the gold-required value is used while the gold-required line
  /// item is visible.
  /// </summary>
  public int normalPriceSummaryHeight;
  public int goldRequiredPriceSummaryHeight;
  public RectTransform priceSummaryTransform;
  public Text levelPriceText;
  public Text goldRemainingText;
  public Button publishLaterButton;
  public GameObject goldRequiredLineItem;
  public Text goldRequiredText;
  public GoldStorePageContent goldStorePageContent;
  GameObject _goldButtonText;
  Text _levelPriceButtonText;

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

  public RemoteUserDataManager userDataManager
  {
    get
    {
      if (_userDataManager == null)
      {
        _userDataManager = GetComponent<RemoteUserDataManager>();
      }
      return _userDataManager;
    }
  }

  // Start is called before the first frame update
  void Start()
  {
    // After a gold store purchase, gold is fetched again and the price display refreshed.
    goldStorePageContent.onPurchaseComplete.AddListener(UpdateGoldRemaining);
    publishLaterButton.onClick.AddListener(SaveLevel);
    _goldButtonText = Instantiate<GameObject>(Resources.Load<GameObject>("Prefabs/PulloutMenu/Builder/GoldButtonText"), pulloutPage.actionButton.transform);
    _levelPriceButtonText = _goldButtonText.GetComponentInChildren<Text>();
    _goldButtonText.transform.FillParent();
    UpdateGoldRemaining();
  }

  void UpdateGoldRemaining()
  {
    UICamera.DisplayActivityView();
    // On failure the stored gold and the price display are left unchanged.
    userDataManager.GetUserData(this, (UserData userData, RemoteObjectManager.Error error, RequestStatus status) =>
    {
      UICamera.DismissActivityView();
      if (status == RequestStatus.Success)
      {
        User.Current.userData.goldRemaining = userData.goldRemaining;
        RefreshLevelPrice();
      }
    });
  }

  public void Configure(RemoteLevelManager.PublishLevelRequest publishLevelRequest,
    UnityEngine.Events.UnityAction<Level> onLevelSaved, UnityEngine.Events.UnityAction<Level> onLevelPublished,
    UnityEngine.Events.UnityAction<System.Action> onBuilderItemPriceError)
  {
    _publishLevelRequest = publishLevelRequest;
    _onLevelSaved.AddListener(onLevelSaved);
    _onLevelPublished.AddListener(onLevelPublished);
    _onBuilderItemPriceError.AddListener(onBuilderItemPriceError);
    pulloutPage.titleText.SetLocalizationEnabled(false);
    // Localization is turned off so the composed title is not replaced. With no level the title
    // ends in empty quotes.
    pulloutPage.titleText.text = (I2.Loc.ScriptLocalization.PUBLISH + " \"" + _publishLevelRequest?.level?.name + "\"").ToUpper();
    RefreshLevelPrice();
    // Publish later is offered only when the level is the one held by the current LevelContext.
    publishLaterButton.gameObject.SetActive(LevelContext.IsLevel(_publishLevelRequest?.level));
  }

  private void RefreshLevelPrice()
  {
    int goldRemaining = User.Current.userData.goldRemaining;
    levelPriceText.text = _publishLevelRequest?.level?.Price.ToString();
    _levelPriceButtonText.text = "- " + levelPriceText.text;
    goldRemainingText.text = goldRemaining.ToString();
    // goldDiff is null when there is no level. With price 50 and gold 30 it is 20, so gold is
    // required and the button turns red and disabled. With price 30 and gold 50 it is -20, which
    // is written to goldRequiredText while its line item stays hidden.
    int? goldDiff = _publishLevelRequest?.level?.Price - goldRemaining;
    goldRequiredText.text = goldDiff.ToString();
    bool goldRequired = goldDiff != null && goldDiff > 0;
    Vector2 newSize = new Vector2(priceSummaryTransform.sizeDelta.x, goldRequired ? goldRequiredPriceSummaryHeight : normalPriceSummaryHeight);
    priceSummaryTransform.sizeDelta = newSize;
    goldRequiredLineItem.SetActive(goldRequired);
    goldStorePageContent.gameObject.SetActive(goldRequired);
    pulloutPage.actionButton.interactable = !goldRequired;
    if (goldRequired)
    {
      pulloutPage.actionButton.MakeRedButton();
    }
    else
    {
      pulloutPage.actionButton.MakeGreenButton();
    }
  }

  void SaveLevel()
  {
    UICamera.DisplayActivityView();
    // Sends the level's current content without publishing it.
    levelManager.UpdateLevelContent(_publishLevelRequest.level, this, (bool success, RemoteObjectManager.Error error, RequestStatus status) =>
    {
      UICamera.DismissActivityView();
      if (status == RequestStatus.Success)
      {
        pulloutPage.notificationPanel.DisplaySuccess(I2.Loc.ScriptLocalization.LEVEL_SAVED, 2);
        _onLevelSaved.Invoke(_publishLevelRequest.level);
        pulloutMenu.LoadPageData(KRPageData.MyLevelsPageData);
      }
      else
      {
        pulloutPage.notificationPanel.DisplayError(error.message, 3);
      }
    });
  }

  void IPulloutPageActionHandler.DidClickActionButton()
  {
    PublishLevel();
  }

  private void PublishLevel()
  {
    UICamera.DisplayActivityView();
    levelManager.PublishLevel(_publishLevelRequest, this, (RemoteLevelManager.UpdateLevelResponse publishLevelResponse, RemoteObjectManager.Error error, RequestStatus status) =>
    {
      UICamera.DismissActivityView();
      if (status == RequestStatus.Success)
      {
        pulloutPage.notificationPanel.DisplaySuccess(I2.Loc.ScriptLocalization.LEVEL_PUBLISHED, 2);
        if (publishLevelResponse.updates != null)
        {
          // Server-side changes are merged into the level before listeners receive it.
          _publishLevelRequest.level = _publishLevelRequest.level.MergeWithJSON(publishLevelResponse.updates.ToJSON());
        }
        if (publishLevelResponse.userData != null)
        {
          User.Current.userData.goldRemaining = publishLevelResponse.userData.goldRemaining;
        }
        _onLevelPublished.Invoke(_publishLevelRequest.level);
        pulloutMenu.LoadPageData(KRPageData.MyLevelsPageData);
      }
      else
      {
        pulloutPage.notificationPanel.DisplayError(error.message, 3);
        // On error code -3, the handler from Configure receives RefreshLevelPrice so it can rerun
        // the price display.
        if (error.code == -3) {
          _onBuilderItemPriceError.Invoke(RefreshLevelPrice);
        }
      }
    });
  }

  /// <summary>
  /// Clears the menu's current page data and destroys the button overlay created in Start.
  /// </summary>
  private void OnDisable()
  {
    if (pulloutMenu != null) {
      pulloutMenu.currentPageData = null;
    }
    if (_goldButtonText != null)
    {
      Destroy(_goldButtonText);
      _goldButtonText = null;
    }
  }
}
