using System.Collections.Generic;
using System.Linq;
using BravoNo;
using UnityEngine;

/// <summary>
/// The hub of the level builder. It holds the level being edited, its definition and the environment that shows it,
/// the undo manager (kept across the BuilderScene and the ValidationScene), the entity placer, the editors (its
/// sibling components), the entity limits and required entities, and it draws the highlights and the positional
/// movement lines over the level.
/// </summary>
[RequireComponent(typeof(EntityMover), typeof(TilesMover), typeof(TileEditor))]
[RequireComponent(typeof(LinkedObjectsEditor), typeof(PositionalMovementEditor))]
public class BuilderManager : MonoBehaviour, IEntityPlacerDelegate
{
	const string CARD_SPRITE_PATH = "Sprites/Builder/Cards/";
	const string ENVIRONMENT_PREFAB_PATH = "Prefabs/Builder/LevelEnvironment";
	const string ENTITY_FACTORY_PREFAB_PATH = "Prefabs/LevelEntityFactory";

	/// <summary>
	/// Static, so one undo manager and its history outlive any single BuilderManager until
	/// DestroyUndoManager is called.
	/// </summary>
	static UndoManager _UndoManager;

	public GameObject undoManagerPrefab;
	public EntityLimit[] entityLimits;
	public LevelEntity[] requiredEntities;
	public EntityGroup[] familyGroups;
	public Color dimColor = new Color(0.35f, 0.35f, 0.35f);

	public Level level { get; private set; }
	public LevelDefinition levelDefinition { get; private set; }
	/// <summary>
	/// Filled in Awake; a later limit for the same name overwrites an earlier one.
	/// </summary>
	public Dictionary<string, int> entityLimitByName { get; } = new Dictionary<string, int>();
	public HashSet<string> requiredEntityNames { get; } = new HashSet<string>();
	public BuilderControls builderControls { get; } = new BuilderControls();

	UndoManager _undoManager;
	LevelEnvironment _environment;
	EntityPlacer _entityPlacer;
	EntityMover _entityMover;
	TilesMover _tilesMover;
	TileEditor _tileEditor;
	LinkedObjectsEditor _linkedObjectsEditor;
	PositionalMovementEditor _positionalMovementEditor;
	MainToolbox _mainToolbox;
	MoveAndEditInputListener _moveAndEditInputListener;
	Dictionary<LevelEntity, PositionalMovementDottedLine> _lineByEntity = new Dictionary<LevelEntity, PositionalMovementDottedLine>();

	#region Accessors

	// Kept once found: a scene that ends the session (DestroyUndoManager) still unsubscribes from it as it unloads.
	public UndoManager undoManager => _undoManager ?? (_undoManager = CreateUndoManagerIfNeeded(undoManagerPrefab));
	public EntityPlacer entityPlacer => _entityPlacer ?? (_entityPlacer = new EntityPlacer(this));
	public EntityMover entityMover => _entityMover != null ? _entityMover : (_entityMover = GetComponent<EntityMover>());
	public TilesMover tilesMover => _tilesMover != null ? _tilesMover : (_tilesMover = GetComponent<TilesMover>());
	public TileEditor tileEditor => _tileEditor != null ? _tileEditor : (_tileEditor = GetComponent<TileEditor>());
	public LinkedObjectsEditor linkedObjectsEditor => _linkedObjectsEditor != null ? _linkedObjectsEditor : (_linkedObjectsEditor = GetComponent<LinkedObjectsEditor>());
	public PositionalMovementEditor positionalMovementEditor => _positionalMovementEditor != null ? _positionalMovementEditor : (_positionalMovementEditor = GetComponent<PositionalMovementEditor>());
	public MainToolbox mainToolbox => _mainToolbox != null ? _mainToolbox : (_mainToolbox = FindObjectOfType<MainToolbox>());
	public MoveAndEditInputListener moveAndEditInputListener => _moveAndEditInputListener != null ? _moveAndEditInputListener : (_moveAndEditInputListener = FindObjectOfType<MoveAndEditInputListener>());

	public LevelEnvironment environment
	{
		get
		{
			if (_environment == null)
			{
				_environment = FindObjectOfType<LevelEnvironment>();
			}
			return _environment;
		}
	}

	BuilderManager IEntityPlacerDelegate.builderManager => this;

	#endregion

	#region Lifecycle

	void Awake()
	{
		foreach (var entityLimit in entityLimits)
		{
			entityLimitByName[entityLimit.entity.entityName] = entityLimit.limit;
		}
		requiredEntityNames.UnionWith(requiredEntities.Select(entity => entity.entityName));

		// A scene built in code brings up what the scene asset holds: the entity factory and the level environment.
		InstantiateIfMissing<LevelEntityFactory>(ENTITY_FACTORY_PREFAB_PATH, null);
		// A newly created environment is parented to this object; an existing one stays where it
		// is.
		_environment = InstantiateIfMissing<LevelEnvironment>(ENVIRONMENT_PREFAB_PATH, transform);
		undoManager.onUpdate += OnUndoManagerUpdate;
	}

	static T InstantiateIfMissing<T>(string prefabPath, Transform parent) where T : Component
	{
		var existing = FindObjectOfType<T>();
		// An existing instance is reused, so a scene that already has the object never gets a
		// second copy.
		return existing != null ? existing : Instantiate(Resources.Load<GameObject>(prefabPath), parent).GetComponent<T>();
	}

	void OnDestroy()
	{
		undoManager.onUpdate -= OnUndoManagerUpdate;
		// The camera position is saved so that CreateEnvironment can reopen the builder at it.
		if (Camera.main != null)
		{
			BuilderContext.Instance.lastBuilderCameraPosition = Camera.main.transform.position;
		}
	}

	#endregion

	#region Undo manager

	// The undo manager of a building session; a new one starts a new BuilderContext.
	public static UndoManager CreateUndoManagerIfNeeded(GameObject undoManagerPrefab)
	{
		if (_UndoManager == null)
		{
			// Without a prefab, a bare object is created and an UndoManager is added to it below.
			var undoManagerObject = undoManagerPrefab != null ? Instantiate(undoManagerPrefab) : new GameObject();
			undoManagerObject.name = UndoManager.UNDO_MANAGER_NAME;
			_UndoManager = undoManagerObject.GetComponent<UndoManager>() != null ? undoManagerObject.GetComponent<UndoManager>() : undoManagerObject.AddComponent<UndoManager>();
			_UndoManager.context = BuilderContext.ResetInstance();
		}
		return _UndoManager;
	}

	// Ends the building session: its undo history goes.
	public static void DestroyUndoManager()
	{
		if (_UndoManager != null)
		{
			Destroy(_UndoManager.gameObject);
		}
		// Cleared in every case, so the next CreateUndoManagerIfNeeded starts a new session.
		_UndoManager = null;
	}

	void OnUndoManagerUpdate(UndoManager undoManager, UndoableOperation operation)
	{
		// Undo updates that arrive before any level is loaded draw nothing.
		if (levelDefinition != null)
		{
			UpdatePositionalMovementLines();
		}
	}

	#endregion

	#region Level

	// Shows the level in the environment and makes its definition the one being edited.
	public void CreateEnvironment(Level level)
	{
		this.level = level;
		LevelEntityFactory.Instance.theme = level.Theme_;
		var gameState = new GameState(level, null, null);
		levelDefinition = gameState.levelDefinition;
		// Each call adds the listener to the new definition; a previous definition keeps its own
		// listener.
		levelDefinition.onTileObjectLinkUpdated.AddListener(OnTileObjectLinkUpdated);

		environment.syncedUpdatesEnabled = false;
		environment.gameState = gameState;
		// Entities of any previous level are removed before the new definition's entities are
		// added.
		environment.RemoveAllEntities();
		environment.AddLevelEntities(levelDefinition);
		environment.tilesetSystem.UpdateAllTilesetComponents();
		var background = FindObjectOfType<Background>();
		if (background != null)
		{
			background.SetGridSize(level.gridSize);
		}

		entityPlacer.UpdateEntityCounts();
		UpdatePositionalMovementLines();
		// The saved-definition hash is set only once per context, so a return to the builder still
		// compares against the last saved state.
		if (BuilderContext.Instance.lastSaveDefinitionHashCode == null)
		{
			BuilderContext.Instance.UpdateLevelDefinitionHash(levelDefinition);
		}
		// Returns to the last saved camera position if there is one, otherwise to the centre of
		// the level.
		MoveCameraTo(BuilderContext.Instance.lastBuilderCameraPosition ?? environment.CenterForCoordinate(levelDefinition.MidCoordinate()));
	}

	public void EndEditing()
	{
		// Only the editors listed here are ended, and each only while it is editing.
		foreach (IBuilderEditor editor in new IBuilderEditor[] { positionalMovementEditor, linkedObjectsEditor, tileEditor, tilesMover })
		{
			if (editor.IsEditing)
			{
				editor.EndEditing();
			}
		}
	}

	public void MoveCameraTo(Vector2 position)
	{
		var camera = Camera.main;
		if (camera != null)
		{
			// Keeps the camera's z so its depth does not change.
			camera.transform.position = new Vector3(position.x, position.y, camera.transform.position.z);
		}
	}

	public void OnTileObjectLinkUpdated(TileObject tileObject)
	{
		UpdatePositionalMovementLine(environment.EntityWithObjectId(tileObject.id), null);
	}

	#endregion

	#region Toolbox

	public static Sprite CardSprite(string entityName)
	{
		return Resources.Load<Sprite>(CARD_SPRITE_PATH + entityName);
	}

	// The family (same entity in other colours or kinds) the entity belongs to, or null.
	public EntityGroup FamilyGroup(string entityName)
	{
		return familyGroups.FirstOrDefault(group => group.entityNames.Contains(entityName));
	}

	#endregion

	#region Highlights

	void SetColor(IEnumerable<string> tileObjectIds, Color color)
	{
		foreach (var entity in environment.EntitiesWithObjectIds(tileObjectIds))
		{
			entity.SetColor(color);
		}
	}

	IEnumerable<string> AllTileObjectIds() => levelDefinition.TileObjectEnumerator().Select(tileObject => tileObject.id);

	public void DimTiles()
	{
		SetColor(AllTileObjectIds(), dimColor);
	}

	public void HighlightTiles()
	{
		SetColor(AllTileObjectIds(), Color.white);
	}

	public void HighlightTile(Tile tile)
	{
		SetColor(tile.objects.Select(tileObject => tileObject.id), Color.white);
	}

	public void DimCoordinatesExcept(Coordinate coordinate)
	{
		DimCoordinatesExcept(new[] { coordinate });
	}

	public void DimCoordinatesExcept(IEnumerable<Coordinate> coordinates)
	{
		var highlighted = new HashSet<Coordinate>(coordinates);
		foreach (var tileObject in levelDefinition.TileObjectEnumerator())
		{
			// Colours go per tile object: white at the given coordinates and dim everywhere else.
			SetColor(new[] { tileObject.id }, highlighted.Contains(tileObject.startCoordinate) ? Color.white : dimColor);
		}
	}

	public void HighlightTileObjectIds(string[] tileObjectIds, bool highlighted)
	{
		SetColor(tileObjectIds, highlighted ? Color.white : dimColor);
	}

	public void ColorTileObjectIds(List<string> tileObjectIds, Color color)
	{
		SetColor(tileObjectIds, color);
	}

	public void AlphaTileObjectId(string tileObjectId, float alpha)
	{
		var entity = environment.EntityWithObjectId(tileObjectId);
		if (entity != null)
		{
			// The cast requires the entity to be IColorable. Only the alpha changes; the RGB stays
			// as it is.
			var color = ((IColorable)entity).CurrentColor();
			entity.SetColor(new Color(color.r, color.g, color.b, alpha));
		}
	}

	#endregion

	#region Positional movement lines

	// Draws the path of the entity's positional movement (the one given, else the level's), or none.
	public void UpdatePositionalMovementLine(LevelEntity entity, PositionalMovement positionalMovement)
	{
		if (entity == null)
		{
			return;
		}
		// A movement passed in takes precedence, and null falls back to the level definition's
		// movement.
		var movement = positionalMovement ?? levelDefinition.PositionalMovement(entity.tileObject);
		// An invalid movement also removes any line drawn earlier.
		if (!movement.IsValid())
		{
			RemovePositionalMovementLine(entity);
			return;
		}
		PositionalMovementDottedLine line;
		// Each entity gets one line object, created the first time it is needed and parented to
		// this object.
		if (!_lineByEntity.TryGetValue(entity, out line))
		{
			var lineObject = new GameObject("PositionalMovementLine");
			lineObject.transform.SetParent(transform, false);
			lineObject.AddComponent<LineRenderer>();
			line = _lineByEntity[entity] = lineObject.AddComponent<PositionalMovementDottedLine>();
		}
		line.UpdateLine(entity, movement);
	}

	void RemovePositionalMovementLine(LevelEntity entity)
	{
		PositionalMovementDottedLine line;
		if (_lineByEntity.TryGetValue(entity, out line))
		{
			Destroy(line.gameObject);
			_lineByEntity.Remove(entity);
		}
	}

	// Redraws every line: those of the entities in the level, and none of the entities that left it.
	void UpdatePositionalMovementLines()
	{
		// Loops over a copy because RemovePositionalMovementLine changes the dictionary.
		foreach (var entity in _lineByEntity.Keys.ToList())
		{
			// Stale entries are destroyed or inactive entities, or ones replaced by another entity
			// with the same tile object id.
			if (entity == null || !entity.gameObject.activeInHierarchy || environment.EntityWithObjectId(entity.tileObject.id) != entity)
			{
				RemovePositionalMovementLine(entity);
			}
		}
		foreach (var entity in environment.EntityEnumerator())
		{
			UpdatePositionalMovementLine(entity, null);
		}
	}

	public void SetPositionalMovementLineHighlighted(LevelEntity entity, bool highlighted)
	{
		PositionalMovementDottedLine line;
		// Entities without a line are ignored.
		if (entity != null && _lineByEntity.TryGetValue(entity, out line))
		{
			line.SetHighlighted(highlighted);
		}
	}

	public void SetPositionalMovementLinesHighlighted(Coordinate coordinate, bool highlighted)
	{
		foreach (var entity in environment.EntitiesWithStartCoordinate(coordinate))
		{
			SetPositionalMovementLineHighlighted(entity, highlighted);
		}
	}

	#endregion
}
