/*
 * Stores a replay as JSON together with its end result and parses it on demand.
 */
using System;
using Newtonsoft.Json;
using BravoNo;

[Serializable]
public class LightUserLevelReplay
{
	[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
	public string id;
	public string jsonReplay;
	public RoundResult.EndResult endResult;
	
	private Replay _replay;
	[JsonIgnore]
	public Replay Replay
	{
		get
		{
			// Parsed once and cached, so later changes to jsonReplay are not picked up.
			if (_replay == null)
			{
				_replay = jsonReplay.FromJSON<Replay>();
			}

			return _replay;
		}
	}
}
public static class LightUserLevelReplayExtensions
{
	/// <summary>
	/// Short-circuits, so the replay is parsed only when the JSON string is non-empty.
	/// </summary>
	public static bool IsEmpty(this LightUserLevelReplay self)
	{
		return self == null || 
				self.jsonReplay.IsEmpty() || 
				self.Replay.IsEmpty();
	}
}
