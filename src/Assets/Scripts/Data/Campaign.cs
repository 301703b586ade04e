/*
 * Serializable campaign made of level packs with an optional publish time. It is publishable only
 * when it has at least one pack and every pack is complete.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

[Serializable]
public class Campaign
{
    public List<LevelPack> levelPacks;
    public DateTime? publishedAt;

    [JsonIgnore]
    public DateTime PublishedAt
    {
        // A null publish time reads as the default DateTime.
        get { return publishedAt ?? default; }
        set { publishedAt = value; }
    }

    public bool IsPublishable()
    {
        if (levelPacks.Count == 0) return false;
        foreach (var levelPack in levelPacks)
        {
            if (!levelPack.isComplete) return false;
        }
        return true;
    }
}
