// Stand-in for spine-csharp's Spine.AnimationState and Spine.TrackEntry: timed tracks of animations (no poses).
using System;
using System.Collections.Generic;

namespace Spine
{
	public class AnimationState
	{
		public delegate void TrackEntryDelegate(TrackEntry trackEntry);
		public delegate void TrackEntryEventDelegate(TrackEntry trackEntry, Event e);

		readonly SkeletonData _data;
		readonly ExposedList<TrackEntry> _tracks = new ExposedList<TrackEntry>();
		readonly List<Event> _fired = new List<Event>();
		readonly List<Action> _queue = new List<Action>();
		bool _draining;

		internal AnimationState(SkeletonData data) => _data = data;

		public ExposedList<TrackEntry> Tracks => _tracks;

		public TrackEntry GetCurrent(int trackIndex) => trackIndex < _tracks.Count ? _tracks.Items[trackIndex] : null;

		// Advances the tracks' times; a queued entry takes over once its delay has passed on the current one.
		internal void Update(float delta)
		{
			for (int i = 0; i < _tracks.Count; i++)
			{
				var current = _tracks.Items[i];
				if (current == null)
					continue;
				current._animationLast = current._nextAnimationLast;
				current._trackLast = current._nextTrackLast;
				float currentDelta = delta * current.TimeScale;
				if (current._delay > 0)
				{
					current._delay -= currentDelta;
					if (current._delay > 0)
						continue;
					currentDelta = -current._delay;
					current._delay = 0;
				}
				var next = current._next;
				if (next != null && current._trackLast >= next._delay)
				{
					// The leftover time carries over to the next entry.
					next.TrackTime = current.TimeScale == 0 ? 0 : ((current._trackLast - next._delay) / current.TimeScale + delta) * next.TimeScale;
					next._delay = 0;
					SetCurrent(i, next);
				}
				current.TrackTime += currentDelta;
			}
			Drain();
		}

		// Fires the events passed since the last Apply, and Complete when an entry ends (each loop, if looping).
		public bool Apply(Skeleton skeleton)
		{
			bool applied = false;
			for (int i = 0; i < _tracks.Count; i++)
			{
				var entry = _tracks.Items[i];
				if (entry == null || entry._delay > 0)
					continue;
				applied = true;
				float animationTime = entry.AnimationTime, end = entry.AnimationEnd;
				_fired.Clear();
				foreach (var timeline in entry.Animation.Timelines)
					(timeline as EventTimeline)?.Fire(entry._animationLast, animationTime, _fired);
				float trackLastWrapped = entry._trackLast % end;
				int e = 0;
				for (; e < _fired.Count && _fired[e].Time >= trackLastWrapped; e++)
					if (_fired[e].Time <= end)
						Enqueue(entry, _fired[e]);
				bool complete = entry._loop
					? end == 0 || trackLastWrapped > entry.TrackTime % end
					: animationTime >= end && entry._animationLast < end;
				if (complete)
					Enqueue(entry.OnComplete);
				for (; e < _fired.Count; e++)
					Enqueue(entry, _fired[e]);
				entry._nextAnimationLast = animationTime;
				entry._nextTrackLast = entry.TrackTime;
			}
			Drain();
			return applied;
		}

		public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
		{
			return SetAnimation(trackIndex, FindAnimation(animationName), loop);
		}

		internal TrackEntry SetAnimation(int trackIndex, Animation animation, bool loop)
		{
			var current = ExpandToIndex(trackIndex);
			if (current != null)
				current._next = null;
			var entry = new TrackEntry(trackIndex, animation, loop);
			SetCurrent(trackIndex, entry);
			Drain();
			return entry;
		}

		// Queues an entry after the last on the track; delay <= 0 means when the last one completes (plus delay).
		public TrackEntry AddAnimation(int trackIndex, string animationName, bool loop, float delay)
		{
			var animation = FindAnimation(animationName);
			var last = ExpandToIndex(trackIndex);
			while (last != null && last._next != null)
				last = last._next;
			var entry = new TrackEntry(trackIndex, animation, loop);
			if (last == null)
			{
				SetCurrent(trackIndex, entry);
				Drain();
			}
			else
			{
				last._next = entry;
				// spine-csharp also subtracts the mix duration between the two animations from
				// this delay. This stub leaves that out, so the next entry starts exactly at the
				// end.
				if (delay <= 0)
				{
					float duration = last.AnimationEnd;
					if (duration == 0)
						delay = last.TrackTime;
					else if (last._loop)
						delay += duration * (1 + (int)(last.TrackTime / duration));
					else
						delay += Math.Max(duration, last.TrackTime);
				}
			}
			entry._delay = delay;
			return entry;
		}

		public void ClearTrack(int trackIndex)
		{
			if (trackIndex >= _tracks.Count || _tracks.Items[trackIndex] == null)
				return;
			var current = _tracks.Items[trackIndex];
			_tracks.Items[trackIndex] = null;
			current._next = null;
			Enqueue(current.OnEnd);
			Drain();
		}

		public void ClearTracks()
		{
			bool draining = _draining;
			_draining = true;
			for (int i = 0; i < _tracks.Count; i++)
				ClearTrack(i);
			_tracks.Clear();
			_draining = draining;
			Drain();
		}

		Animation FindAnimation(string animationName)
		{
			var animation = _data.FindAnimation(animationName);
			if (animation == null)
				throw new ArgumentException("Animation not found: " + animationName, "animationName");
			return animation;
		}

		TrackEntry ExpandToIndex(int index)
		{
			if (index < _tracks.Count)
				return _tracks.Items[index];
			while (_tracks.Count <= index)
				_tracks.Add(null);
			return null;
		}

		void SetCurrent(int index, TrackEntry entry)
		{
			var from = ExpandToIndex(index);
			_tracks.Items[index] = entry;
			if (from != null)
				Enqueue(from.OnEnd);
		}

		void Enqueue(Action callback) => _queue.Add(callback);
		void Enqueue(TrackEntry entry, Event e) => _queue.Add(() => entry.OnEvent(e));

		// Runs the queued callbacks after the state is consistent; callbacks may set animations (queued in turn).
		void Drain()
		{
			if (_draining)
				return;
			_draining = true;
			try
			{
				for (int i = 0; i < _queue.Count; i++)
					_queue[i]();
			}
			finally
			{
				_queue.Clear();
				_draining = false;
			}
		}
	}

	public class TrackEntry
	{
		internal TrackEntry _next;
		internal readonly bool _loop;
		internal float _delay, _animationLast = -1, _nextAnimationLast = -1, _trackLast = -1, _nextTrackLast = -1;

		internal TrackEntry(int trackIndex, Animation animation, bool loop)
		{
			TrackIndex = trackIndex;
			Animation = animation;
			AnimationEnd = animation.Duration;
			_loop = loop;
		}

		public int TrackIndex { get; }
		public Animation Animation { get; }
		public float TrackTime { get; set; }
		public float TimeScale { get; set; } = 1;
		public float AnimationEnd { get; }
		/// <summary>
		/// This is only stored and no crossfade happens, whereas spine-csharp mixes from the
		/// previous entry over this duration.
		/// </summary>
		public float MixDuration { get; set; }

		// The time within the animation: wrapped when looping, else held at the end.
		public float AnimationTime
		{
			get
			{
				if (!_loop)
					return Math.Min(TrackTime, AnimationEnd);
				return AnimationEnd == 0 ? 0 : TrackTime % AnimationEnd;
			}
		}

		/// <summary>
		/// spine-csharp's TrackEntry also raises Start, Interrupt and Dispose. This stub has only
		/// these three events, so those never fire.
		/// </summary>
		public event AnimationState.TrackEntryDelegate Complete;
		public event AnimationState.TrackEntryDelegate End;
		public event AnimationState.TrackEntryEventDelegate Event;

		internal void OnComplete() => Complete?.Invoke(this);
		internal void OnEnd() => End?.Invoke(this);
		internal void OnEvent(Spine.Event e) => Event?.Invoke(this, e);

	}
}
