using System.IO;
using BravoNo;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.UI;

namespace KR2.Tests.Admin
{
	// The developer's local level files: a level built in the BuilderScene is saved in the data folder and loaded
	// back into it with the scene's developer buttons (the BuilderScene's BuilderLocalLevelManager).
	public class LocalLevelTests : BuilderSceneTests
	{
		[Test]
		public void LevelSavedLocally_LoadsBack()
		{
			LevelFileManager.basePath = "levels".AsPersistentDataPath();   // set once per process: this app's data folder
			Place("gold", new Coordinate(4, 4));
			Click("SaveLevelLocallyButton");
			string savedJson = builderScene.level.jsonDefinition;
			// A level's file is named by its id in the base folder.
			string path = LevelFileManager.basePath + "/" + level.id;
			Assert.IsTrue(File.Exists(path));

			Click("NewLevelButton");
			Frames(2);
			// The builder must move to another level, or the load back would prove nothing.
			Assert.AreNotEqual(level.id, builderScene.level.id, "another level is open");
			// Setting the field's text loads the file at that path.
			GameObject.Find("LocalLevelPathField").GetComponent<InputField>().text = path;
			Frames(2);

			Assert.AreEqual(level.id, builderScene.level.id);
			Assert.AreEqual(savedJson, builderScene.level.jsonDefinition);
			Assert.IsNotNull(ObjectAt(new Coordinate(4, 4), "gold"), "the gold is back in the builder");
			// The path is remembered in "last_loaded_level" in the data folder.
			Assert.IsTrue(FileManager.LoadFile("last_loaded_level".AsPersistentDataPath(), out string lastLoaded));
			Assert.AreEqual(path, lastLoaded);
		}
	}
}
