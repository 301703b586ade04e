/*
 * Groups the replays of one level session and keeps their combined tick and step totals.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class UserLevelSession
{
    #region Required Fields

    public List<UserLevelReplay> replays;
    public int tickDuration;
    public int stepCount;

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public string username;

    #endregion

    public UserLevelSession() { }

    public UserLevelSession(List<UserLevelReplay> replays)
    {
        this.replays = replays;
        this.tickDuration = 0;
        // Totals are sums over the list; for example, replays of 100 and 250 ticks give 350. A
        // null list throws here, and an empty one leaves both totals at 0.
        this.stepCount = 0; foreach (var replay in replays)
        {
            tickDuration += replay.tickDuration;
            stepCount += replay.stepCount;
        }
    }
}
