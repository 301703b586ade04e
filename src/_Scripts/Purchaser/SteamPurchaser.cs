using System;
using PlayFab.ClientModels;
using BravoNo;
using BravoNo.UI;
#if UNITY_STANDALONE
using Steamworks;
#endif
using UnityEngine;
using UnityEngine.Events;

public class SteamPurchaser : IPurchaser {
	private IPurchaserDelegate	_delegate;
	#if UNITY_STANDALONE
	private Callback<GameOverlayActivated_t>		_gameOverlayActivated;
	private Callback<MicroTxnAuthorizationResponse_t>	_microTxnAuthorizationResponse;
	#endif
	private Purchase			_activePurchase;
	private RemotePurchaseManager _purchaseManager;

    #region IPurchaser

    public IPurchaserDelegate Delegate {
		get { return _delegate; }
		set { _delegate = value; }
	}

	void IPurchaser.InitializePurchase( KRStoreProduct storeProduct, RemoteUserDataManager userDataManager, Action Success, Action<string> Failure ) {
		#if UNITY_STANDALONE
		if( SteamManager.Initialized ) {
			this.Log( "Initializing purchase for Steam user: " + SteamFriends.GetPersonaName().Bracketed() + " " + SteamUser.GetSteamID().m_SteamID.ToString().Bracketed() );
			_gameOverlayActivated = Callback<GameOverlayActivated_t>.Create( OnGameOverlayActivated );
			_microTxnAuthorizationResponse = Callback<MicroTxnAuthorizationResponse_t>.Create( OnMicroTxnAuthorizationResponse );
			Success();
		} else {
			var modal	= ModalDisplayer.SceneInstance.DisplayModal( ModalFactory.CreateSteamUnavailableModal() );
			modal.onCloseButtonPressed.AddListener( DismissModal );
		}
		#endif
	}

	public void StartPurchase( string annotation, Action Success, Action<string> Failure ) {
		Success();
	}

	Purchase IPurchaser.PurchaseData() {
		return new Purchase() {
			paymentMethod	= "Steam"
		};
	}

    public void PayForPurchase( Purchase activePurchase, RemotePurchaseManager purchaseManager, Action Success, Action<string> Failure ) {
		_activePurchase		= activePurchase;
		_purchaseManager	= purchaseManager;

		RemotePurchaseManager.SteamPurchaseRequest request	= new RemotePurchaseManager.SteamPurchaseRequest() {
			steamId		= SteamUser.GetSteamID().m_SteamID.ToString(),
			language	= SteamApps.GetCurrentGameLanguage(),
		};

		_delegate.canvas.DisplayActivityView();
		purchaseManager.InitSteamPurchase( _activePurchase, request, completion: new GenericCompletion<bool>( ( success, error, status ) => {
			_delegate.canvas.DismissActivityView();
			if( success ) {
				Success?.Invoke();
			} else {
				DisplayPurchaseFailedModal( () => {
					DismissModal();
					PayForPurchase( activePurchase, purchaseManager, Success, Failure );
				});
			}
		}));
	}

	#endregion

#if UNITY_STANDALONE

	void OnGameOverlayActivated( GameOverlayActivated_t Callback ) {
		if( Callback.m_bActive != 0 ) {
			Canvas	localUICanvas	= UICamera.canvas;
			if( localUICanvas == null ) { return; }

			localUICanvas.DisplayActivityView();
		} else {
			Canvas	localUICanvas	= UICamera.canvas;
			if( localUICanvas == null ) { return; }

			localUICanvas.DismissActivityView();
		}
	}

	void OnMicroTxnAuthorizationResponse( MicroTxnAuthorizationResponse_t Callback ) {
		if( Callback.m_bAuthorized == 1 ) {
			ValidatePurchase();
		} else {
			DismissModal();
			Cleanup();
		}
	}

	private void ValidatePurchase() {
		// Validate this purchase with BravoNo
		_delegate.canvas.DisplayActivityView();
		_purchaseManager.Validate( _activePurchase, completion: new GenericCompletion<bool>( ( success, error, status ) => {
			_delegate.canvas.DismissActivityView();
			if( success ) {
				Delegate.PurchaseDidValidate();
				Cleanup();
			} else {
				DisplayPurchaseFailedModal( ValidatePurchase );
			}
		} ) );
	}
#endif

	private void DisplayPurchaseFailedModal( UnityAction RetryAction ) {
		var modal = ModalDisplayer.SceneInstance.DisplayModal( ModalFactory.CreatePurchaseFailedModal() );
		modal.onActionButtonPressed.AddListener( RetryAction );
		modal.onCloseButtonPressed.AddListener( DismissModal );
	}

	private void DismissModal() {
		ModalDisplayer.SceneInstance.DismissModal();
	}

	private void Cleanup() {
		#if UNITY_STANDALONE
		_gameOverlayActivated		= null;
		_microTxnAuthorizationResponse 	= null;
		#endif
	}
}
