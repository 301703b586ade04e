/*
 * Stores one user's progress on one level, serialized to JSON with unset nullable timestamps and
 * counters left out. goldFoundMask packs which gold pieces were found into bits, and
 * GoldIndexesFound unpacks it into a list of indices.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class UserLevelData
{
    #region Required Fields

    public string id;

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public Nullable<DateTime> wonAt;
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public Nullable<DateTime> hintUsedAt;
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public Nullable<DateTime> skippedAt;

    public int goldFoundMask;

    public int plays;
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public Nullable<int> playsUntilWin;

    public int timePlayed;
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public Nullable<int> timePlayedUntilWin;
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public Nullable<int> bestTime;

    public int rating;

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public Nullable<int> builderTip;

    #endregion

    public List<int> GoldIndexesFound()
    {
        var goldIndexesFound = new List<int>();
        // A zero mask skips the loop and returns an empty list.
        if (goldFoundMask != 0)
        {
            // Only bits 0 to 2 are read, so higher bits are ignored. For example, mask 5 (binary
            // 101) yields [0, 2], and mask 8 yields an empty list.
            for (int i = 0; i < 3; i++)
            {
                var bitMask = 1 << i;
                if ((goldFoundMask & bitMask) != 0)
                {
                    goldIndexesFound.Add(i);
                }
            }
        }
        return goldIndexesFound;
    }
}
