using System.IO;
using BravoNo;
using BravoNo.Networking;
using BravoNo.UI;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace KR2.Tests
{
	// The build's first scene: AppInitializer sets the app up, the splash shows the Steam-unavailable modal (no
	// Steam client here) and closing it goes on to MasterLevelScene.
	public class StartTests : AppSceneTests
	{
		[Test]
		public void AppInitializer_LoadsTestConfig_AndCreatesAppFiles()
		{
			var app = AppInitializer.Instance;
			Assert.IsNotNull(app);
			Assert.AreEqual(Env.Type.Test, app.environment);
			// Expected values come from the same resource the Test environment loads.
			var testConfig = Resources.Load<TextAsset>("Config/test").text.FromJSON<Config>();
			Assert.AreEqual(testConfig.appServerURL, app.config.appServerURL);
			app.LoadConfig(app.environment);   // as at its start (the tests then point it at no server or their own)
			Assert.AreEqual(testConfig.appServerURL, ServerContext.Instance.url);
			// Both files are written into this test's empty data folder when the app starts.
			Assert.IsTrue(File.Exists(Path.Combine(dataPath, "app_info")));
			Assert.IsTrue(File.Exists(Path.Combine(dataPath, "device")));
			Assert.AreEqual(Application.version, app.appInfo.appVersion);
			Assert.IsFalse(string.IsNullOrEmpty(app.userDevice.token));
			// The device token is generated at start and handed to ServerContext.
			Assert.AreEqual(app.userDevice.token, ServerContext.Instance.deviceToken);
			Assert.IsNotNull(app.GetComponent<RemoteUserManager>());
		}

		[Test]
		public void AppInitializer_KeepsTheFirstInstance()
		{
			var first = AppInitializer.Instance;
			SceneManager.LoadScene("SplashScene");
			Frames(2);
			new GameObject("AppInitializer").AddComponent<AppInitializer>();   // a scene's own copy
			// One frame lets the duplicate find the first instance and remove itself, leaving one
			// AppInitializer.
			Frames(1);
			Assert.AreSame(first, AppInitializer.Instance);
			Assert.AreEqual(1, Object.FindObjectsOfType<AppInitializer>().Length);
		}

		[Test]
		public void Splash_ShowsSteamUnavailableModal_ClosingItTransitionsToMasterLevelScene()
		{
			var modalDisplayer = ModalDisplayer.SceneInstance;
			// The splash shows the modal while SetUp runs its frames.
			Assert.IsTrue(modalDisplayer.IsDisplayingModal);
			Assert.AreEqual("SteamUnavailableModal", modalDisplayer.displayedModal.name);

			Click(modalDisplayer.displayedModal.closeButton.gameObject);
			RunUntil(() => SceneManager.GetActiveScene().name == "MasterLevelScene", "MasterLevelScene");
			Assert.IsNotNull(Object.FindObjectOfType<MasterLevelScene>());
			Assert.IsNotNull(GameObject.Find(TransitionScreen.DEFAULT_NAME), "the transition screen covers the load");
		}
	}
}
