/*
 * Eases one float between start and end over a tick count on top of the Easer base: Update
 * advances progress and stores the value in current, and FuturePosition predicts a later value
 * without changing any state.
 */
namespace BravoNo {
    public class FloatEaser : Easer {
        public float start;
        public float end;
        public float current;

        public FloatEaser(float startScale, float endScale, float tickDuration, EaseFunction easeFunction) :
            base(tickDuration, easeFunction) {
            current = start = startScale;
            end = endScale;
        }

        /// <summary>
        /// Only the base is set up here, so start, end and current stay 0 until assigned.
        /// </summary>
        public FloatEaser(EaserStruct easerStruct) : base(easerStruct) {
        }

        public float Update(float ticks) {
            UpdateProgress(ticks);
            // Once complete the value is end exactly, not the interpolated and rounded position.
            current = IsComplete() ? end : PositionAtProgress(easedProgress);
            return current;
        }

        private float PositionAtProgress(float progressPct) {
            float fullDistance = end - start;
            float distance = fullDistance * progressPct;
            return (start + distance).Round(4);
        }

        public float FuturePosition(float ticksFromNow) {
            float progressPctAtFuture = FutureEasedProgress(ticksFromNow);
            float distance = PositionAtProgress(progressPctAtFuture);
            return distance;
        }
    }
}
