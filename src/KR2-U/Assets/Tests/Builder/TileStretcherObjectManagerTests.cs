/*
 * Tests stretching a tile object across coordinates in the builder. Each test builds the
 * environment from the linked stub level and creates a TileStretcherObjectManager for a model
 * object. It then calls UpdateStretchedCoordinates and inspects the level definition for copies,
 * link ids and linked ground groups. Calling it a second time with an empty list acts as the
 * unstretch step. The expectations describe how the stub level's grounds, switches and groups
 * should look after each step.
 */
using System.Collections.Generic;
using NUnit.Framework;
using BravoNo;
using UnityEngine;
using UnityEngine.TestTools;

namespace KR2.Tests.Builder
{
    public class TileStretcherObjectManagerTests : BuilderSceneTest
    {	
        [UnityTest]
        public System.Collections.IEnumerator AddEntitiesToCoordinates_CorrectState()
        {
            var level = StubLevelConstructor.LinkedLevel();
            
            var builderManager = Object.FindObjectOfType<BuilderManager>();
            // Builds the environment straight from the level, without going through
            // BuilderScene.LoadLevel as the erase test does.
            builderManager.CreateEnvironment(level);
            
            // groundC is the model here; after stretching it, no copy or switch is expected to
            // carry links and no linked ground group is expected.
            var modelTileObject = builderManager.levelDefinition.TileObjectWithId("groundC");
            var stretcher = new TileStretcherObjectManager(modelTileObject, builderManager);
            stretcher.UpdateStretchedCoordinates(new List<Coordinate>()
            {
                new Coordinate(0, 0),
                new Coordinate(1, 0)
            });

            // (0,0) already holds one object, so the copy is expected as the second of two
            // entries. (1,0) is expected to hold only the copy.
            var tileAt0 = builderManager.levelDefinition.TileAtCoordinate(new Coordinate(0, 0));
            Assert.AreEqual(tileAt0.objects.Count, 2);
            var objectAt0 = tileAt0.objects[1];
            Assert.AreEqual(objectAt0.name, modelTileObject.name);
            // Copies are expected to take the model's name but no movement or link ids.
            Assert.IsNull(objectAt0.positionalMovement);
            Assert.IsNull(objectAt0.linkedObjectIds);
            
            var tileAt1 = builderManager.levelDefinition.TileAtCoordinate(new Coordinate(1, 0));
            Assert.AreEqual(tileAt1.objects.Count, 1);
            var objectAt1 = tileAt1.objects[0];
            Assert.AreEqual(objectAt1.name, modelTileObject.name);
            Assert.IsNull(objectAt1.positionalMovement);
            Assert.IsNull(objectAt1.linkedObjectIds);
            
            var switchB = builderManager.levelDefinition.TileObjectWithId("switchB");
            Assert.IsNull(switchB.linkedObjectIds);
            
            // After stretching groundC, the level is expected to have no linked ground groups at
            // all.
            Assert.IsEmpty(builderManager.levelDefinition.linkedGroundGroupById);
            
            yield return null;
        }
        
        [UnityTest]
        public System.Collections.IEnumerator AddEntitiesToCoordinates_LinksNewGround()
        {
            var level = StubLevelConstructor.LinkedLevel();
            
            var builderManager = Object.FindObjectOfType<BuilderManager>();
            builderManager.CreateEnvironment(level);
            
            // Stretching groundA should add the new ground at (0,1) to groundA's linked ground
            // group. The group is expected to have three ids, against the two checked after
            // unstretching in the next test.
            var modelTileObject = builderManager.levelDefinition.TileObjectWithId("groundA");
            var stretcher = new TileStretcherObjectManager(modelTileObject, builderManager);
            stretcher.UpdateStretchedCoordinates(new List<Coordinate>()
            {
                new Coordinate(0, 1)
            });
            
            var groundIds = builderManager.levelDefinition.LinkedGroundIdsForGroundObjectId("groundA");
            Assert.AreEqual(3, groundIds.Count);
            
            yield return null;
        }
        
        [UnityTest]
        public System.Collections.IEnumerator Unstretch_RestoresLinkedGroundIds()
        {
            var level = StubLevelConstructor.LinkedLevel();
            
            var builderManager = Object.FindObjectOfType<BuilderManager>();
            builderManager.CreateEnvironment(level);
            
            var modelTileObject = builderManager.levelDefinition.TileObjectWithId("groundA");
            var stretcher = new TileStretcherObjectManager(modelTileObject, builderManager);
            var coordinates = new List<Coordinate>()
            {
                new Coordinate(0, 1)
            };
            stretcher.UpdateStretchedCoordinates(coordinates);
            
            // An empty list undoes the stretch. The group should go back to exactly groundA and
            // groundB.
            stretcher.UpdateStretchedCoordinates(new List<Coordinate>());
            
            var groundIds = builderManager.levelDefinition.LinkedGroundIdsForGroundObjectId("groundA");
            Assert.AreEqual(2, groundIds.Count);
            CollectionAssert.Contains(groundIds, "groundA");
            CollectionAssert.Contains(groundIds,"groundB");
            
            yield return null;
        }
        
        [UnityTest]
        public System.Collections.IEnumerator Unstretch_CorrectState()
        {
            var level = StubLevelConstructor.LinkedLevel();
            
            var builderManager = Object.FindObjectOfType<BuilderManager>();
            builderManager.CreateEnvironment(level);
            
            // Same stretch as the first test, followed by an unstretch, to check what the level
            // looks like afterwards.
            var modelTileObject = builderManager.levelDefinition.TileObjectWithId("groundC");
            var stretcher = new TileStretcherObjectManager(modelTileObject, builderManager);
            var coordinates = new List<Coordinate>()
            {
                new Coordinate(0, 0),
                new Coordinate(1, 0)
            };
            stretcher.UpdateStretchedCoordinates(coordinates);
            
            stretcher.UpdateStretchedCoordinates(new List<Coordinate>());
            
            // Validate linked ids
            var levelDefinition = builderManager.levelDefinition;
            var groundA = levelDefinition.TileObjectWithId("groundA");
            var groundB = levelDefinition.TileObjectWithId("groundB");
            var switchA  = levelDefinition.TileObjectWithId("switchA");
            // After unstretching, switchA is expected to link only groundA, and neither ground
            // holds link ids of its own.
            CollectionAssert.AreEqual(new List<string>()
            {
                groundA.id
            }, switchA.linkedObjectIds);
            Assert.Null(groundA.linkedObjectIds);
            Assert.Null(groundB.linkedObjectIds);
            
            // Validate linked ground group
            Assert.AreEqual(1, builderManager.levelDefinition.linkedGroundGroupById.Count);
            var linkedGroundGroupId = builderManager.levelDefinition.LinkedGroundGroupId(groundA.id);
            var linkedGroundGroup = levelDefinition.linkedGroundGroupById[linkedGroundGroupId];
            CollectionAssert.AreEqual(new List<string>()
            {
                groundA.id,
                groundB.id
            }, linkedGroundGroup.groundObjectIds);
            Assert.AreEqual(new PositionalMovement(new Coordinate(0,1)), linkedGroundGroup.positionalMovement);
            yield return null;
        }
    }
}
