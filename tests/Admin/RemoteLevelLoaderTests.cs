using BravoNo;
using BravoNo.Networking;
using KR2.Stubs;
using NUnit.Framework;
using UnityEngine;

namespace KR2.Tests.Admin
{
	// J41: the developer's RemoteLevelLoader, put on a gameplay scene's object with a level id, logs in with the cached
	// credential and plays that level in the scene.
	public class RemoteLevelLoaderTests : AppSceneTests
	{
		const string EMAIL = "loader@mail.example", PASSWORD = "password123";
		GameServer _server;

		protected override string FirstScene => "CommunityPlayScene";

		public override void SetUpScene()
		{
			_server = new GameServer();
			_server.Start(0);
			base.SetUpScene();
			AppInitializer.Instance.LoadConfig(Env.Type.Test);
			ServerContext.Instance.url = _server.Url;
		}

		public override void TearDownScene()
		{
			base.TearDownScene();
			_server.Stop();
		}

		T Request<T>(System.Action<GenericCompletion<T>> send)
		{
			T result = default;
			bool done = false;
			send((answer, error, status) => { result = answer; done = true; Assert.AreEqual(RequestStatus.Success, status, error?.message); });
			RunUntil(() => done, "the server's answer");
			return result;
		}

		[Test]
		public void LoadLevel_LogsInAndPlaysTheLevel()
		{
			var userManager = AppInitializer.Instance.userManager;
			var scene = Object.FindObjectOfType<CommunityPlayScene>();
			Request<User>(done => userManager.CreateAccount(EMAIL, "loader", PASSWORD, userManager, done));
			_server.ConfirmEmail(EMAIL);
			Request<RemoteUserManager.LoginResponse>(done => userManager.Login(EMAIL, PASSWORD, userManager, done));
			var levelManager = userManager.gameObject.AddComponent<RemoteLevelManager>();
			var level = Request<Level>(done => levelManager.CreateLevel(LevelFactory.TemplateLevel(8), levelManager, done));
			User.Current = new User();   // the app starts again with the credential cached
			ServerContext.Instance.ClearCookie();

			var loader = scene.gameObject.AddComponent<RemoteLevelLoader>();
			loader.levelId = level.id;
			loader.LoadLevel();
			RunUntil(() => scene.level != null, "the level");

			Assert.AreEqual(EMAIL, User.Current.email);
			Assert.AreEqual(level.id, scene.level.id);
			Assert.AreEqual(level.id, scene.gameplayManager.gameState.level.id);
		}
	}
}
