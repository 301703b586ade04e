/*
 * Pairs a Spine track entry with the Unity coroutine tied to it and reports the animation time
 * left, e.g. AnimationEnd 2.0 and AnimationTime 0.5 give 1.5.
 */
using UnityEngine;
using Spine;

namespace BravoNo {
    public class CoroutineTrackEntry {
        public TrackEntry trackEntry;
        public Coroutine coroutine;

        public CoroutineTrackEntry(TrackEntry trackEntry, Coroutine coroutine) {
            this.trackEntry = trackEntry;
            this.coroutine = coroutine;
        }

        public float TimeRemaining {
            get {
                return trackEntry.AnimationEnd - trackEntry.AnimationTime;
            }
        }
    }
}
