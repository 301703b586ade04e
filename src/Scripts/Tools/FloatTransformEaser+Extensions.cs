/*
 * Animates a transform's uniform scale with a FloatEaser inside a coroutine that advances the
 * easer one tick per fixed update. The starters either build the easer or take one, start
 * AnimateRoutine on the given MonoBehaviour, and call the completion when easing ends.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

namespace BravoNo {
    public static class FloatEaserExtensions {
        public static void AnimateScale(this MonoBehaviour self, FloatEaser easer, RectTransform rectTransform, UnityAction Completion = null) {
            self.StartCoroutine(AnimateScaleRoutine(easer, rectTransform, Completion));
        }

        public static Coroutine AnimateScaleRoutine(this MonoBehaviour self, RectTransform rectTransform, float tickDuration, float from, float to, UnityAction Completion = null) {
            // A zero duration sets the final scale and calls Completion at once, and the returned
            // Coroutine is null.
            if (tickDuration == 0) {
                rectTransform.localScale = new Vector3(to, to, to);
                Completion?.Invoke();
                return null;
            }

            FloatEaser easer = new FloatEaser(from, to, tickDuration, EaseFunction.EaseInOutCirc);
            return self.StartCoroutine(AnimateScaleRoutine(easer, rectTransform, Completion));
        }

        public static IEnumerator AnimateScaleRoutine(FloatEaser easer, RectTransform rectTransform, UnityAction Completion = null) {
            return AnimateRoutine(easer, rectTransform, scale => {
                rectTransform.localScale = new Vector3(scale, scale, scale);
            }, Completion);
        }

        public static Coroutine AnimateScale(this MonoBehaviour self, float tickDuration, float from, float to, EaseFunction easeFunction, UnityAction Completion = null) {
            if (tickDuration == 0) {
                self.transform.localScale = new Vector3(to, to, to);
                Completion?.Invoke();
                return null;
            }

            FloatEaser easer = new FloatEaser(from, to, tickDuration, easeFunction);
            IEnumerator coroutine = AnimateRoutine(easer, self.transform, scale => {
                self.transform.localScale = new Vector3(scale, scale, scale);
            }, Completion);
            return self.StartCoroutine(coroutine);
        }

        public static IEnumerator AnimateRoutine(FloatEaser easer, Transform transform, System.Action<float> UpdateCallback, UnityAction Completion = null) {
            // The loop stops early if the transform is destroyed, and Completion is then skipped.
            // Each pass applies the value before waiting, so the first scale written is already
            // one tick in, and the pass that completes the easer writes end.
            while (transform != null && !easer.IsComplete()) {
                UpdateCallback.Invoke(easer.Update(1));
                yield return new WaitForFixedUpdate();
            }

            if (transform != null && Completion != null) {
                Completion();
            }
        }
    }
}
