using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using BravoNo;
using BravoNo.Networking;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace KR2.Tests
{
	// A fresh app per test: an empty data folder, the Test environment, and the scene's root objects built as
	// host/ builds them (on Engine.sceneLoading, for the first scene and each scene the game loads by name).
	public abstract class AppSceneTests
	{
		protected string dataPath;

		protected virtual string FirstScene => "SplashScene";

		[SetUp]
		public virtual void SetUpScene()
		{
			Engine.Reset();
			dataPath = Path.Combine(Path.GetTempPath(), "KR2Tests", Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dataPath);
			Engine.persistentDataPath = dataPath;
			// What a new app process starts with: no listeners left by an earlier test's app, nobody logged in.
			RemoteUserManager.OnLogin.RemoveAllListeners();
			RemoteUserManager.OnLogout.RemoveAllListeners();
			User.Current = new User();
			ServerContext.Instance.ClearCookie();
			Program.environment = Env.Type.Test;
			Engine.sceneLoading -= BuildScene;   // in case an earlier SetUp failed before its TearDown
			Engine.sceneLoading += BuildScene;
			SceneManager.LoadScene(FirstScene);
			Frames(2);
		}

		[TearDown]
		public virtual void TearDownScene()
		{
			Engine.sceneLoading -= BuildScene;
			Engine.Reset();
			Directory.Delete(dataPath, true);
		}

		static void BuildScene(Scene scene) => TestServer.BuildScene(scene);

		protected static void Frames(int count)
		{
			for (int i = 0; i < count; i++)
				Engine.Frame();
		}

		// Runs frames until the condition holds (HTTP answers arrive on their own time) or fails after the timeout.
		protected static void RunUntil(Func<bool> condition, string what, double seconds = 10)
		{
			var clock = Stopwatch.StartNew();
			while (!condition())
			{
				if (clock.Elapsed.TotalSeconds > seconds)
					Assert.Fail("Timed out waiting for " + what);
				Engine.Frame();
				Thread.Sleep(1);
			}
		}

		protected static void Click(GameObject target)
		{
			Assert.IsNotNull(target, "nothing to click");
			ExecuteEvents.Execute(target, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
		}

		protected static void Click(string objectName) => Click(GameObject.Find(objectName));
	}
}
