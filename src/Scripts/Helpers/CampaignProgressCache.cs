/*
 * Keeps the player's campaign progress in one static object, keyed by pack id and by level id.
 * Callers either pass in a loaded CampaignProgress or let the getter create an empty one on first
 * use. The Set methods then change that object in place, and Clean discards it so the next access
 * starts empty.
 */
using System;
using System.Collections.Generic;
using BravoNo;

public static class CampaignProgressCache {
  private static CampaignProgress _campaignProgress;

  /// <summary>
  /// Lazily builds an empty progress with both dictionaries, so reads and writes never get a null
  /// object, even after Clean or after a null was cached.
  /// </summary>
  private static CampaignProgress campaignProgress {
    get {
      if (_campaignProgress == null) {
        _campaignProgress = new CampaignProgress {
          progressByLevelPackId = new Dictionary<string, LevelPackProgress>(),
          progressByLevelId = new Dictionary<string, LevelProgress>()
        };
      }
      return _campaignProgress;
    }
  }

  public static void CacheCampaignProgress(CampaignProgress campaignProgress) {
    _campaignProgress = campaignProgress;
  }

  public static LevelPackProgress GetLevelPackProgress(string levelPackId) {
    return campaignProgress.progressByLevelPackId.ContainsKey(levelPackId) ? campaignProgress.progressByLevelPackId[levelPackId] : null;
  }

  /// <summary>
  /// An existing entry is updated in place, so its other fields are kept. Otherwise a new entry is
  /// made that holds only the count.
  /// </summary>
  public static void SetLevelPackProgress(string levelPackId, int goldFoundCount) {
    if (campaignProgress.progressByLevelPackId.ContainsKey(levelPackId)) {
      campaignProgress.progressByLevelPackId[levelPackId].goldFoundCount = goldFoundCount;
    } else {
      campaignProgress.progressByLevelPackId[levelPackId] = new LevelPackProgress {
        goldFoundCount = goldFoundCount
      };
    }
  }

  public static LevelProgress GetLevelProgress(string levelId) {
    return campaignProgress.progressByLevelId.ContainsKey(levelId) ? campaignProgress.progressByLevelId[levelId] : null;
  }

  public static void SetLevelProgress(string levelId, int goldFoundCount, DateTime? wonAt) {
    if (campaignProgress.progressByLevelId.ContainsKey(levelId)) {
      campaignProgress.progressByLevelId[levelId].goldFoundCount = goldFoundCount;
    } else {
      campaignProgress.progressByLevelId[levelId] = new LevelProgress {
        goldFoundCount = goldFoundCount
      };
    }
    // A null wonAt leaves any earlier win time as it was, so a later update without a win keeps
    // the stored date.
    if (wonAt.HasValue) {
      campaignProgress.progressByLevelId[levelId].wonAt = wonAt;
    }
  }

  public static void Clean() {
    _campaignProgress = null;
  }
}
