/*
 * Serializable progress lookup tables, keyed by level pack id and by level id.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class CampaignProgress
{
    public Dictionary<string, LevelPackProgress> progressByLevelPackId;
    public Dictionary<string, LevelProgress> progressByLevelId;
}
