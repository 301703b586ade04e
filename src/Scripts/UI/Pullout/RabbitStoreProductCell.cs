/*
 * Store cell for a rabbit skin. The header shows the upper-cased skin name, the price text shows
 * the display price, and the skeleton graphic draws the rabbit.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class RabbitStoreProductCell : StoreProductCell
{
  public RabbitSkeletonGraphic rabbitSkeletonGraphic;

  public void Configure(KRStoreProduct storeProduct, LightRabbit rabbit, AtlasSkinGenerator atlasSkinGenerator)
  {
    this.storeProduct = storeProduct;
    headerText.text = rabbit.skinName.ToUpper();
    priceText.text = storeProduct.displayPrice;

    rabbitSkeletonGraphic.SetRabbit(rabbit, atlasSkinGenerator);
  }
}
