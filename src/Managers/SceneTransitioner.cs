/*
 * Coordinates every scene change through shared static state. A transition blocks UI input, hooks
 * activeSceneChanged, and closes the curtain. Once the curtain is closed, it pauses any
 * GameplayManager, raises OnSceneWillTransition and loads the scene asynchronously. When the new
 * scene becomes active, the handler unhooks itself, snaps a curtain closed, runs the caller's
 * OnLoad, and raises OnSceneDidTransition. It then waits until every ISceneReadyProvider reports
 * ready before opening the curtain.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using BravoNo;
using Logger = BravoNo.Logger;

public static class SceneTransitioner {

	/// <summary>
	/// Holds the OnLoad of the pending transition; a second TransitionToScene call before the load
	/// completes replaces it.
	/// </summary>
	static Action<Scene> _OnLoad;
	/// <summary>
	/// Kept across loads so that InstantiateTransitionScreen can reuse the screen while it still
	/// exists.
	/// </summary>
	static TransitionScreen _transitionScreen;

	public static void TransitionToMasterLevelScene (bool hidePullout = true, Action<Scene> OnLoad = null) {
		TransitionToScene("MasterLevelScene", (scene) => {
			if (hidePullout) {
				PulloutMenuScene pulloutMenuScene = GameObject.FindObjectOfType<PulloutMenuScene>();
				// Expects the loaded scene to contain a PulloutMenuScene.
				pulloutMenuScene.DismissPulloutMenu();
			}
			OnLoad?.Invoke(scene);
		});
	}

	public static void TransitionToCampaignGameplayScene (
		RemoteLevelManager.PlayLevelResponse quickplayResponse,
		UnityEngine.Events.UnityAction<CampaignPlayScene> Completion = null
	) {
		TransitionToScene("CampaignPlayScene", (_) => {
			// The as cast gives null if the scene's GameplayScene is not a CampaignPlayScene.
			CampaignPlayScene campaignPlayScene = GameObject.FindObjectOfType<GameplayScene>() as CampaignPlayScene;
			campaignPlayScene.LoadLevel(quickplayResponse.level, quickplayResponse.userLevelData);
			if (Completion != null) {
				Completion.Invoke(campaignPlayScene);
			}
		});
	}

	public static void TransitionToCommunityGameplayScene (RemoteLevelManager.PlayLevelResponse quickplayResponse) {
		TransitionToScene("CommunityPlayScene", (_) => {
			GameplayScene gameplayScene = GameObject.FindObjectOfType<GameplayScene>();
			gameplayScene.LoadLevel(quickplayResponse.level, quickplayResponse.userLevelData);
		});
	}

	public static void TransitionToSpectateScene () {
		TransitionToScene("SpectateScene");
	}

	public static void TransitionToBuilderScene (Level level) {
		TransitionToScene("BuilderScene", (_) => {
			BuilderScene builderScene = GameObject.FindObjectOfType<BuilderScene>();
			builderScene.LoadLevel(level);
			ReplaceMenuButtonWithCampaignManagerButtonIfNeeded(level);
		});
	}

	public static void TransitionToValidationScene (Level level) {
		TransitionToScene("ValidationScene", (_) => {
			GameplayScene gameplayScene = GameObject.FindObjectOfType<GameplayScene>();
			gameplayScene.LoadLevel(level);
			ReplaceMenuButtonWithCampaignManagerButtonIfNeeded(level);
		});
	}

	static void ReplaceMenuButtonWithCampaignManagerButtonIfNeeded (Level level) {
		// Only admins working on a campaign level get the campaign manager button in place of the
		// menu button.
		if (level.isCampaign && User.Current.isAdmin) {
			PulloutSceneNavBar navBar = GameObject.FindObjectOfType<PulloutSceneNavBar>();
			GameObject oldMenuButton = navBar.transform.Find("MenuButton").gameObject;
			GameObject newMenuButton = GameObject.Instantiate(
				Resources.Load<GameObject>("Prefabs/Admin/CampaignManager/CampaignManagerButton"),
				navBar.transform
			);
			newMenuButton.transform.localPosition = oldMenuButton.transform.localPosition;
			// Destroy is deferred to the end of the frame, after the new button has taken the old
			// one's position.
			GameObject.Destroy(oldMenuButton);
		}
	}

	#region App Live Cyles

	/// <summary>
	/// Both events start with empty handlers, so they can be raised without a null check.
	/// </summary>
	public static event SceneTransitionerWillLoadEvent OnSceneWillTransition = (toSceneName) => { };
	public static event SceneTransitionerLoadEvent OnSceneDidTransition = (oldScene, newScene) => { };

	public delegate void SceneTransitionerLoadEvent (Scene oldScene, Scene newScene);
	public delegate void SceneTransitionerWillLoadEvent (string toSceneName);

	#endregion

	#region Local Methods

	public static void TransitionToScene (string sceneName, Action<Scene> OnLoad = null) {
		Logger.Log(typeof(SceneTransitioner), "Transitioning from " + SceneManager.GetActiveScene().name + " to " + sceneName);
		_OnLoad = OnLoad;

		// Blocks UI input before the curtain starts closing.
		UICamera.DisplayActivityView();

		// Subscribed for each transition and removed in OnSceneChanged, so the handler runs once,
		// for the next active scene change.
		SceneManager.activeSceneChanged += OnSceneChanged;

		_transitionScreen = InstantiateTransitionScreen();

		// Closing is deferred to the end of the frame, and the scene load starts only after the
		// curtain has fully closed.
		_transitionScreen.OnEndOfFrame(() => {
			_transitionScreen.AnimateClosed(duration: 12, () => {
				Logger.Log(typeof(SceneTransitioner), "Loading scene " + sceneName);
				GameplayManager gameplayManager = GameObject.FindObjectOfType<GameplayManager>();
				gameplayManager?.Pause();
				OnSceneWillTransition(sceneName);
				// The default single mode replaces the loaded scenes, and activeSceneChanged fires
				// when the new scene becomes active.
				SceneManager.LoadSceneAsync(sceneName);
			});
		});
	}

	static TransitionScreen InstantiateTransitionScreen () {
		Transform canvasParent = UICamera.canvas.transform;
		// Unity's null check treats a destroyed screen as null, so a screen destroyed along with
		// the old scene is replaced by a fresh instance.
		if (_transitionScreen != null) {
			_transitionScreen.transform.SetParent(canvasParent);
			return _transitionScreen;
		}

		GameObject prefab = Resources.Load<GameObject>("Prefabs/TransitionScreen");
		GameObject transitionScreen = GameObject.Instantiate(prefab, Vector2.zero, Quaternion.identity, canvasParent);
		return transitionScreen.GetComponent<TransitionScreen>();
	}

	static void OnSceneChanged (Scene oldScene, Scene newScene) {
		Logger.Log(typeof(SceneTransitioner), newScene.name + " loaded");

		SceneManager.activeSceneChanged -= OnSceneChanged;

		System.GC.Collect();
		_transitionScreen = InstantiateTransitionScreen();
		// Snaps the curtain closed so the new scene stays hidden until it is ready.
		_transitionScreen.AnimateClosed(duration: 0);
		// OnLoad runs before the OnSceneDidTransition listeners; for example, the level is loaded
		// into the gameplay scene before AudioHelper reads it to choose music.
		_OnLoad?.Invoke(newScene);
		_OnLoad = null;
		OnSceneDidTransition(oldScene, newScene);

		// The coroutine runs on the screen, so it stops if that screen is destroyed.
		_transitionScreen.StartCoroutine(WaitForSceneReadyRoutine(() => {
			Logger.Log(typeof(SceneTransitioner), newScene.name + " ready");
			_transitionScreen.OnEndOfFrame(() => {
				_transitionScreen.AnimateOpen(duration: 12);
			});
		}));
	}

	static IEnumerator WaitForSceneReadyRoutine (Action OnReady) {
		// Providers are gathered once, when the routine starts, so objects created later are not
		// waited on.
		IEnumerable<ISceneReadyProvider> sceneReadyProviders = GameObject.FindObjectsOfType<MonoBehaviour>().OfType<ISceneReadyProvider>();
		if (!sceneReadyProviders.Any()) {
			OnReady?.Invoke();
			yield break;
		}

		bool allReady = false;
		while (!allReady) {
			allReady = true;
			foreach (ISceneReadyProvider element in sceneReadyProviders) {
				if (!element.IsSceneReady()) {
					allReady = false;
					break;
				}
			}
			// Readiness is checked once per frame, so a provider that never reports ready keeps
			// the curtain closed.
			yield return null;
		}

		OnReady?.Invoke();
	}

	#endregion
}
