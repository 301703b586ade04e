/*
 * Holds a level pack's unlock index and its gold found per level id.
 */
using System.Collections.Generic;

public class LevelPackData {
    public int unlockIndex;
    public Dictionary<string, int> goldFoundCountByLevelId = new Dictionary<string, int>();
}
