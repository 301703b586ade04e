/*
 * Store page for hints. It shows the user's remaining hints in a label and gives each product cell
 * a sprite chosen by row plus a localized HINTS caption. After the base page takes a product
 * response, the response's remainingUses value replaces the stored hint count before the label is
 * redrawn.
 */
using BravoNo;
using UnityEngine;
using UnityEngine.UI;

public class HintStorePageContent : StorePageContent
{
  public Text inventoryCountText;
  public string cellSpriteResourceBasePath;

  protected override void Start()
  {
    base.Start();
    RefreshInventoryCount();
  }

  void RefreshInventoryCount()
  {
    inventoryCountText.text = User.Current.userData.inventory.hintsRemaining.NumericAbbreviation(true, false);
  }

	protected override void OnStoreProductsRefreshed(StoreProductsResponse storeProductsResponse)
	{
    base.OnStoreProductsRefreshed(storeProductsResponse);
    User.Current.userData.inventory.hintsRemaining = storeProductsResponse.remainingUses;
    RefreshInventoryCount();
	}

  public override EnhancedUI.EnhancedScroller.EnhancedScrollerCellView GetCellView(EnhancedUI.EnhancedScroller.EnhancedScroller scroller, int dataIndex, int cellIndex)
  {
  	var storeProductCell = base.GetCellView(scroller, dataIndex, cellIndex) as StoreProductCell;

    // Sprites are named by row index, so the second product loads the base path plus 1. When no
    // such sprite exists, sprite 0 is used instead.
    var productSprite = Resources.Load<Sprite>(cellSpriteResourceBasePath + dataIndex);
    if (productSprite == null)
    {
      productSprite = Resources.Load<Sprite>(cellSpriteResourceBasePath + "0");
    }
    storeProductCell.SetProductSprite(productSprite);
    storeProductCell.subText.SetLocalizedTerm("HINTS");

		return storeProductCell;
	}
}
