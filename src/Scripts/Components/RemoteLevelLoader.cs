/*
 * Fetches a remote level by levelId and hands it to the GameplayScene on the same object.
 * LoadLevel makes sure a RemoteUserManager exists. When the current user is unconfirmed, it logs
 * in with the cached credential first, and then it requests the level. A successful response is
 * loaded into the scene. A failure shows the error message for 3 seconds in the scene's
 * notification panel.
 */
using UnityEngine;

[RequireComponent(typeof(RemoteLevelManager))]
public class RemoteLevelLoader : MonoBehaviour {

	public string levelId;

	private GameplayScene       _gameplayScene;
	private RemoteLevelManager  _levelManager;
	private RemoteUserManager   _userManager;

	public GameplayScene gameplayScene {
		get {
			if(_gameplayScene == null) _gameplayScene = GetComponent<GameplayScene>();
			return _gameplayScene;
		}
	}

	public RemoteLevelManager levelManager {
		get { 
			if(_levelManager == null) _levelManager = GetComponent<RemoteLevelManager>();
			return _levelManager;
		}
	}

	public RemoteUserManager userManager {
		get {
			if(_userManager == null) _userManager = GetComponent<RemoteUserManager>();
			return _userManager;
		}
	}

	public void LoadLevel() {
		// The property returns null when no component is attached, so one is added here and cached
		// for later calls.
		if(userManager == null) _userManager = gameObject.AddComponent<RemoteUserManager>();

		if(User.Current.IsConfirmed) {
			PlayLevel();
		} else {
			var credential = RemoteUserManager.cachedCredential;
			userManager.Login(credential.email, credential.password, this, OnLoginComplete);
		}
	}
	// MARK: - Private

	private void OnLoginComplete(RemoteUserManager.LoginResponse loginResponse, RemoteObjectManager.Error error, BravoNo.Networking.RequestStatus status) {
		PlayLevel();
	}

	private void PlayLevel() {
		levelManager.PlayLevel(levelId, this, (response, error, status) => {
			if(response != null) {
				gameplayScene.LoadLevel(response.level, response.userLevelData, null);
			}
			else { 
				gameplayScene.notificationPanel.DisplayError(error.message, 3.0f);
			}
		});
	}
}
