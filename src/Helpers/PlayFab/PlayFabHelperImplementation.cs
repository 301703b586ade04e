/*
 * Performs a custom-id PlayFab login and reports the outcome through a single two-argument
 * callback, logging success or failure.
 */
using UnityEngine;
using PlayFab;
using PlayFab.ClientModels;
using BravoNo;
using Logger = BravoNo.Logger;

public class PlayFabHelperImplementation : IPlayFabHelperImplementation {

	public void LoginToPlayFab (
		RemoteUserDataManager userDataManager,
		string userId,
		UnityEngine.Events.UnityAction<LoginResult, PlayFabError> Completion
	) {
		// With CreateAccount set to true, the first login for an unknown id creates the account.
		var request = new LoginWithCustomIDRequest {
			CreateAccount = true,
			CustomId = userId,
			TitleId = PlayFabSettings.TitleId
		};
		PlayFabClientAPI.LoginWithCustomID(request, result => {
			Logger.Log(typeof(PlayFabHelper), "<color=green>Logged into PlayFab</color>");
			// Exactly one of result and error is non-null. Completion is called without a null
			// check, so it must be supplied.
			Completion(result, null);
		}, error => {
			Logger.LogError(typeof(PlayFabHelper), "Failed to login to PlayFab: " + error);
			Completion(null, error);
		});
	}

}
