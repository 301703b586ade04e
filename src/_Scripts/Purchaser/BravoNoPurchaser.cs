/*
 * Pays for products in the in-app currency with no external step, so each call reports success
 * straight away. Paying also tells the delegate that the purchase is validated, which lets the
 * coordinator finish at once. InitializePurchase must run before PurchaseData, because
 * PurchaseData reads the stored product to build the payment method label.
 */
using System;
using PlayFab.ClientModels;
using BravoNo;
using BravoNo.UI;
using UnityEngine;
using UnityEngine.Events;

public class BravoNoPurchaser : IPurchaser {
	private IPurchaserDelegate	_delegate;
	private KRStoreProduct		_storeProduct;

    #region IPurchaser

    public IPurchaserDelegate Delegate {
		get { return _delegate; }
		set { _delegate = value; }
	}

	void IPurchaser.InitializePurchase( KRStoreProduct storeProduct, RemoteUserDataManager userDataManager, Action Success, Action<string> Failure ) {
		_storeProduct = storeProduct;
		Success();
	}

	void IPurchaser.StartPurchase( string annotation, Action Success, Action<string> Failure ) {
		Success();
	}

	Purchase IPurchaser.PurchaseData() {
		return new Purchase() {
			paymentMethod	= "BravoNo - " + _storeProduct.currencyType.ToString()
		};
	}

    void IPurchaser.PayForPurchase( Purchase activePurchase, RemotePurchaseManager purchaseManager, Action Success, Action<string> Failure ) {
		// Payment always succeeds
		Success();
		// Purchases with BravoNo currency are validated and finished immediately
		Delegate.PurchaseDidValidate();
	}

	#endregion
}
