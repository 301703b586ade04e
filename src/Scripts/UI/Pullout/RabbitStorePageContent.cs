/*
 * Rabbit skin store page. It keeps the product-id-to-rabbit map from each product response and
 * builds rabbit cells itself, which draw their skin with the AtlasSkinGenerator on the same
 * object, instead of using the base cell setup.
 */
using System.Collections.Generic;
using EnhancedUI.EnhancedScroller;
using BravoNo;
using UnityEngine;

public class RabbitStorePageContent : StorePageContent
{
	AtlasSkinGenerator _atlasSkinGenerator;
	public AtlasSkinGenerator atlasSkinGenerator
	{
		get
		{
			if (_atlasSkinGenerator == null)
			{
				_atlasSkinGenerator = GetComponent<AtlasSkinGenerator>();
			}
			return _atlasSkinGenerator;
		}
	}

	Dictionary<string,LightRabbit> _rabbitByProductId;

	protected override void OnStoreProductsRefreshed(StoreProductsResponse storeProductsResponse)
	{
		base.OnStoreProductsRefreshed(storeProductsResponse);
		_rabbitByProductId = storeProductsResponse.rabbitByProductId;
	}

  public override EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
  {
		var storeProductCell = scroller.GetCellView(storeProductCellPrefab) as RabbitStoreProductCell;
		storeProductCell.Delegate = this;
  	var storeProduct = storeProducts[dataIndex];
  	// The map is set in OnStoreProductsRefreshed, which the base page runs before reloading the
  	// scroller. Every listed product id must be in it, or this lookup throws.
  	var rabbit = _rabbitByProductId[storeProduct.productId];

		storeProductCell.Configure(storeProduct, rabbit, atlasSkinGenerator);
		return storeProductCell;
	}
}
