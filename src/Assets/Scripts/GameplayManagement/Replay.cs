/*
 * Holds a replay as a random seed plus two tick-stamped lists: directional inputs, and game-state
 * hashes that can be compared against a re-run. Per-tick lookups use private dictionaries built
 * lazily from those lists on the first query. NextTickAfter walks the sorted input ticks, which
 * are built together with the input dictionary, so GetReplayInput must be called before it.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using BravoNo;

[System.Serializable]
public class Replay
{
	/// <summary>
	/// One recorded direction change, stamped with its tick and the state hash captured at that
	/// moment.
	/// </summary>
	[System.Serializable]
	public class Input
	{
		public Direction direction;
		public int tick;
		public int stateHash;

		public Input() {}

		public Input( Direction direction, int tick, int stateHash )
		{
			this.direction = direction;
			this.tick = tick;
			this.stateHash = stateHash;
		}

		/// <summary>
		/// Readable text form; JsonIgnore keeps this computed value out of the serialized data.
		/// </summary>
		[JsonIgnore]
		public string Description => $"[{tick} - {direction} - {stateHash}]";
	}

	[System.Serializable]
	public class StateHash
	{
		public int tick;
		public int stateHash;

		public StateHash() {}

		public StateHash( int tick, int stateHash )
		{
			this.tick = tick;
			this.stateHash = stateHash;
		}

        [JsonIgnore]
        public string Description => $"[{tick} - {stateHash}]";
    }

    public List<Input> inputs = new List<Input>();
	public List<StateHash> stateHashes = new List<StateHash>();
	public int randomSeed;
	private Dictionary<int, Input> _replayInputByTick = new Dictionary<int, Input>();
	private Dictionary<int, StateHash> _replayStateHashByTick = new Dictionary<int, StateHash>();
	private List<int> _sortedTicks;

    [JsonIgnore]
    public int FirstInputTick => inputs.IsEmpty() ? 0 : inputs[0].tick;

    [JsonIgnore]
    public int LastInputTick => inputs.IsEmpty() ? 0 : inputs.Last().tick;

	public void RecordInput( Direction direction, int tick, int stateHash )
	{
		inputs.Add( new Input( direction, tick, stateHash ) );
	}
	
	public Input GetReplayInput( int tick )
	{
		// The cache is built only while the dictionary is empty. Inputs recorded after the first
		// lookup are not seen, and a replay with no inputs rebuilds on every call.
		if ( _replayInputByTick.IsEmpty() )
		{
			CacheInputsByTick();
		}

		return _replayInputByTick.ContainsKey( tick ) ? _replayInputByTick[tick] : null;
	}

	private void CacheInputsByTick()
	{
		_replayInputByTick.Clear();
		foreach ( var replayInput in inputs )
		{
			// When two inputs share a tick, the later one in the list replaces the earlier one.
			_replayInputByTick[replayInput.tick] = replayInput;
		}

		_sortedTicks = _replayInputByTick.Keys.ToList();
		_sortedTicks.Sort();
	}

	public int? NextTickAfter( int tick )
	{
		// Uses the sorted ticks filled by CacheInputsByTick. With ticks 5, 12 and 30, an argument
		// of 12 gives 30, while 30 (the last tick) and 7 (not an input tick) both give null.
		var tickIndex = _sortedTicks.IndexOf( tick );
		return ( tickIndex == _sortedTicks.LastIndex() || tickIndex < 0 ) ? null : (int?) _sortedTicks[tickIndex+1];
	}

	public void RecordStateHash( int tick, int stateHash )
	{
		stateHashes.Add( new StateHash( tick, stateHash ) );
	}
	
	public StateHash GetStateHash( int tick )
	{
		// Same lazy, build-once rule as the input cache.
		if ( _replayStateHashByTick.IsEmpty() )
		{
			CacheStateHashByTick();
		}

		return _replayStateHashByTick.ContainsKey( tick ) ? _replayStateHashByTick[tick] : null;
	}

	private void CacheStateHashByTick()
	{
		_replayStateHashByTick.Clear();
		foreach ( var stateHashEntry in stateHashes )
		{
			_replayStateHashByTick[stateHashEntry.tick] = stateHashEntry;
		}
	}
}

public static class ReplayExtensions
{
	public static bool IsEmpty( this Replay self )
	{
		// A null replay or a null input list counts as empty, so callers need no separate null
		// check.
		return self == null || self.inputs == null || self.inputs.IsEmpty();
	}
}
