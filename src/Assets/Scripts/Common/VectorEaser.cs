/*
 * Interpolates a vector from start to end using the eased progress kept by the Easer base class.
 * Update advances that progress by the given ticks and snaps exactly to end once complete.
 * AnimateLoopRoutine plays a to-easer and then a fro-easer in turn at fixed-update pace, for as
 * long as the transform exists.
 */
using System.Collections;
using UnityEngine;

namespace BravoNo {
	// Eases between two vectors
	public class VectorEaser: Easer {
		public Vector3 start;
		public Vector3 end;
		public Vector3 current;

		public VectorEaser(Vector3 from, Vector3 to, float duration, EaseFunction easeFunction): 
			base(duration, easeFunction) {
			current = start = from;
			end = to;
		}

		/// <summary>
		/// This constructor assigns none of start, end or current.
		/// </summary>
		public VectorEaser(EaserStruct easerStruct) : base(easerStruct) {
		}

		public Vector3 Update(float ticks) {
			UpdateProgress(ticks);
			current = IsComplete() ? end : PositionAtProgress(easedProgress);
			return current;
		}

		Vector3 PositionAtProgress(float progressPct) {
			Vector3 distanceOfCurrentTick = end - start;
			// E.g. start (0,0,0), end (4,2,0) and progress 0.5 give (2,1,0) before rounding.
			Vector3 nextTickPosition = distanceOfCurrentTick * progressPct;
			return (start + nextTickPosition).Round(2);
		}
 
		public Vector3 FuturePosition(float ticksFromNow) {
			float futureProgress = FutureEasedProgress(ticksFromNow);
			return PositionAtProgress(futureProgress);
		}

		public Direction Direction() {
			// Only x and y count; the cast to Vector2 drops z.
			return ((Vector2)(end - start)).ToDirection();
		}

		/// <summary>
		/// Also ignores z, as both vectors convert to Vector2.
		/// </summary>
		public float Distance() {
			return Vector2.Distance(start, end);
		}

		public static IEnumerator AnimateLoopRoutine(VectorEaser toEaser, VectorEaser froEaser, Transform transform, System.Action<Vector3> UpdateCallback) {
			while (transform != null) {
				while (transform != null && !toEaser.IsComplete()) {
					UpdateCallback(toEaser.Update(1));
					yield return new WaitForFixedUpdate();
				}

				// Resetting elapsed after each run lets the same easer play again on the next lap.
				toEaser.elapsed = 0;
				while (transform != null && !froEaser.IsComplete()) {
					UpdateCallback(froEaser.Update(1));
					yield return new WaitForFixedUpdate();
				}

				froEaser.elapsed = 0;
			}
		}
	}
}
