/*
 * Tracks elapsed ticks toward a duration and maps the clamped fraction through an ease curve
 * chosen by the enum. Several enum names share one curve. EaserStruct carries the same three
 * fields, so an easer rebuilt from ToStruct keeps its progress.
 */
using System;

namespace BravoNo {
	public enum EaseFunction {
		Linear,
		QuadraticIn,
		QuadraticOut,
		EaseIn,
		EaseOut,
		SmoothStart2,
		SmoothStop2,
		SmoothOut,
		SineInOut,
		SoftStartAndEnd,
		ExpoOut,
		EaseInOutCirc,
	}

	// The timing part of an easer, as sent over the network.
	[Serializable]
	public struct EaserStruct {
		public float tickDuration;
		public float elapsed;
		public EaseFunction easeFunction;
	}

	// Eases a progress from 0 to 1 over a number of ticks
	public class Easer {
		public float tickDuration;
		public float elapsed;
		public EaseFunction easeFunction;

		public Easer(float tickDuration, EaseFunction easeFunction) {
			this.tickDuration = tickDuration;
			this.easeFunction = easeFunction;
		}

		public Easer(EaserStruct easerStruct) : this(easerStruct.tickDuration, easerStruct.easeFunction) {
			elapsed = easerStruct.elapsed;
		}

		public float progress {
			get { return ProgressAt(elapsed); }
		}

		public float easedProgress {
			get { return Ease(easeFunction, progress); }
		}

		public void UpdateProgress(float ticks) {
			// Elapsed time is capped at the duration, so ticks added after completion change
			// nothing. Negative ticks can still lower it.
			elapsed = Math.Min(elapsed + ticks, tickDuration);
		}

		public bool IsComplete() {
			return elapsed >= tickDuration;
		}

		public float TicksUntilComplete() {
			return Math.Max(0, tickDuration - elapsed);
		}

		public float FutureEasedProgress(float ticksFromNow) {
			return Ease(easeFunction, ProgressAt(elapsed + ticksFromNow));
		}

		public EaserStruct ToStruct() {
			return new EaserStruct { tickDuration = tickDuration, elapsed = elapsed, easeFunction = easeFunction };
		}

		float ProgressAt(float ticks) {
			// A zero or negative duration counts as done, with progress 1. Otherwise, for example,
			// 20 of 50 ticks gives 0.4, and anything past the end clamps to 1.
			return tickDuration <= 0 ? 1 : Math.Max(0, Math.Min(1, ticks / tickDuration));
		}

		public static float Ease(EaseFunction easeFunction, float t) {
			switch (easeFunction) {
				case EaseFunction.QuadraticIn:
				case EaseFunction.EaseIn:
				case EaseFunction.SmoothStart2:
					return t * t;
				case EaseFunction.QuadraticOut:
				case EaseFunction.EaseOut:
				case EaseFunction.SmoothStop2:
				case EaseFunction.SmoothOut:
					return Easing.Quadratic.Out(t);
				case EaseFunction.SineInOut:
					return (float)(1 - Math.Cos(Math.PI * t)) / 2;
				case EaseFunction.SoftStartAndEnd:
					// Smoothstep: t = 0.25 gives 0.0625 × 2.5 = 0.15625, and t = 0.5 gives 0.5.
					return t * t * (3 - 2 * t);
				case EaseFunction.ExpoOut:
					// At t = 1 it returns exactly 1, because 1 - 2^-10 would stop just short.
					return t >= 1 ? 1 : 1 - (float)Math.Pow(2, -10 * t);
				case EaseFunction.EaseInOutCirc:
					// Two quarter circles meet at t = 0.5, where both halves give 0.5.
					return t < 0.5f
						? (1 - (float)Math.Sqrt(1 - 4 * t * t)) / 2
						: (1 + (float)Math.Sqrt(1 - Math.Pow(2 - 2 * t, 2))) / 2;
				default:
					return t;
			}
		}
	}
}
