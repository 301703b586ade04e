using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using BravoNo;
using KR2.Stubs;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace KR2.Tests
{
    // A gameplay scene opened as the game opens it (SceneManager, with the root objects the host builds for a
    // scene asset), and levels built with LevelDefinition and loaded by the scene's own LoadLevel.
    public abstract class PlaySceneFixture
    {
        protected GameServer server;

        /// <summary>
        /// Runs for every scene SceneManager loads once ResetEngine has subscribed it, and is
        /// removed again in ClearEngine.
        /// </summary>
        static void BuildScene(Scene scene) => TestServer.BuildScene(scene);

        [SetUp]
        public void ResetEngine()
        {
            Engine.Reset();
            User.Current = new User();
            // Subscribed after Engine.Reset, so each test adds the handler once and TearDown
            // removes it.
            Engine.sceneLoading += BuildScene;
        }

        [TearDown]
        public void ClearEngine()
        {
            Engine.Reset();
            Engine.sceneLoading -= BuildScene;
            // server stays null in fixtures that never call StartServer, hence the null check.
            server?.Stop();
            server = null;
        }

        // The game server stand-in for this test, stopped after it.
        protected void StartServer()
        {
            server = TestServer.Start();
        }

        // A player of the server (a ServerAccount) signs in through the game, pointed at the server.
        protected IEnumerator SignIn(string username)
        {
            server.Connect();
            yield return Until(TestServer.LogIn(username + "@kr2.example", "password"));
        }

        protected static T OpenScene<T>() where T : MonoBehaviour
        {
            // Scenes load by the type's name, so each scene class needs a scene asset of the same
            // name.
            SceneManager.LoadScene(typeof(T).Name);
            Engine.Frame();
            // The lookup comes after one Engine.Frame; a null result means no object of T is in
            // the loaded scene.
            return Object.FindObjectOfType<T>();
        }

        protected static void PressButton(string name)
        {
            // GameObject.Find skips inactive objects, so the named button must be showing when
            // pressed.
            GameObject.Find(name).GetComponentInChildren<Button>().onClick.Invoke();
        }

        protected static Tile TileAt(int x, int y, params TileObject[] objects)
        {
            return new Tile(new Coordinate(x, y), new List<TileObject>(objects));
        }

        // Ground at each coordinate, with the named object (if any) on it.
        protected static Tile GroundTile(int x, int y, string objectName = null, string objectId = null)
        {
            var ground = new TileObject("ground", $"ground-{x}-{y}");
            // GroundTile(1, 0, "gold") gives "ground-1-0" with "gold-1-0" on it; an objectId such
            // as "gold-1" replaces the second id.
            return objectName == null ? TileAt(x, y, ground) : TileAt(x, y, ground, new TileObject(objectName, objectId ?? $"{objectName}-{x}-{y}"));
        }

        protected static Level LevelWith(int gridSize, params Tile[] tiles)
        {
            var definition = new LevelDefinition(new Coordinate(gridSize, gridSize));
            definition.Insert(tiles);
            // The grid is square: LevelWith(6, ...) makes a 6 by 6 level.
            return new Level(definition.ToJSON(), gridSize) { name = "Test level" };
        }

        // Runs frames until the condition holds, or fails once as many gameplay seconds and real seconds have passed
        // (the game's steps take gameplay time, the server's answers real time).
        protected static IEnumerator Until(Func<bool> condition, float seconds = 10)
        {
            float end = Time.time + seconds;
            var clock = Stopwatch.StartNew();
            while (!condition())
            {
                // Both clocks must pass the limit. With seconds = 3, failing needs Time.time past
                // the start plus 3 and 3 real seconds elapsed.
                if (Time.time > end && clock.Elapsed.TotalSeconds > seconds)
                    Assert.Fail("Timed out");
                // Every polled frame takes at least a millisecond of real time.
                Thread.Sleep(1);
                yield return null;
            }
        }

        protected static IEnumerator UntilSpawned()
        {
            return Until(() => GameplayManager.IsEntitiesSpawnComplete);
        }

        // A swipe made after a frame's updates, seen by the next frame's.
        protected static IEnumerator Swipe(GameplayManager gameplayManager, Direction direction)
        {
            yield return new WaitForEndOfFrame();
            gameplayManager.controls.Swipe(direction);
            yield return null;
        }

        // A swipe, then the rabbit's move to its end (or its death).
        protected static IEnumerator Move(GameplayManager gameplayManager, Direction direction)
        {
            yield return Swipe(gameplayManager, direction);
            // Waits for a physics step before checking IsMoving, so the check does not pass before
            // the move has begun.
            yield return new WaitForFixedUpdate();
            // A null rabbit also ends the wait, for moves that kill it.
            yield return Until(() => RabbitComponent.localPlayerEntity == null || !RabbitComponent.localPlayerEntity.IsMoving(), 3);
        }
    }
}
