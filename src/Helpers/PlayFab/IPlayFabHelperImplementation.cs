/*
 * Logs a user into PlayFab and reports the login result or the error through a callback.
 */
using PlayFab;
using PlayFab.ClientModels;

public interface IPlayFabHelperImplementation {

	void LoginToPlayFab (
		RemoteUserDataManager userDataManager,
		string userId,
		UnityEngine.Events.UnityAction<LoginResult, PlayFabError> Completion
	);

}
