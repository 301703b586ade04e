/*
 * Holds builder state that outlives scene reloads: a camera position, the hash of the last saved
 * level definition, and a lookup of items by name used for pricing. Comparing the current
 * definition's hash with the saved one tells whether there are unsaved edits. The instance is
 * created on first access, and ResetInstance swaps in an empty one.
 */
using System.Collections.Generic;

using BravoNo;

using UnityEngine;

public class BuilderContext {
	private static BuilderContext _Instance;
	private Dictionary<string, BuilderItem> _builderItemByName = new Dictionary<string, BuilderItem>();

	/// <summary>
	///     Stored here while BuilderScene goes through unload/reload.
	/// </summary>
	public Vector3? lastBuilderCameraPosition;

	/// <summary>
	/// Null until a save is recorded, and HasChanges reports no changes while it is null.
	/// </summary>
	public int? lastSaveDefinitionHashCode;

	public static BuilderContext Instance {
		get {
			if (_Instance == null) {
				_Instance = new BuilderContext();
			}
			return _Instance;
		}
	}

	public int LastSaveDefinitionHashCode {
		get {
			return lastSaveDefinitionHashCode.GetValueOrDefault();
		}
		set {
			lastSaveDefinitionHashCode = value;
		}
	}

	public static BuilderContext ResetInstance() {
		_Instance = new BuilderContext();
		return _Instance;
	}

	public void UpdateLevelDefinitionHash(LevelDefinition levelDefinition) {
		// Change detection works only as far as LevelDefinition.GetHashCode differs between edited
		// definitions.
		lastSaveDefinitionHashCode = levelDefinition.GetHashCode();
		this.Log("Updated lastSavedDefinitionHashCode to " + lastSaveDefinitionHashCode);
	}

	public bool HasChanges(LevelDefinition levelDefinition) {
		if (levelDefinition == null || lastSaveDefinitionHashCode == null) {
			return false;
		}
		int hashCode = levelDefinition.GetHashCode();
		return hashCode != LastSaveDefinitionHashCode;
	}

	#region Building items

	public void UpdateBuilderItems(List<BuilderItem> builderItems) {
		_builderItemByName.Clear();
		foreach (var builderItem in builderItems) {
			// Indexer assignment: for a duplicate name the later item wins instead of throwing.
			_builderItemByName[builderItem.name] = builderItem;
		}
	}

	public int CalculatePrice(Dictionary<string, int> countByEntityName) {
		var totalPrice = 0;
		foreach (var kvp in countByEntityName) {
			var entityName = kvp.Key;
			var count = kvp.Value;
			var entityPrice = BuilderItemPrice(entityName);
			// Unknown names cost 0. Example: {wall:3, tree:2} at prices 5 and 10 totals 35.
			totalPrice += count * entityPrice;
		}
		return totalPrice;
	}

	public int BuilderItemPrice(string name) {
		var builderItem = BuilderItem(name);
		if (builderItem == null) {
			return 0;
		}
		return builderItem.price;
	}

	public BuilderItem BuilderItem(string name) {
		if (_builderItemByName.ContainsKey(name)) {
			return _builderItemByName[name];
		}
		return null;
	}

	#endregion
}
