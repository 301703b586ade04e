/*
 * Flattens a CampaignIndex into static lookups: pack and level dictionaries keyed by id, plus one
 * ordered list of level ids that sets the campaign's level sequence. CacheCampaignIndex fills
 * them. Every getter first checks HasCachedCampaignIndex and returns null when it is false. Clean
 * drops every lookup.
 */
using System.Collections.Generic;
using BravoNo;

public static class CampaignIndexCache {
  private static List<string> _levelIds;
  private static List<LevelPackIndex> _levelPackIndexes;
  private static Dictionary<string, LevelPackIndex> _levelPackIndexByLevelPackId;
  private static Dictionary<string, LevelIndex> _levelIndexByLevelId;

  public static List<LevelPackIndex> LevelPackIndexes => _levelPackIndexes;
  public static bool HasCachedCampaignIndex => !_levelIds.IsEmpty();

  /// <summary>
  /// A null index clears the cache. Otherwise the maps are rebuilt from scratch on each call, and a
  /// duplicate id keeps the last entry seen. Each LevelIndex also gets its pack's id written onto
  /// it, which changes the passed-in objects.
  /// </summary>
  public static void CacheCampaignIndex(CampaignIndex campaignIndex) {
    if (campaignIndex == null) {
      Clean();
      return;
    }
    _levelPackIndexes = campaignIndex.levelPackIndexes;
    _levelPackIndexByLevelPackId = new Dictionary<string, LevelPackIndex>();
    _levelIds = new List<string>();
    _levelIndexByLevelId = new Dictionary<string, LevelIndex>();
    foreach (LevelPackIndex levelPackIndex in campaignIndex.levelPackIndexes) {
      _levelPackIndexByLevelPackId[levelPackIndex.id] = levelPackIndex;
      // Level order follows pack order, then each pack's levelIds order. For packs p1 with levels
      // a and b, and p2 with level c, the list is a, b, c.
      _levelIds.AddRange(levelPackIndex.levelIds);
      foreach (LevelIndex levelIndex in levelPackIndex.levelIndexes) {
        _levelIndexByLevelId[levelIndex.id] = levelIndex;
        levelIndex.levelPackId = levelPackIndex.id;
      }
    }
  }

  public static LevelPackIndex GetLevelPackIndex(string levelPackId) {
    return !HasCachedCampaignIndex ? null : _levelPackIndexByLevelPackId.ContainsKey(levelPackId) ? _levelPackIndexByLevelPackId[levelPackId] : null;
  }

  public static LevelIndex GetLevelIndex(string levelId) {
    return !HasCachedCampaignIndex ? null : _levelIndexByLevelId.ContainsKey(levelId) ? _levelIndexByLevelId[levelId] : null;
  }

  public static string FirstCampaignLevelId() {
    return HasCachedCampaignIndex ? _levelIds[0] : null;
  }

  public static string CampaignLevelIdAfter(string levelId) {
    if (!HasCachedCampaignIndex) {
      return null;
    }
    // IndexOf returns the first match, or -1 when the id is absent. With ids a, b, c, the level
    // after b is c. Asking for the level after c, which is the last, or after an unknown id
    // returns null.
    int index = _levelIds.IndexOf(levelId);
    return index == _levelIds.LastIndex() || index < 0 ? null : _levelIds[index + 1];
  }

  public static void Clean() {
    _levelIds = null;
    _levelPackIndexes = null;
    _levelPackIndexByLevelPackId = null;
    _levelIndexByLevelId = null;
  }
}
