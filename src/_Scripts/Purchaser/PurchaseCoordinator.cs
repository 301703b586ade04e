/*
 * Drives one product purchase through a pluggable purchaser and the backend managers on this
 * GameObject, and reports the outcome to its delegate. Free products are redeemed. Priced products
 * go through initialize, start, create and pay, where each step calls the next on success and
 * sends any error to PurchaseStepFailed. The purchaser signals validation through
 * PurchaseDidValidate, which shows a success modal and reports completion.
 */
using System;
using BravoNo;
using BravoNo.UI;
using UnityEngine;

[RequireComponent( typeof( RemoteInventoryManager ), typeof( RemoteUserDataManager ), typeof( RemotePurchaseManager ) )]
public class PurchaseCoordinator : MonoBehaviour, IPurchaserDelegate {
	public IPurchaseCoordinatorDelegate	Delegate;

	public Canvas canvas { get { return _canvas; } }
	/// <summary>
	/// Fetched from this GameObject on first use and cached after that.
	/// </summary>
	public RemoteUserDataManager userDataManager {
		get {
			if( _userDataManager == null ) {
				_userDataManager	= GetComponent<RemoteUserDataManager>();
			}
			return _userDataManager;
		}
	}
	public RemotePurchaseManager purchaseManager {
		get {
			if( _purchaseManager == null ) {
				_purchaseManager	= GetComponent<RemotePurchaseManager>();
			}
			return _purchaseManager;
		}
	}
	public RemoteInventoryManager inventoryManager {
		get {
			if( _inventoryManager == null ) {
				_inventoryManager	= GetComponent<RemoteInventoryManager>();
			}
			return _inventoryManager;
		}
	}

	private Canvas					_canvas;
	private IPurchaser				_purchaser;
	private KRStoreProduct			_storeProduct;
	private string					_annotation;
	private Purchase				_activePurchase;
	private RemoteUserDataManager	_userDataManager;
	private RemotePurchaseManager	_purchaseManager;
	private RemoteInventoryManager	_inventoryManager;

	public void Purchase( IPurchaser purchaser, KRStoreProduct storeProduct, string annotation, Canvas canvas ) {

		_purchaser			= purchaser;
		// The purchaser reaches canvas and reports validation through this link, so it is set
		// before any step runs.
		_purchaser.Delegate	= this;

		_storeProduct	= storeProduct;
		_annotation		= annotation;
		_canvas			= canvas;

		// A local price of exactly zero redeems the product instead of paying for it.
		if( _storeProduct.localPrice == 0 ) {
			RedeemProduct();
		} else {
			_purchaser.InitializePurchase( _storeProduct, userDataManager, () => {
				this.Log( "Initialized purchase" );
				StartPurchase();
			}, OnPurchaseStepFailed );
		}
	}

#region Redeeming

	private void RedeemProduct() {
		var redemptionRequest	= new RemoteInventoryManager.RedeemRequest() {
			storeProductId	= _storeProduct.id,
			annotation		= "Redeemed - " + _annotation
		};

		canvas.DisplayActivityView();
		inventoryManager.RedeemProduct( redemptionRequest, this, ( success, error, status ) => {
			canvas.DismissActivityView();
			// Only a Success status counts; any other status reports error.message as a failed
			// step.
			if( status == BravoNo.Networking.RequestStatus.Success ) {
				Delegate.RedeemComplete();
			} else {
				OnPurchaseStepFailed( error.message );
			}
		});
	}

#endregion

#region Purchasing

	private void OnPurchaseStepFailed( string errorMessage ) {
		Delegate.PurchaseStepFailed( errorMessage );
	}

	private void StartPurchase() {
		_purchaser.StartPurchase( "Purchased - " + _annotation, () => {
			this.Log( "Started purchase" );
			CreateBravoNoPurchase();
		}, OnPurchaseStepFailed );
	}

	private void CreateBravoNoPurchase() {
		var bravoNoPurchaseData	= new Purchase() {
			storeProduct	= _storeProduct.id,
			annotation		= "Purchased - " + _annotation
		};

		var paymentMethodData	= _purchaser.PurchaseData();
		// The payment method's fields are merged over the base purchase through JSON; PayPal, for
		// example, adds its paymentMethod and order id.
		_activePurchase			= bravoNoPurchaseData.MergeWithJSON( paymentMethodData.ToJSON() );

		canvas.DisplayActivityView();
		purchaseManager.CreateNew( _activePurchase, this, ( createdPurchase, error, status ) => {
			this.Log( "Created BravoNo purchase" );
			canvas.DismissActivityView();
			if( status == BravoNo.Networking.RequestStatus.Success ) {
				// The id assigned by the backend is copied back, so the purchaser's later pay and
				// validate calls refer to the created record.
				_activePurchase.id	= createdPurchase.id;
				PayForPurchase();
			} else {
				OnPurchaseStepFailed( error.message );
			}
		} );
	}

	private void PayForPurchase() {
		// Success here only means that payment began; completion arrives later through
		// PurchaseDidValidate.
		_purchaser.PayForPurchase( _activePurchase, purchaseManager, () => {
			this.Log( "Payment initialized" );
		}, OnPurchaseStepFailed );
	}

#endregion

	void IPurchaserDelegate.PurchaseDidValidate() {
		DisplayPurchaseSuccessfulModal();
		Delegate.PurchaseComplete();
	}

	private void DisplayPurchaseSuccessfulModal() {

		if( ModalDisplayer.SceneInstance == null ) { return; }

		var modal = ModalDisplayer.SceneInstance.DisplayModal( ModalFactory.CreatePurchaseSuccessfulModal() );
		modal.onActionButtonPressed.AddListener( DismissModal );
		modal.onCloseButtonPressed.AddListener( DismissModal );
	}

	private void DismissModal() {
		// Reads SceneInstance once and returns early when the scene has no modal displayer.
		ModalDisplayer	localSceneInstance	= ModalDisplayer.SceneInstance;
		if( localSceneInstance == null ) { return; }

		localSceneInstance.DismissModal();
	}

	/// <summary>
	/// Closes any open modal and activity view and drops the purchaser when the component is
	/// disabled.
	/// </summary>
	private void OnDisable() {
		DismissModal();
		canvas.DismissActivityView();
		_purchaser	= null;
	}
}
