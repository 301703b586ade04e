/*
 * Extends Spine's SkeletonAnimation with shortcuts for playing, clearing and pausing tracks, and
 * with queries that turn animation data into per-tick tables. Seconds become ticks by dividing by
 * Time.fixedDeltaTime and rounding, so the tables line up with code that advances once per fixed
 * update. FindAnimation and FindBoneIndex read the live skeleton data when a Skeleton exists and
 * fall back to the data asset otherwise, so the tick queries also work before the skeleton is
 * built.
 */
using System.Collections.Generic;
using UnityEngine;
using Spine;
using Spine.Unity;

namespace BravoNo {
    public static class SkeletonAnimationExtensions {
        /// <summary>
        /// Offsets of x and y inside one frame of a Spine timeline's Frames array; the frame time
        /// sits at offset 0.
        /// </summary>
        private const int XAxis = 1;
        private const int YAxis = 2;

        public static TrackEntry SetAnimation(this SkeletonAnimation self, int track, string animationName) {
            return self.SetAnimation(track, animationName, false);
        }

        /// <summary>
        /// Completion is attached to the entry's Complete event, so it runs when Spine raises that
        /// event for this entry, not when SetAnimation returns.
        /// </summary>
        public static TrackEntry SetAnimation(this SkeletonAnimation self, int track, string animationName, System.Action Completion) {
            TrackEntry entry = self.SetAnimation(track, animationName, false);
            if (Completion != null) {
                entry.Complete += delegate (TrackEntry arg) {
                    Completion();
                };
            }

            return entry;
        }

        public static TrackEntry SetAnimation(this SkeletonAnimation self, int track, string animationName, bool loop) {
            return self.state.SetAnimation(track, animationName, loop);
        }

        public static void ClearAnimation(this SkeletonAnimation self) {
            if (self.state != null) {
                self.state.ClearTracks();
            }
        }

        public static void ClearAnimation(this SkeletonAnimation self, int track) {
            if (self.state != null) {
                self.state.ClearTrack(track);
            }
        }

        /// <summary>
        /// Pauses all tracks at once through the component time scale; resuming writes 1, not
        /// whatever time scale was set before.
        /// </summary>
        public static void SetPaused(this SkeletonAnimation self, bool isPaused) {
            self.timeScale = isPaused ? 0 : 1;
        }

        /// <summary>
        /// Pauses only the entry currently on the track and does nothing when the track is empty;
        /// entries queued after it keep their own time scale.
        /// </summary>
        public static void SetPaused(this SkeletonAnimation self, int track, bool isPaused) {
            TrackEntry entry = self.AnimationState.GetCurrent(track);
            if (entry != null) {
                entry.TimeScale = isPaused ? 0 : 1;
            }
        }

        /// <summary>
        /// Returns null when the animation is not found; otherwise a 1.0 s animation with a 0.02 s
        /// fixed step gives 50 ticks.
        /// </summary>
        public static int? DurationInTicks(this SkeletonAnimation self, string animationName) {
            Animation animation = self.FindAnimation(animationName);
            if (animation == null) {
                return null;
            }

            return Mathf.RoundToInt(animation.Duration / Time.fixedDeltaTime);
        }

        /// <summary>
        /// Names with no matching animation are left out of the dictionary rather than mapped to a
        /// default.
        /// </summary>
        public static Dictionary<string, int> DurationInTicksByAnimationName(this SkeletonAnimation self, IEnumerable<string> animationNames) {
            Dictionary<string, int> durationInTicksByAnimationName = new Dictionary<string, int>();
            foreach (string animationName in animationNames) {
                int? durationInTicks = self.DurationInTicks(animationName);
                if (durationInTicks.HasValue) {
                    durationInTicksByAnimationName[animationName] = durationInTicks.GetValueOrDefault();
                }
            }

            return durationInTicksByAnimationName;
        }

        /// <summary>
        /// Only timelines whose runtime type is exactly EventTimeline are read, and a null
        /// eventName keeps every event. Events that round to the same tick overwrite each other,
        /// the later one in the timeline winning.
        /// </summary>
        public static Dictionary<int, Event> EventByTick(this SkeletonAnimation self, string animationName, string eventName = null) {
            Dictionary<int, Event> eventByTick = new Dictionary<int, Event>();

            Animation animation = self.FindAnimation(animationName);
            foreach (Timeline timeline in animation.Timelines) {
                if (timeline.GetType() == typeof(EventTimeline)) {
                    EventTimeline eventTimeline = timeline as EventTimeline;
                    foreach (Event aEvent in eventTimeline.Events) {
                        if (eventName == null || aEvent.Data.Name == eventName) {
                            int tick = Mathf.RoundToInt(aEvent.Time / Time.fixedDeltaTime);
                            eventByTick[tick] = aEvent;
                        }
                    }
                }
            }

            return eventByTick;
        }

        /// <summary>
        /// Builds a bone's translate keys indexed by tick, scaled by the root bone's scale times
        /// the first-frame x and y of each scale timeline on bone index 0. Returns null when the
        /// animation is missing or the bone has no translate frames.
        /// </summary>
        public static Dictionary<int, Vector2> PositionByTick(this SkeletonAnimation self, string animationName, string boneName) {
            Dictionary<int, Vector2> positionByTick = new Dictionary<int, Vector2>();

            var animation = self.FindAnimation(animationName);
            if (animation == null) {
                return null;
            }

            int rootIndex = self.FindBoneIndex(boneName);
            float xFactor = self.skeleton.RootBone.ScaleX;
            float yFactor = self.skeleton.RootBone.ScaleY;
            foreach (Timeline timeline in animation.Timelines) {
                if (timeline.GetType() == typeof(TranslateTimeline)) {
                    TranslateTimeline translateTimeline = timeline as TranslateTimeline;
                    if (translateTimeline.BoneIndex == rootIndex) {
                        for (int frameIndex = 0; frameIndex < translateTimeline.FrameCount; frameIndex++) {
                            /*
                             * From Spine documentation: For synchronization and should not be accessed at this level
                             * frames[frame] = time, frames[frame + 1] = x, frames[frame + 2] = y
                             */
                            int frameAddress = frameIndex * 3;
                            // Each frame takes three floats, so frame 2 starts at 6; a frame time
                            // of 0.5 s with a 0.02 s step lands on tick 25.
                            int tick = Mathf.RoundToInt(translateTimeline.Frames[frameAddress] / Time.fixedDeltaTime);
                            float x = translateTimeline.Frames[frameAddress + XAxis];
                            float y = translateTimeline.Frames[frameAddress + YAxis];
                            positionByTick[tick] = new Vector2(x, y);
                        }
                    }
                } else if (timeline.GetType() == typeof(ScaleTimeline)) {
                    ScaleTimeline scaleTimeline = (timeline as ScaleTimeline);
                    // Only the first frame of the scale timeline is used, and every matching scale
                    // timeline multiplies into the factors.
                    if (scaleTimeline.BoneIndex == 0) {
                        xFactor *= scaleTimeline.Frames[XAxis];
                        yFactor *= scaleTimeline.Frames[YAxis];
                    }
                }
            }

            if (positionByTick.Count == 0) {
                return null;
            }

            // Scaling happens after the loop so factors from scale timelines listed after the
            // translate timeline still apply.
            var ticks = new List<int>(positionByTick.Keys);
            foreach (int tick in ticks) {
                var position = positionByTick[tick];
                positionByTick[tick] = new Vector2(
                    position.x * xFactor,
                    position.y * yFactor);
            }

            return positionByTick;
        }

        public static Animation FindAnimation(this SkeletonAnimation self, string animationName) {
            Animation animation = (self.Skeleton != null)
                ? self.Skeleton.Data.FindAnimation(animationName)
                : self.SkeletonDataAsset.GetSkeletonData(true).FindAnimation(animationName);
            return animation;
        }

        public static int FindBoneIndex(this SkeletonAnimation self, string boneName) {
            int boneIndex = (self.Skeleton != null)
                ? self.Skeleton.Data.FindBoneIndex(boneName)
                : self.SkeletonDataAsset.GetSkeletonData(true).FindBoneIndex(boneName);
            return boneIndex;
        }

        /// <summary>
        /// Returns null when nothing is playing on the track.
        /// </summary>
        public static string CurrentAnimationName(this SkeletonAnimation self, int track) {
            TrackEntry entry = self.state.GetCurrent(track);
            if (entry != null) {
                return entry.Animation.Name;
            }

            return null;
        }
    }
}
