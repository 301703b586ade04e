/*
 * Scroller row for one store product. Configure fills the header, price and free-bonus label, and
 * BuyPressed hands the cell to the delegate that the store page sets.
 */
using System;
using EnhancedUI.EnhancedScroller;
using UnityEngine;
using UnityEngine.UI;

public class StoreProductCell : EnhancedScrollerCellView
{
  public const float CELL_HEIGHT = 96f;

  IStoreProductCellDelegate _delegate;
	public IStoreProductCellDelegate Delegate { set { _delegate = value; } }

  public KRStoreProduct storeProduct;

  public Image productIcon;
  public Text headerText;
  public Text subText;
  public Text priceText;
  public Text freeAmountText;

  public void Configure(KRStoreProduct storeProduct, int freeAmount = 0)
  {
    this.storeProduct = storeProduct;
    headerText.text = storeProduct.isConsumable ? storeProduct.quantity.ToString() : string.Empty;
    priceText.text = storeProduct.displayPrice;

    // The free label is hidden for zero or negative amounts, but its AMOUNT parameter is still
    // set.
    freeAmountText.gameObject.SetActive(freeAmount > 0);
    freeAmountText.SetLocalizedParam("AMOUNT", freeAmount.ToString());
  }

  public void SetProductSprite(Sprite productSprite)
  {
    productIcon.enabled = productSprite != null;
    productIcon.sprite = productSprite;
  }

  public void BuyPressed()
  {
    _delegate.CellDidPressBuy(this);
	}
}
