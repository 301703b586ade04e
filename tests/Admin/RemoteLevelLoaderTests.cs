using BravoNo;
using NUnit.Framework;
using UnityEngine;

namespace KR2.Tests.Admin
{
	// The developer's RemoteLevelLoader, put on a gameplay scene's object with a level id, logs in with the cached
	// credential and plays that level in the scene.
	public class RemoteLevelLoaderTests : ServerSceneTests
	{
		const string EMAIL = "loader@mail.example", PASSWORD = "password123";

		protected override string FirstScene => "CommunityPlayScene";

		[Test]
		public void LoadLevel_LogsInAndPlaysTheLevel()
		{
			var scene = Object.FindObjectOfType<CommunityPlayScene>();
			// The level is made by a logged-in user, then the session is cut.
			SignUp(EMAIL, "loader", PASSWORD);
			LogIn(EMAIL, PASSWORD);
			var levelManager = AppInitializer.Instance.userManager.gameObject.AddComponent<RemoteLevelManager>();
			var level = Request<Level>(done => levelManager.CreateLevel(LevelFactory.TemplateLevel(8), levelManager, done));
			User.Current = new User();   // the app starts again with the credential cached
			// With no cookie, the loader has to log in again with the cached credential.
			ServerContext.Instance.ClearCookie();

			var loader = scene.gameObject.AddComponent<RemoteLevelLoader>();
			loader.levelId = level.id;
			loader.LoadLevel();
			RunUntil(() => scene.level != null, "the level");

			// The user is back, logged in by the loader alone.
			Assert.AreEqual(EMAIL, User.Current.email);
			Assert.AreEqual(level.id, scene.level.id);
			Assert.AreEqual(level.id, scene.gameplayManager.gameState.level.id);
		}
	}
}
