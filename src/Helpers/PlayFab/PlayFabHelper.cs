/*
 * Logs the user into PlayFab through a swappable implementation and keeps the stored PlayFab id in
 * step with the id returned. It also formats catalog version strings for each environment.
 */
using UnityEngine;
using BravoNo;
using PlayFab;
using PlayFab.ClientModels;
using PlayFab.GroupsModels;
using PlayFab.AuthenticationModels;

public static class PlayFabHelper {

	/// <summary>
	/// Assigning another implementation here redirects every LoginToPlayFab call.
	/// </summary>
	public static IPlayFabHelperImplementation implementation = new PlayFabHelperImplementation();

	public static void LoginToPlayFab (
		RemoteUserDataManager userDataManager,
		string userId,
		UnityEngine.Events.UnityAction<PlayFabError> Completion
	) {
		implementation.LoginToPlayFab(userDataManager, userId, (result, error) => {
			if (error == null) {
				// A matching id needs no write; a new id is saved before Completion runs.
				if (User.Current.userData.playFabId == result.PlayFabId) {
					Completion?.Invoke(null);
				} else {
					UpdateUserData(userDataManager, result.PlayFabId, Completion);
				}
			} else {
				Completion?.Invoke(error);
			}
		});
	}

	static void UpdateUserData (
		RemoteUserDataManager userDataManager,
		string playFabId,
		UnityEngine.Events.UnityAction<PlayFabError> Completion
	) {
		User.Current.userData.playFabId = playFabId;
		userDataManager.UpdateUserData(
			propertyName: "playFabId",
			Completion: (success, error, status) => {
				// The outcome of the remote update is not passed on; Completion always gets null
				// here.
				Completion?.Invoke(null);
			}
		);
	}

	public static string ToPlayFabCatalogVersion (this int self) {
		// Catalog 3 becomes the environment's name followed by ".3".
		return Env.EnvironmentName(AppInitializer.Instance.environment) + "." + self;
	}

}
