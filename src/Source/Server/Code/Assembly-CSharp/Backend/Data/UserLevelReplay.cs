/*
 * Records one attempt at a level: the replay serialized to JSON, summary numbers derived from that
 * replay, and the end result and gold count passed in by the caller.
 */
using Newtonsoft.Json;
using System;
using UnityEngine;

[Serializable]
public class UserLevelReplay : LightUserLevelReplay
{
    #region Required Fields

    public int tickDuration;

    public int stepCount;

    public int goldFoundCount;

    #endregion

    public UserLevelReplay() { }

    #region Constructors

    public UserLevelReplay(Replay replay, RoundResult.EndResult endResult, int goldFoundCount)
    {
        jsonReplay = replay.ToJSON();
        // Duration is the tick of the last input, not a separate elapsed time, and stepCount is
        // the number of inputs.
        tickDuration = replay.LastInputTick;
        stepCount = replay.inputs.Count;
        this.endResult = endResult;
        this.goldFoundCount = goldFoundCount;
    }

    #endregion
    #region Properties

    [JsonIgnore]
    public string Description { get { return string.Format("[tickDuration: {0}, stepCount: {1}, endResult: {2}, goldFoundCount: {3}]", tickDuration, stepCount, endResult, goldFoundCount); } }

    #endregion
}
