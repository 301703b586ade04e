/*
 * Pays for a store product through PayPal, using PlayFab's start, pay and confirm purchase calls,
 * and then has the backend validate it. InitializePurchase stores the product and logs in to
 * PlayFab if needed, and StartPurchase opens a PlayFab order and keeps its id. PayForPurchase
 * opens the PayPal confirmation page and shows a modal. Pressing that modal's action button
 * confirms the order, then validates it and reports success to the delegate. The calls must follow
 * this order, because each reads fields set by the one before.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PlayFab;
using PlayFab.ClientModels;
using BravoNo;
using BravoNo.UI;
using UnityEngine;
using UnityEngine.Events;

public class PayPalPurchaser : IPurchaser {
	private IPurchaserDelegate	_delegate;
	private string				_orderId;
	private KRStoreProduct		_storeProduct;
	private Purchase			_activePurchase;
	private RemotePurchaseManager _purchaseManager;

    #region IPurchaser

    public IPurchaserDelegate Delegate {
		get { return _delegate; }
		set { _delegate = value; }
	}

	void IPurchaser.InitializePurchase( KRStoreProduct storeProduct, RemoteUserDataManager userDataManager, Action Success, Action<string> Failure ) {
		
		_storeProduct = storeProduct;

		// Skips login when a PlayFab client session already exists; otherwise it logs in with the
		// current user's id while an activity view is shown.
		if( PlayFab.Internal.PlayFabHttp.IsClientLoggedIn() ) {
			Success();
		} else {
			_delegate.canvas.DisplayActivityView();
			PlayFabHelper.LoginToPlayFab( userDataManager, User.Current.id, ( error ) => {
				_delegate.canvas.DismissActivityView();
				if( error == null ) {
					Success();
				} else {
					Failure( error.ToString() );
				}
			});
		}
	}

	void IPurchaser.StartPurchase( string annotation, Action Success, Action<string> Failure ) {
		var request	= new StartPurchaseRequest() {
			CatalogVersion	= PlayFabHelper.ToPlayFabCatalogVersion( _storeProduct.catalogVersion ),
			Items			= new List<ItemPurchaseRequest>() {
				new ItemPurchaseRequest() {
					ItemId		= _storeProduct.productId,
					Quantity	= 1,
					Annotation	= annotation
				}
			}
		};

		_delegate.canvas.DisplayActivityView();
		PlayFabClientAPI.StartPurchase( request, ( result ) => {
			_delegate.canvas.DismissActivityView();

			// The order id is kept for PurchaseData and for the later pay and confirm calls.
			_orderId	= result.OrderId;
			Success();
		}, ( error ) => {
			_delegate.canvas.DismissActivityView();
			Failure( error.ToString() );
		});
	}

	Purchase IPurchaser.PurchaseData() {
		return new Purchase() {
			paymentMethod	= "PayPal",
			playFabInfo		= new Purchase.PlayFabInfo() {
				orderId	= _orderId
			}
		};
	}

    /// <summary>
    /// The purchase and manager are kept because confirmation happens later, from the modal's
    /// button. Success is reported once the page opens, before the player has paid.
    /// </summary>
    void IPurchaser.PayForPurchase( Purchase activePurchase, RemotePurchaseManager purchaseManager, Action Success, Action<string> Failure ) {

		_activePurchase		= activePurchase;
		_purchaseManager	= purchaseManager;

		var request = new PayForPurchaseRequest() {
			OrderId			= _orderId,
			ProviderName	= "PayPal",
			Currency		= KRStoreProduct.PlayFabCurrency( _storeProduct.currencyType )
		};

		_delegate.canvas.DisplayActivityView();
		PlayFabClientAPI.PayForPurchase( request, ( result ) => {
			this.Log( "PayPal URL: " + result.PurchaseConfirmationPageURL );
			Application.OpenURL( result.PurchaseConfirmationPageURL );

			DisplayConfirmModal();

			_delegate.canvas.DismissActivityView();
			Success();
		}, ( error ) => {
			_delegate.canvas.DismissActivityView();
			Failure( error.ToString() );
		});
	}

	private void DisplayConfirmModal() {
		var modal = ModalDisplayer.SceneInstance.DisplayModal( ModalFactory.CreatePayPalConfirmModal() );
		modal.onActionButtonPressed.AddListener( DoValidate );
		modal.onCloseButtonPressed.AddListener( DismissModal );
	}

	/// <summary>
	/// Confirms with PlayFab first, then validates with the backend; if the confirmation fails, the
	/// player can retry this whole step.
	/// </summary>
	private void DoValidate() {
		ValidatePurchase( () => {
			RSValidate();
		}, ( error ) => {
			DisplayPurchaseFailedModal( DoValidate );
		});
	}

	private void ValidatePurchase( Action Success, Action<string> Failure ) {
		var request = new ConfirmPurchaseRequest() {
			OrderId	= _orderId
		};

		_delegate.canvas.DisplayActivityView();
		PlayFabClientAPI.ConfirmPurchase( request, ( result ) => {
			// Copies the granted item instance ids and the purchase date into the playFabInfo
			// section that is sent for validation.
			_activePurchase.playFabInfo.itemInstanceIds	= result.Items.Select( i => i.ItemInstanceId ).ToList();
			_activePurchase.playFabInfo.purchaseDate	= result.PurchaseDate;

			_delegate.canvas.DismissActivityView();
			Success();
		}, ( error ) => {
			_delegate.canvas.DismissActivityView();
			this.Log( error.ToString() );
			Failure( error.ToString() );
		}, null, null );
	}

	private void RSValidate() {
		_delegate.canvas.DisplayActivityView();
		_purchaseManager.Validate( _activePurchase, "playFabInfo", completion: new GenericCompletion<bool>( ( success, error, status ) => {
			_delegate.canvas.DismissActivityView();
			if( success ) {
				Delegate.PurchaseDidValidate();
			} else {
				// Retries only the backend validation, since the PlayFab order is already
				// confirmed.
				DisplayPurchaseFailedModal( RSValidate );
			}
		}));
	}

	/// <summary>
	/// Retry runs the given step again; closing only dismisses the modal and leaves the purchase
	/// unfinished.
	/// </summary>
	private void DisplayPurchaseFailedModal( UnityAction RetryAction ) {
		var modal = ModalDisplayer.SceneInstance.DisplayModal( ModalFactory.CreatePurchaseFailedModal() );
		modal.onActionButtonPressed.AddListener( RetryAction );
		modal.onCloseButtonPressed.AddListener( DismissModal );
	}

	private void DismissModal() {
		ModalDisplayer.SceneInstance.DismissModal();
	}

	#endregion
}
