/*
 * Tests the level data layer without a scene. SetUp points the engine's data paths at a fresh
 * temporary folder and saves three reference tile objects as an encrypted resource. That resource
 * supplies values the level JSON leaves out, such as the saw's layer. SampleDefinition builds one
 * small level, used both for the JSON round trip and, wrapped in a Level, for the encrypted level
 * file in the persistent folder. TearDown clears the reference cache by reflection and deletes the
 * folder, so each test starts from the same state. The direction and pathfinder tests need only
 * value types and a five-by-five grid delegate.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using BravoNo;
using NUnit.Framework;
using UnityEngine;

namespace KR2.Tests
{
    // The level model, its JSON and its encrypted files, through the game's own classes.
    public class LevelModelTests
    {
        /// <summary>
        /// Key handed to FileManager.LoadObjectFromEncryptedFile when
        /// EncryptedFiles_RoundTripObjects reads back the resource SetUp wrote.
        /// </summary>
        const string RESOURCE_KEY = "REPLACE_WITH_RESOURCE_KEY";
        string _folder;
        TileObjectManager _manager;

        [SetUp]
        public void SetUp()
        {
            // A random subfolder per run keeps files from different tests or runs apart; TearDown
            // deletes the whole tree.
            _folder = Path.Combine(Path.GetTempPath(), "KR2LevelModelTests", Path.GetRandomFileName());
            Engine.persistentDataPath = Path.Combine(_folder, "persistent");
            Engine.dataPath = Path.Combine(_folder, "data");
            // Creates Resources/Data under the redirected data path ahead of SaveReferenceData,
            // whose resource is read back as Data/tile_objects.
            Directory.CreateDirectory(Path.Combine(Engine.dataPath, "Resources", "Data"));

            // The reference data, saved as the editor tool saves it (encrypted resource) and cached for the level.
            _manager = new GameObject("TileObjectManager").AddComponent<TileObjectManager>();
            // Order and values are asserted later: names come back in this order, and the switch
            // at index 2, facing East, converts to a start rotation of 90.
            _manager.referenceTileObjects = new List<ReferenceTileObject>
            {
                new ReferenceTileObject { name = "ground", type = TileObject.Type.Ground, layer = Tile.Layer.Terrain, subType = 1 },
                new ReferenceTileObject { name = "saw_rotating_metal", type = TileObject.Type.Obstacle, layer = Tile.Layer.Middle, weight = TileObject.Weight.Heavy },
                new ReferenceTileObject { name = "switch", type = TileObject.Type.Special, layer = Tile.Layer.Bottom, startDirection = Direction.East },
            };
            _manager.SaveReferenceData();
        }

        [TearDown]
        public void TearDown()
        {
            // Let later users load the game's own reference data.
            typeof(TileObjectManager).GetField("_ReferenceTileObjects", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            // DestroyImmediate removes the object at once, without waiting for a frame, which a
            // plain [Test] never yields.
            Object.DestroyImmediate(_manager.gameObject);
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// A 6×6 level with objects on tiles (1, 2) and (2, 2), a lone ground at (4, 4), a switch
        /// linked to the saw by id, and groundB grouped with groundA. Each builder call adds
        /// something the JSON round trip must keep.
        /// </summary>
        static LevelDefinition SampleDefinition()
        {
            var definition = new LevelDefinition(new Coordinate(6, 6));
            definition.Insert(new Tile(new Coordinate(1, 2), new List<TileObject>
            {
                new TileObject("ground", "groundA"),
                new TileObject("saw_rotating_metal", "saw").WithStartRotation(90).WithOffState().WithRotationalMovement(2, false),
            }));
            definition.Insert(new Tile(new Coordinate(2, 2), new List<TileObject>
            {
                new TileObject("ground", "groundB"),
                new TileObject("switch", "switchA") { linkedObjectIds = new List<string> { "saw" } },
            }));
            // Inserted without a Tile; its start coordinate (4, 4) plus the movement offset (0,
            // -3) gives the end (4, 1) asserted below.
            definition.Insert(new TileObject("ground", "groundC").WithStartCoordinate(4, 4).WithPositionalMovement(0, -3, 2));
            // Puts groundB in a group led by groundA with a one-step east movement; the test
            // expects the group to list groundA before groundB and groundA to have positional
            // movement.
            definition.LinkGroundIds(new List<string> { "groundB" }, "groundA", new PositionalMovement(new Coordinate(1, 0)));
            return definition;
        }

        [Test]
        public void LevelDefinition_RoundTripsThroughItsJSON()
        {
            LevelDefinition definition = SampleDefinition();
            string json = definition.ToJSON();

            LevelDefinition loaded = LevelDefinition.FromJSON(json, definition.gridSize);

            // Equal hash codes are the coarse check that nothing was lost; the assertions after it
            // pin down single fields.
            Assert.AreEqual(definition.GetHashCode(), loaded.GetHashCode());
            // Serializing a loaded definition again must give the same text, so a second round
            // trip changes nothing.
            Assert.AreEqual(loaded.ToJSON(), LevelDefinition.FromJSON(loaded.ToJSON(), definition.gridSize).ToJSON());
            TileObject saw = loaded.TileObjectWithId("saw");
            Assert.AreEqual(new Coordinate(1, 2), saw.startCoordinate);
            Assert.AreEqual(Direction.East, saw.StartDirection);
            Assert.IsTrue(saw.HasStartFeature(TileObject.StartFeatureAttributes.OffState));
            Assert.AreEqual(new RotationalMovement { Speed = 2, IsClockwise = false }, saw.rotationalMovement);
            // The JSON carries no layer, so Middle can only come from the reference entry for
            // saw_rotating_metal.
            Assert.AreEqual(Tile.Layer.Middle, saw.Layer, "reference data applied");
            Assert.IsTrue(loaded.TileAtCoordinate(new Coordinate(2, 2)).GroundObject().IsGround);
            Assert.AreEqual(new List<string> { "saw" }, loaded.TileObjectWithId("switchA").linkedObjectIds);
            Assert.AreEqual(new Coordinate(4, 1), loaded.PositionalMovement(loaded.TileObjectWithId("groundC")).EndCoordinate(new Coordinate(4, 4)));
            string groupId = loaded.LinkedGroundGroupId("groundB");
            Assert.AreEqual(new List<string> { "groundA", "groundB" }, loaded.linkedGroundGroupById[groupId].groundObjectIds);
            Assert.IsTrue(loaded.HasPositionalMovement(loaded.TileObjectWithId("groundA")));
            StringAssert.DoesNotContain("\"layer\"", json, "reference data is left out of the level JSON");
        }

        [Test]
        public void EncryptedFiles_RoundTripObjects()
        {
            // The reference data resource written by SetUp
            List<ReferenceTileObject> referenceTileObjects;
            // The same reference data SetUp saved, read back and decrypted with the key.
            Assert.IsTrue(FileManager.LoadObjectFromEncryptedFile(FileManager.EncryptedResourcePath("Data/tile_objects"), out referenceTileObjects, RESOURCE_KEY));
            Assert.AreEqual(new[] { "ground", "saw_rotating_metal", "switch" }, referenceTileObjects.ConvertAll(o => o.name));
            // The reference switch faces East, which comes out as 90 degrees, the same value the
            // saw in SampleDefinition is given for East.
            Assert.AreEqual(90f, referenceTileObjects[2].ToTileObject().StartRotation);

            // A level saved to the persistent data folder
            Level level = new Level(SampleDefinition().ToJSON(), 6);
            LevelFileManager.basePath = "levels".AsPersistentDataPath();
            LevelFileManager.Save(level);
            // Save is expected to name the file after the level id inside basePath, which was set
            // to levels under the redirected persistent folder.
            string path = Path.Combine(Engine.persistentDataPath, "levels", level.id);
            // groundA is in the level JSON, so finding it in plain text would mean the file was
            // written unencrypted.
            StringAssert.DoesNotContain("groundA", File.ReadAllText(path), "the file is encrypted");

            Level loaded = LevelFileManager.Load(path);
            Assert.AreEqual(level.ToJSON(), loaded.ToJSON());
            Assert.AreEqual(level.LoadLevelDefinition().ToJSON(), loaded.LoadLevelDefinition().ToJSON());
        }

        [Test]
        public void Directions_MoveCoordinatesAsRotationsDo()
        {
            var start = new Coordinate(3, 3);
            // For each direction: the rotation round trip, a one-step move and its reverse, and
            // the clockwise turn all have to agree.
            foreach (Direction direction in DirectionHelper.Enumerator())
            {
                var tileObject = new TileObject("piston") { StartDirection = direction };
                // Adding 360 checks that DirectionFromRotation wraps, for example East: 90 + 360 =
                // 450 still maps to East.
                Assert.AreEqual(direction, DirectionHelper.DirectionFromRotation(tileObject.StartRotation + 360));
                Coordinate next = start.CoordinateInDirection(direction);
                Assert.IsTrue(start.IsAdjacent(next));
                Assert.AreEqual(direction, start.DirectionTowards(next));
                Assert.AreEqual(start, next.CoordinateInDirection(direction.Opposite()));
                Assert.AreEqual(direction.Rotate(), DirectionHelper.DirectionFromRotation(direction.ToDegrees() + 90), "clockwise is +90 degrees");
            }
            // South lowers y and east raises x: (3, 3) becomes (4, 2).
            Assert.AreEqual(new Coordinate(4, 2), start.CoordinateInDirection(Direction8.SouthEast));
            Assert.AreEqual("es", Direction8.SouthEast.ToChar());
            // A movement built from two coordinates keeps their difference, (0, 2) here, so
            // applied to the start it ends at (3, 5).
            Assert.AreEqual(new Coordinate(3, 5), new PositionalMovement(start, new Coordinate(3, 5)).EndCoordinate(start));
        }

        /// <summary>
        /// Walkable only inside 0..4 on both axes. Wall cells stay walkable but cost 100 against 0
        /// elsewhere, so only cost can turn the path aside.
        /// </summary>
        class Grid : IPathfinderDelegate
        {
            public HashSet<Coordinate> walls = new HashSet<Coordinate>();
            public bool CanWalkToCoordinate(Pathfinder pathfinder, Coordinate coordinate) => coordinate.x >= 0 && coordinate.y >= 0 && coordinate.x < 5 && coordinate.y < 5;
            public int CostForCoordinate(Pathfinder pathfinder, Coordinate coordinate) => walls.Contains(coordinate) ? 100 : 0;
        }

        [Test]
        public void Pathfinder_GoesAroundCostlyCoordinates()
        {
            var grid = new Grid { walls = { new Coordinate(2, 0), new Coordinate(2, 1), new Coordinate(2, 2) } };
            List<PathfinderNode> path = new Pathfinder(grid).FindPath(new Coordinate(0, 0), new Coordinate(4, 0));

            Assert.AreEqual(new Coordinate(0, 0), path[0].coordinate);
            Assert.AreEqual(new Coordinate(4, 0), path[path.Count - 1].coordinate);
            // A four-way route over the wall: five steps from (0, 0) to (2, 3), five from there to
            // (4, 0), eleven nodes with the start.
            Assert.AreEqual(11, path.Count, "over the wall through (2, 3)");
            for (int i = 1; i < path.Count; i++)
            {
                // Consecutive nodes must be neighbours, and none of them may be a wall, however
                // cheap the straight line would be in steps.
                Assert.IsTrue(path[i - 1].coordinate.IsAdjacent(path[i].coordinate));
                Assert.IsFalse(grid.walls.Contains(path[i].coordinate));
            }
        }
    }
}
