/*
 * Gives tests a fixed campaign response, built new on each read through an expression-bodied
 * property, so one test's changes never reach another.
 */
using System.Collections.Generic;

namespace KR2.Tests {
// Server responses for tests.
public static class StubDataProvider {
  // A campaign of one level pack ("level-pack-id") of one level ("level-id"), one gold found in each.
  public static RemoteCampaignManager.GetCampaignDataResponse FullCampaignDataResponse =>
      new RemoteCampaignManager.GetCampaignDataResponse {
          campaignIndex = new CampaignIndex {
              levelPackIndexes = new List<LevelPackIndex> {
                  new LevelPackIndex {
                      // The pack's id matches the key in progressByLevelPackId and the level's id
                      // the key in progressByLevelId, so lookups by these ids find the progress
                      // entries; goldFoundCount equals goldCount for both.
                      id = "level-pack-id",
                      name = "Level Pack",
                      goldCount = 1,
                      levelIndexes = new List<LevelIndex> { new LevelIndex { id = "level-id", name = "Level" } },
                  },
              },
          },
          campaignProgress = new CampaignProgress {
              progressByLevelPackId = new Dictionary<string, LevelPackProgress> {
                  ["level-pack-id"] = new LevelPackProgress { goldFoundCount = 1 },
              },
              progressByLevelId = new Dictionary<string, LevelProgress> {
                  ["level-id"] = new LevelProgress { goldFoundCount = 1 },
              },
          },
      };
}
}
