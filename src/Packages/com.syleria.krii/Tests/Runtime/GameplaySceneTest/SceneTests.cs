/*
 * Base fixture for scene tests. Subclasses must supply the scene name, and before each test the
 * scene is either reused or loaded. OnSceneLoaded is the hook that subclasses extend to grab scene
 * objects once the scene is active.
 */
using System;
using KR2;
using NUnit.Framework;
using BravoNo;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace KR2.Tests {
[Category("Default")]
public class SceneTests {
  private AssetBundle _assetBundle;

  protected virtual string sceneName {
    get => throw new Exception("Define a scene name");
  }
  protected virtual float timeScale => 1;
  protected virtual bool reloadSceneBetweenTests => false;

  [OneTimeSetUp]
  public void SetUp() {
    Debug.Log("<color=yellow>SceneTest.SetUp</color>");
    _assetBundle = AssetBundle.LoadFromFile("Assets/AssetBundles/test_scenes");
    Time.timeScale = timeScale;
  }

  [SetUp]
  public virtual void BeforeEach() {
    var scene = SceneManager.GetSceneByName(sceneName);
    if (scene.isLoaded && !reloadSceneBetweenTests) {
      SceneManager.SetActiveScene(scene);
      OnSceneLoaded(scene, scene);
    } else {
      // The handler is subscribed before LoadScene because the load only finishes in a later
      // frame. OnSceneLoaded removes the handler, so it fires once per load.
      SceneManager.activeSceneChanged += OnSceneLoaded;
      try {
        SceneManager.LoadScene(sceneName);
      } catch {
        _assetBundle.LoadAsset(sceneName, typeof(Scene));
      }
    }
  }

  protected virtual void OnSceneLoaded(Scene oldScene, Scene newScene) {
    Debug.Log($"<color=yellow>Loaded scene {newScene.name}</color>");
    SceneManager.activeSceneChanged -= OnSceneLoaded;
    AppInitializer.Instance.LoadConfig(Env.Type.Test);
  }

  [OneTimeTearDown]
  public void TearDown() {
    Debug.Log("<color=yellow>SceneTest.TearDown</color>");
    // Activating a fresh empty scene first lets the tested scene be unloaded, since Unity will not
    // unload the only loaded scene.
    SceneManager.SetActiveScene(SceneManager.CreateScene("TemporaryScene"));
    SceneManager.UnloadSceneAsync(sceneName);
    _assetBundle.Unload(true);
    Time.timeScale = 1;
  }

  protected void PressButton(string buttonName, GameObject ancestor = null) {
    // Throws a NullReferenceException if no object by that name is found. GetComponentInChildren
    // below also checks the found object itself.
    Transform transform = ancestor == null
        ? GameObject.Find(buttonName).transform
        : ancestor.transform.FindRecursive(buttonName);
    var button = transform.GetComponentInChildren<Button>();
    button.onClick.Invoke();
  }
}
}
