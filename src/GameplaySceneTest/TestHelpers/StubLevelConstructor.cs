using System.Collections.Generic;
using BravoNo;

namespace KR2.Tests {
// Levels for tests, built as the game builds them (a definition's JSON in a Level of the builder's grid size).
public static class StubLevelConstructor {
  private const int GRID_SIZE = 20;

  public static Level EmptyLevel() => LevelWithDefinition(new LevelDefinition());

  public static Level LevelWithTile(Tile tile) => LevelWithTiles(new[] { tile });

  public static Level LevelWithTiles(IEnumerable<Tile> tiles) {
    var levelDefinition = new LevelDefinition();
    levelDefinition.Insert(tiles);
    return LevelWithDefinition(levelDefinition);
  }

  // The builder's template: the rabbit, a key and the caged end goal in a column.
  public static Level BasicLevel() =>
      LevelWithDefinition(LevelDefinitionFactory.TemplateLevelDefinition(new Coordinate(GRID_SIZE, GRID_SIZE)));

  // groundA (under switchA, which it is linked to) and groundB move together by (0, 1); switchB, on groundC, is
  // linked to groundB.
  public static Level LinkedLevel() {
    var levelDefinition = new LevelDefinition();
    levelDefinition.Insert(new[] {
        new Tile(new Coordinate(0, 0), new List<TileObject> {
            new TileObject("ground", "groundA"),
            new TileObject("plate_metal", "switchA") { linkedObjectIds = new List<string> { "groundA" } },
        }),
        new Tile(new Coordinate(1, 0), new List<TileObject> { new TileObject("ground", "groundB") }),
        new Tile(new Coordinate(3, 0), new List<TileObject> {
            new TileObject("ground", "groundC"),
            new TileObject("lever_wood", "switchB") { linkedObjectIds = new List<string> { "groundB" } },
        }),
        StubTileConstructor.RabbitTile(new Coordinate(5, 0)),
    });
    levelDefinition.linkedGroundGroupById["groupAB"] = new LinkedGroundGroup("groupAB",
        new[] { "groundA", "groundB" }, new PositionalMovement(new Coordinate(0, 1)));
    return LevelWithDefinition(levelDefinition);
  }

  private static Level LevelWithDefinition(LevelDefinition levelDefinition) {
    return new Level(levelDefinition.ToJSON(), GRID_SIZE) { name = "Test Level" };
  }
}
}
