using System;
using BravoNo;
using BravoNo.UI;
using Steamworks;
using UnityEngine;

public class SteamUnavailableModal : MonoBehaviour, IModalDelegate {
	void Start() {
		GetComponentInChildren<Modal>().Delegate = this;
	}

	void IModalDelegate.ActionButtonPressed( Modal modal ) {
		try {
			// When Steam has to relaunch the game, quit so the Steam-launched copy takes over.
			if( SteamAPI.RestartAppIfNecessary( new AppId_t( 0 ) ) ) {
				Application.Quit();
			}
		}
		catch( System.DllNotFoundException e ) { // We catch this exception here, as it will be the first occurrence of it.
       		// The game also quits when the Steam library cannot be loaded.
       		this.LogError( "Could not load [lib]steam_api.dll/so/dylib. It's likely not in the correct location. Refer to the README for more details.\n" + e );
       		Application.Quit();
		}
	}

	void IModalDelegate.CloseButtonPressed( Modal modal ) { }
}
