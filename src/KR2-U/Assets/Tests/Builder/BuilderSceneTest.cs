/*
 * Base for builder tests that makes the SceneTests base load the BuilderScene.
 */
using NUnit.Framework;
using BravoNo;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.TestTools;

namespace KR2.Tests.Builder
{
    public class BuilderSceneTest : SceneTests
    {
        protected override string sceneName => "BuilderScene";
    }
}
