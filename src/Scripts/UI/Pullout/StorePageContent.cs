/*
 * Base store page. On start it requests the products for storePath, keeps them as the scroller's
 * data and reloads the scroller when the response arrives. The scroller asks this object for the
 * row count, row height and cells. Each cell reports Buy presses back here, and this page passes
 * the product to the PurchaseCoordinator with a purchaser picked by currency type. Coordinator
 * results show text and reload products. Subclasses hook in through OnStoreProductsRefreshed and
 * GetCellView.
 */
using System;
using System.Collections.Generic;
using EnhancedUI.EnhancedScroller;
using BravoNo;
using BravoNo.Networking;
using BravoNo.UI;
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(RemoteStoreProductManager), typeof(PurchaseCoordinator))]
public class StorePageContent : PulloutPageContent, IEnhancedScrollerDelegate, IStoreProductCellDelegate, IPurchaseCoordinatorDelegate
{
	public EnhancedScroller scroller;
	public StoreProductCell storeProductCellPrefab;

  public string storePath;

  RemoteStoreProductManager _storeProductManager;
  public RemoteStoreProductManager storeProductManager
  {
    get
    {
      if (_storeProductManager == null)
      {
        _storeProductManager = GetComponent<RemoteStoreProductManager>();
      }
      return _storeProductManager;
    }
  }

  PurchaseCoordinator _purchaseCoordinator;
  public PurchaseCoordinator purchaseCoordinator
  {
    get
    {
      if (_purchaseCoordinator == null)
      {
        _purchaseCoordinator = GetComponent<PurchaseCoordinator>();
      }
      return _purchaseCoordinator;
    }
  }

  Canvas _canvas;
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

  public UnityEvent onPurchaseComplete = new UnityEvent();

  List<KRStoreProduct> _storeProducts = new List<KRStoreProduct>();
  public List<KRStoreProduct> storeProducts { get { return _storeProducts; } }

  protected virtual void Start()
  {
    // Both delegates must be in place before LoadProducts' callback calls ReloadData.
    purchaseCoordinator.Delegate = this;
		scroller.Delegate = this;
  	LoadProducts();
  }

	void LoadProducts()
	{
    pulloutMenu.DisplayActivityView();
    storeProductManager.GetStoreProducts(storePath, this, StoreProductsRequestCompletion);
  }

  void StoreProductsRequestCompletion(StoreProductsResponse storeProductsResponse, RemoteObjectManager.Error error, RequestStatus status)
  {
    pulloutMenu.DismissActivityView();
    if (status == RequestStatus.Success)
    {
      pulloutPage.noInternetGlyph.gameObject.SetActive(false);
      _storeProducts = storeProductsResponse.storeProducts;
      // The subclass hook runs after _storeProducts is replaced and before the scroller reloads,
      // so overrides can prepare data their cells read.
      OnStoreProductsRefreshed(storeProductsResponse);
    }
    else
    {
      pulloutPage.DisplayErrorText(error.message, status);
      // Emptying the list on failure makes ReloadData show no rows instead of stale products.
      _storeProducts = new List<KRStoreProduct>();
    }
    scroller.ReloadData();
  }

  protected virtual void OnStoreProductsRefreshed(StoreProductsResponse storeProductsResponse) { }

  public virtual EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
  {
		var storeProductCell = scroller.GetCellView(storeProductCellPrefab) as StoreProductCell;
		storeProductCell.Delegate = this;
  	var storeProduct = _storeProducts[dataIndex];
  	var freeAmount = storeProduct.isConsumable ? ComputeFreeAmount(dataIndex) : 0;

		storeProductCell.Configure(storeProduct, freeAmount);
		return storeProductCell;
	}

  /// <summary>
  /// Gives the bonus a product has over buying the first product at that product's rate. For
  /// example, if the first product is 100 units at price 1 and this one is 550 units at price 5,
  /// the ratio is 5, the expected amount is 500 and the free amount is 50. Row 0 always gives 0.
  /// </summary>
  int ComputeFreeAmount(int index)
  {
    if (index == 0) { return 0; }

    var smallestAmount = _storeProducts[0];
    var comparisonAmount = _storeProducts[index];

    var priceDiff = (float)comparisonAmount.localPrice / (float)smallestAmount.localPrice;
    var smallAmountMultiplier = Mathf.RoundToInt(priceDiff * smallestAmount.quantity);

    return comparisonAmount.quantity - smallAmountMultiplier;
  }

	public virtual float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
  {
    return StoreProductCell.CELL_HEIGHT;
	}

  public virtual int GetNumberOfCells(EnhancedScroller scroller)
  {
    return _storeProducts.Count;
  }

  void IStoreProductCellDelegate.CellDidPressBuy(StoreProductCell cell)
	{
    var product = cell.storeProduct;
    // The purchaser is picked from the product's currency type.
    var purchaser = PurchaserFactory.PurchaserForCurrencyType(product.currencyType);
    purchaseCoordinator.Purchase(purchaser, product, "Pullout Menu Store Page", canvas);
	}

  void IPurchaseCoordinatorDelegate.PurchaseStepFailed(string error)
  {
    this.LogError("Failed to purchase: " + error);
    pulloutPage.DisplayErrorTextKey("Errors/PURCHASE_FAILED");
  }

  void IPurchaseCoordinatorDelegate.RedeemComplete()
  {
    pulloutPage.DisplaySuccessTextKey("ITEM_REDEEMED");
    // Products are reloaded after a redeem or a purchase so that subclasses refresh their counts
    // and balances.
    LoadProducts();
  }

  void IPurchaseCoordinatorDelegate.PurchaseComplete()
  {
    LoadProducts();
    // Raised right after the reload is requested, before the new products arrive.
    onPurchaseComplete.Invoke();
  }
}
