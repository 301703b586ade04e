/*
 * Per-level gold count and win time; wonAt is left out of the JSON while null.
 */
using System;

using Newtonsoft.Json;

[Serializable]
public class LevelProgress
{
    public int goldFoundCount;
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public DateTime? wonAt;
}
