

/*
 * Creates, saves and loads levels for the BuilderScene on the same GameObject. Local files go
 * through LevelFileManager, while the master and landing levels are kept as encrypted resources.
 * Each save first finalizes the scene's level definition. Loading a local file records its path so
 * LoadLastLoadedLevel can reopen it later.
 */
using BravoNo;
using BravoNo.Networking;

using UnityEngine;

public class BuilderLocalLevelManager : MonoBehaviour {
	public const string LandingLevelResourcePath = "Data/landing_level";

	public const string MasterLevelResourcePath = "Data/master_level";

	private static string LastLoadedFilePathFileName {
		get {
			return "last_loaded_level".AsPersistentDataPath();
		}
	}

	private BuilderScene _builderScene;

	public BuilderScene builderScene {
		get {
			if (_builderScene == null) {
				_builderScene = GetComponent<BuilderScene>();
			}
			return _builderScene;
		}
	}

	public void CreateNewLevel() {
		var gridSize = new Coordinate(20, 20);
		// A new level gets a random 24-character id and a 20x20 template definition serialized to
		// JSON.
		var level = new Level {
			id = StringExtensions.RandomAlphaNumericString(24),
			name = "New Level",
			theme = Level.Theme.Forest,
			gridSize = gridSize,
			jsonDefinition = LevelDefinitionFactory.TemplateLevelDefinition(gridSize).ToJSON()
		};
		builderScene.LoadLevel(level);
	}

	public void SaveLevelLocally() {
		builderScene.FinalizeLevelDefinition();
		LevelFileManager.Save(builderScene.level);
	}

	public void LoadLocalLevel(string filePath) {
		var level = LevelFileManager.Load(filePath);
		builderScene.LoadLevel(level);
		// The path is recorded after the level is handed to the scene, and LoadLastLoadedLevel
		// reads it back.
		FileManager.SaveToFile(filePath, LastLoadedFilePathFileName);
	}

	public void LoadLastLoadedLevel() {
		if (FileManager.LoadFile(LastLoadedFilePathFileName, out string lastSavedFilePath)) {
			LoadLocalLevel(lastSavedFilePath);
		}
	}

	public void SaveAsMasterLevel() {
		if (builderScene.level != null) {
			builderScene.FinalizeLevelDefinition();
			FileManager.SaveObjectToEncryptedResource(builderScene.level, MasterLevelResourcePath);
			BravoNo.Logger.Log(typeof(LevelFileManager), "Saved master level.");
		}
	}

	public void LoadMasterLevel() {
		if (FileManager.LoadEncryptedResource(MasterLevelResourcePath, out Level level)) {
			builderScene.LoadLevel(level);
			// The master and landing levels load with scene validation turned off, unlike local
			// files.
			builderScene.validatesLevel = false;
		}
	}

	public void SaveAsLobbyLevel() {
		if (builderScene.level != null) {
			builderScene.FinalizeLevelDefinition();
			FileManager.SaveObjectToEncryptedResource(builderScene.level, LandingLevelResourcePath);
			BravoNo.Logger.Log(typeof(LevelFileManager), "Saved landing level.");
		}
	}

	public void LoadLobbyLevel() {
		if (FileManager.LoadEncryptedResource(LandingLevelResourcePath, out Level level)) {
			builderScene.LoadLevel(level);
			builderScene.validatesLevel = false;
		}
	}
}
