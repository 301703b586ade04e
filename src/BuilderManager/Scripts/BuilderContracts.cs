using System.Collections.Generic;

// The contracts through which the builder, its editors and the entities' components work together.

namespace BravoNo
{
	// An operation the UndoManager can do, undo and redo.
	public interface IUndoableOperation
	{
		void Do();
		void Undo();
	}

	// A component that takes part when its entity is dragged and placed in the builder.
	public interface IBuilderCallbacks
	{
		// Sets the defaults of a tile object taken fresh from the toolbox.
		void ApplyTileObjectDefaults();
		// Called each frame while the entity is dragged over a coordinate.
		void EntityMoverUpdate(BuilderManager builderManager, Coordinate coordinate);
		bool IsValidPlacement(BuilderManager builderManager, Coordinate coordinate);
	}

	// A component whose entity can be linked to others (switches to toggles, grounds to grounds).
	public interface IBuilderLinkable
	{
		bool CanLink(LevelEntity entity);
		List<IUndoableOperation> ToggleLinkOperations(TileObject otherTileObject);
	}

	// A component that can keep a level from being saved or played.
	public interface IBuilderValidatable
	{
		// null when valid
		BuilderValidationError ValidationError();
	}

	// Told by a tile object option that it has changed its entity.
	public interface ITileObjectOptionDelegate
	{
		void OnEntityUpdate(TileObjectOption option);
	}

	// What an EntityPlacer places into and erases from.
	public interface IEntityPlacerDelegate
	{
		LevelEnvironment environment { get; }
		LevelDefinition levelDefinition { get; }
		BuilderManager builderManager { get; }
	}

	// The editor of one tile (TileEditor).
	public interface ITileEditor
	{
	}
}

// An editing mode of the builder; BuilderManager.EndEditing ends them all.
public interface IBuilderEditor
{
	bool IsEditing { get; }
	void EndEditing();
}

// An editor of one tile object (links, positional movement).
public interface ITileObjectEditor
{
}

// Told when the builder's or the validation scene's help button is pressed.
public interface IHelpButtonListener
{
	void HelpButtonPressed();
}
