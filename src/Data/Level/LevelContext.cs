/*
 * A lazily created, process-wide holder for the current level and for whether that level is being
 * built.
 */
using UnityEngine;

public class LevelContext {

	static LevelContext _Instance;

	public static LevelContext Instance {
		get {
			if (_Instance == null) {
				_Instance = new LevelContext();
			}
			return _Instance;
		}
	}

	public static void Update (Level level, bool isBuildMode = false) {
		Instance._level = level;
		// Leaving out isBuildMode resets it to false.
		Instance._isBuildMode = isBuildMode;
	}

	private Level _level;
	public Level level {
		get {
			return _level;
		}
	}

	private bool _isBuildMode;
	public bool isBuildMode {
		get {
			return _isBuildMode;
		}
	}

	public static bool IsLevel (Level level) {
		// Levels are compared by id, so a different Level object with the same id counts as a
		// match; the result is false when either side is null.
		return level != null && Instance.level != null && Instance.level.id == level.id;
	}

}
