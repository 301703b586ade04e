/*
 * Play-scene tests for a campaign level, running in a scene that ReloadingSceneTests loads. Before
 * each test a two-tile level is built, one tile of which holds a gold object, and a campaign index
 * with one level pack containing that level is cached. The win-round tests mark the gold as found
 * and mock the user-level-data submission. They check that cached progress for the level and the
 * pack rises to one gold only when the submission succeeds. A third test checks that the win modal
 * for this campaign level shows no tipping section.
 */
namespace KR2.Tests.Scenes {
    using System.Collections;
    using System.Collections.Generic;
    using System.Net;
    using NUnit.Framework;
    using BravoNo;
    using BravoNo.Networking;
    using UnityEngine;
    using UnityEngine.SceneManagement;
    using UnityEngine.TestTools;
    using Random = System.Random;

    public class CampaignPlaySceneTests : ReloadingSceneTests {

        private CampaignPlayScene gameplayScene;
        private Level level;
        private UserLevelData userLevelData;
        private string _goldId;

        /// <summary>
        /// Referenced both by the cached campaign index and by the pack progress lookups, so the
        /// two must stay in sync.
        /// </summary>
        private string _levelPackId = "level-pack-id";

        /// <summary>
        /// Names the scene that the base class loads.
        /// </summary>
        protected override string sceneName {
            get {
                return "CampaignPlayScene";
            }
        }

        /// <summary>
        /// Calls the base handler first and then finds the scene's CampaignPlayScene, which is the
        /// object every test drives.
        /// </summary>
        protected override void OnSceneLoaded(Scene oldScene, Scene newScene) {
            base.OnSceneLoaded(oldScene, newScene);

            // Set test specific things first
            gameplayScene = GameObject.FindObjectOfType<CampaignPlayScene>();
        }

        public override void BeforeEach() {
            base.BeforeEach();

            // Builds a rabbit tile at (0,0) and a ground tile at (1,1) that carries a "gold"
            // object.
            var rabbitTile = StubTileConstructor.RabbitTile(new Coordinate(0,0));
            var goldTile = StubTileConstructor.GroundTileWithObject(new Coordinate(1,1), "gold");
            // Records the id from index 1 of the tile's objects, which marks that object as found
            // in the tests.
            _goldId = goldTile.objects[1].id;

            level = StubLevelConstructor.LevelWithTiles(new Tile[]{
                rabbitTile,
                goldTile
            });
            // Sets the level to be a campaign level.
            level.isCampaign = true;

            userLevelData = new UserLevelData {};

            // This index is the only link from the level id to _levelPackId, so without it the
            // pack progress lookup has nothing to attach the level to.
            var campaignIndex = new CampaignIndex {
                levelPackIndexes = new List<LevelPackIndex>{
                    new LevelPackIndex{
                        id = _levelPackId,
                        levelIndexes = new List<LevelIndex>{
                            new LevelIndex{
                                id = level.id,
                                name = level.name
                            }
                        }
                    }
                }
            };

            // Cache level data
            CampaignIndexCache.CacheCampaignIndex(campaignIndex);
        }


        [UnityTest]
        public IEnumerator OnRoundWon_SubmitDataSuccess_UpdatesCachedProgress() {
            yield return null;

            // Loads the level and then yields one frame before the gameplay state is used.
            gameplayScene.LoadLevel(level, userLevelData);
            yield return null;

            // Marks one gold as found, which is why both expected counts are 1.
            gameplayScene.gameplayManager.gameState.MarkGoldIdFound(_goldId);

            // Passes the scene's own user level data as the mocked response.
            var mockManager = gameplayScene.userLevelDataManager.MockSuccess(gameplayScene.userLevelData);

            gameplayScene.OnRoundWon();

            // Waits 1.5 seconds for the round-won handling to make the submission and update the
            // caches.
            yield return new WaitForSeconds(1.5f);

            Assert.IsTrue(mockManager.wasCalled);

            Assert.AreEqual(1, CampaignProgressCache.GetLevelProgress(level.id).goldFoundCount);
            Assert.AreEqual(1, CampaignProgressCache.GetLevelPackProgress(_levelPackId).goldFoundCount);

        }

        [UnityTest]
        public IEnumerator OnRoundWon_SubmitDataFailure_DoesNotUpdateCachedProgress() {
            yield return null;

            gameplayScene.LoadLevel(level, userLevelData);
            yield return null;

            gameplayScene.gameplayManager.gameState.MarkGoldIdFound(_goldId);

            var mockManager = gameplayScene.userLevelDataManager.MockFailure("derp", HttpStatusCode.InternalServerError, RequestStatus.NoInternet);

            gameplayScene.OnRoundWon();

            yield return new WaitForSeconds(1.5f);

            Assert.IsTrue(mockManager.wasCalled);

            // The submission failed, so neither the level nor the pack has a progress entry, and
            // the lookups return null.
            Assert.IsNull(CampaignProgressCache.GetLevelProgress(level.id));
            Assert.IsNull(CampaignProgressCache.GetLevelPackProgress(_levelPackId));

        }


        [UnityTest]
        public IEnumerator DisplayWinMenu_ShouldNotHaveTipping() {
            yield return null;

            gameplayScene.LoadLevel(level, userLevelData);
            yield return null;

            // Shows the win modal and then yields one frame before searching the scene for its
            // content.
            gameplayScene.DisplayWinLevelModal();
            yield return null;

            var modalContent = GameObject.FindObjectOfType<WinLevelModalContent>();
            // Both the tipping group and its header must be hidden for this campaign level.
            Assert.IsFalse(modalContent.tipGrouper.activeSelf);
            Assert.IsFalse(modalContent.tipHeaderText.gameObject.activeSelf);
        }

    }
}
