/*
 * Plays the first of two published campaign levels and checks what a win records. The starting
 * campaign level moves from the first level to the second, and the cached progress counts the gold
 * for both the level and its pack. The win modal's tip controls stay hidden, and its action button
 * loads the second level. The campaign index and progress must be cached before playing, as the
 * hub does after signing in.
 */
using System.Collections;
using BravoNo;
using BravoNo.UI;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.TestTools;
using Object = UnityEngine.Object;

namespace KR2.Tests
{
    // The campaign: a level won records the player's progress (cached campaign progress, the next level to
    // start from), the win modal has no tipping, and Next plays the following campaign level.
    public class CampaignPlayTests : PlaySceneFixture
    {
        Level[] _levels;

        [SetUp]
        public void PublishCampaign()
        {
            StartServer();
            // Rabbit, gold, cage key and cage in a row, so three moves east collect the gold and
            // the key and then win at the cage.
            var first = LevelWith(6, GroundTile(0, 0, "rabbit"), GroundTile(1, 0, "gold", "gold-1"), GroundTile(2, 0, "key_cage_lock_metal"),
                GroundTile(3, 0, "cage_lock_metal"));
            first.isCampaign = true;
            var second = LevelWith(4, GroundTile(0, 0, "rabbit"), GroundTile(1, 0, "cage_lock_metal"));
            second.isCampaign = true;
            // The returned levels are used in the order given: _levels[0] is played first, and
            // _levels[1] is expected next.
            _levels = new ServerAccount(server, "admin").PublishCampaign(first, second);
            new ServerAccount(server, "player");
        }

        [UnityTest]
        public IEnumerator CampaignLevel_WonThenNext()
        {
            // Signed in in the hub, with the campaign data cached as the hub does after a log in.
            OpenScene<MasterLevelScene>();
            yield return SignIn("player");
            bool ready = false;
            new GameObject("Campaign").AddComponent<RemoteCampaignManager>().GetCampaignData(null, (data, e, s) =>
            {
                CampaignIndexCache.CacheCampaignIndex(data.campaignIndex);
                CampaignProgressCache.CacheCampaignProgress(data.campaignProgress);
                ready = true;
            });
            yield return Until(() => ready);
            Assert.AreEqual(_levels[0].id, CampaignIndexCache.FirstCampaignLevelId());

            RemoteLevelManager.PlayLevelResponse play = null;
            // Asks the hub scene's level manager for a play response, which
            // TransitionToCampaignGameplayScene needs.
            Object.FindObjectOfType<MasterLevelScene>().levelManager.PlayLevel(_levels[0].id, null, (response, error, status) => play = response);
            yield return Until(() => play != null);
            SceneTransitioner.TransitionToCampaignGameplayScene(play);
            yield return Until(() => Object.FindObjectOfType<CampaignPlayScene>()?.level != null, 10);
            var scene = Object.FindObjectOfType<CampaignPlayScene>();
            // The starting campaign level is already set to the level being played before any
            // move.
            Assert.AreEqual(_levels[0].id, User.Current.userData.startingCampaignLevelId);
            yield return UntilSpawned();
            for (int i = 0; i < 3; i++)
            {
                yield return Move(scene.gameplayManager, Direction.East);
            }
            yield return Until(() => ModalDisplayer.SceneInstance.IsDisplayingModal, 3);
            Assert.IsFalse(Object.FindObjectOfType<WinLevelModalContent>().tipGrouper.activeSelf);
            Assert.AreEqual(_levels[1].id, User.Current.userData.startingCampaignLevelId);
            // The progress cache fills in after the modal appears, so the test waits for it before
            // reading counts.
            yield return Until(() => CampaignProgressCache.GetLevelProgress(_levels[0].id) != null);
            Assert.AreEqual(1, CampaignProgressCache.GetLevelProgress(_levels[0].id).goldFoundCount);
            var packId = CampaignIndexCache.GetLevelIndex(_levels[0].id).levelPackId;
            Assert.AreEqual(1, CampaignProgressCache.GetLevelPackProgress(packId).goldFoundCount);

            PressButton("ActionButton");
            // Waits until the old scene is destroyed (Unity's null check) and a new campaign scene
            // has a level.
            yield return Until(() => scene == null && Object.FindObjectOfType<CampaignPlayScene>()?.level != null, 10);
            Assert.AreEqual(_levels[1].id, Object.FindObjectOfType<CampaignPlayScene>().level.id);
        }
    }
}
