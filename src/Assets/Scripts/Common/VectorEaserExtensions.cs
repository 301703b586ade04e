/*
 * Coroutine helpers that move a RectTransform's anchored position or a transform's world position
 * along a VectorEaser. Each call builds or takes an easer and starts AnimateRoutine on the given
 * MonoBehaviour. AnimateRoutine steps the easer one tick per fixed update, hands each position to
 * a setter, and calls Completion when the easer finishes. A zero duration skips the coroutine,
 * sets the end value, completes at once and returns null.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace BravoNo {
	public static class VectorEaserExtensions {
		/// <summary>
		/// Unlike the other overload, this one hands back no Coroutine handle.
		/// </summary>
		public static void AnimateAnchoredPosition(this MonoBehaviour self, VectorEaser animation, RectTransform target, UnityAction Completion = null) {
			self.StartCoroutine(AnimateAnchoredPositionRoutine(animation, target, Completion));
		}

		public static Coroutine AnimateAnchoredPosition(this MonoBehaviour self, RectTransform rectTransform, float tickDuration, Vector3 from, Vector3 to, UnityAction Completion = null) {
			if (tickDuration.IsZero()) {
				rectTransform.anchoredPosition = to;
				Completion?.Invoke();
				return null;
			}

			// Always eases linearly; AnimatePosition is the variant that takes an ease function.
			VectorEaser easer = new VectorEaser(from, to, tickDuration, EaseFunction.Linear);
			return self.StartCoroutine(AnimateAnchoredPositionRoutine(easer, rectTransform, Completion));
		}

		static IEnumerator AnimateAnchoredPositionRoutine(VectorEaser easer, RectTransform rectTransform, UnityAction Completion = null) {
			return AnimateRoutine(easer, rectTransform, (Vector3 position) => {
				rectTransform.anchoredPosition = position;
			}, Completion);
		}

		public static Coroutine AnimatePosition(this MonoBehaviour self, float tickDuration, Vector3 from, Vector3 to, EaseFunction easeFunction, UnityAction Completion = null) {
			if (tickDuration.IsZero()) {
				// Do not animate, skip to the end
				self.transform.position = to;
				Completion?.Invoke();
				return null;
			}

			VectorEaser easer = new VectorEaser(from, to, tickDuration, easeFunction);
			IEnumerator routine = AnimateRoutine(easer, self.transform, (Vector3 position) => {
				self.transform.position = position;
			}, Completion);

			return self.StartCoroutine(routine);
		}

		public static IEnumerator AnimateRoutine(VectorEaser easer, Transform transform, Action<Vector3> UpdateCallback, UnityAction Completion = null) {
			// If the transform is destroyed mid-way the loop stops, and Completion is then not
			// called.
			while (transform != null && !easer.IsComplete()) {
				UpdateCallback(easer.Update(1));
				yield return new WaitForFixedUpdate();
			}

			if (transform != null) {
				Completion?.Invoke();
			}
		}
	}
}
