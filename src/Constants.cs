using System.Collections.Generic;

public static class Constants
{
	// Spine animation track indices
	public enum AnimationTrack
	{
		Primary,
		Secondary,
		Engine,
		Rotate,
		Blood,
		Burn,
		Charm,
		Freeze,
		Poison,
	}

	// Unity object layers (GameObject.layer): live entities are on Object (FollowSystem and Debris look there,
	// and on 12 for the rabbits), pooled ones on EntityPool
	public enum Layer
	{
		Default = 0,
		UI = 5,
		Object = 9,
		EntityPool = 10,
	}

	// Order of the tile object option buttons
	public enum TileObjectLayoutPriority
	{
		ButtonOption = 10,
	}

	// Sorting layers of the objects that stand above the ground
	public static readonly HashSet<string> AboveGroundSortingLayerNames = new HashSet<string>
	{
		SortingLayerName(Tile.Layer.Middle),
		SortingLayerName(Tile.Layer.Foreground),
	};

	// Each tile layer draws in the sorting layer of its name
	public static string SortingLayerName(Tile.Layer layer)
	{
		return layer.ToString();
	}

	public static LightRabbit DefaultRabbit()
	{
		return new LightRabbit { skinName = "default" };
	}
}
