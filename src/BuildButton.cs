

/*
 * Opens the builder scene for the level of the GameplayScene found at Start.
 */
using BravoNo;
using BravoNo.Networking;


using UnityEngine;

public class BuildButton : MonoBehaviour {
	private GameplayScene _gameplayScene;

	#region Lifecycle Methods

	private void Start() {
		this._gameplayScene = FindObjectOfType<GameplayScene>();
	}

	#endregion Lifecycle Methods

	#region Event Callbacks

	public void BeginBuildMode() {
		SceneTransitioner.TransitionToBuilderScene(this._gameplayScene.level);
	}

	#endregion Event Callbacks
}
