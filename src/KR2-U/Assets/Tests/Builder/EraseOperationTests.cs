/*
 * Checks that an EraseOperation run through the builder's undo manager removes its tile object
 * from the level definition. The test waits a frame, loads the linked stub level through
 * BuilderScene, and then erases groundA by id.
 */
using NUnit.Framework;
using BravoNo;
using UnityEngine;
using UnityEngine.TestTools;

namespace KR2.Tests.Builder
{
    public class EraseOperationTests : BuilderSceneTest
    {
        [UnityTest]
        public System.Collections.IEnumerator Do_CorrectState()
        {
            yield return null;

            var level = StubLevelConstructor.LinkedLevel();
            Object.FindObjectOfType<BuilderScene>().LoadLevel(level);
            var builderManager = Object.FindObjectOfType<BuilderManager>();
            
            var groundA = builderManager.levelDefinition.TileObjectWithId("groundA");
            var eraseOperation = new EraseOperation(groundA, null);
            builderManager.undoManager.DoOperation(eraseOperation);
            Assert.Null(builderManager.levelDefinition.TileObjectWithId("groundA"));
        }
    }
}
