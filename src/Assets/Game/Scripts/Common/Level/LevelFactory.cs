/*
 * Creates a square Forest-themed level whose JSON definition is the factory template serialized by
 * LevelDefinition.ToJSON.
 */
using BravoNo;

public static class LevelFactory
{
	#region Level creation /////////////////////////////////////////////////////////////

	public static Level TemplateLevel(int dimension)
	{
		Level level = new Level
		{
			theme = Level.Theme.Forest,
			gridSize = new Coordinate(dimension, dimension),
		};

		level.jsonDefinition = LevelDefinitionFactory.TemplateLevelDefinition(level.gridSize).ToJSON();

		return level;
	}
	#endregion
}
