/*
 * Interfaces for a purchase flow. An IPurchaser takes a success and failure callback for each
 * step, and its delegate supplies a canvas and a validation hook. A coordinator's delegate hears
 * of a failed step, a redeem and a completed purchase.
 */
using System;
using UnityEngine;

public interface IPurchaser {
	IPurchaserDelegate Delegate { get; set; }
	void InitializePurchase( KRStoreProduct storeProduct, RemoteUserDataManager userDataManager, Action Success, Action<string> Failure );
	void StartPurchase( string annotation, Action Success, Action<string> Failure );
	Purchase PurchaseData();
	void PayForPurchase( Purchase activePurchase, RemotePurchaseManager purchaseManager, Action Success, Action<string> Failure );
}

public interface IPurchaserDelegate {
	Canvas canvas { get; }
	void PurchaseDidValidate();
}

public interface IPurchaseCoordinatorDelegate {
	void PurchaseStepFailed( string error );
	void RedeemComplete();
	void PurchaseComplete();
}
