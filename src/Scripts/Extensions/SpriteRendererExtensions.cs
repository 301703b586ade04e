/*
 * Fades sprite renderers out by lowering their alpha each frame in a coroutine started on the
 * given MonoBehaviour, then runs an optional callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace BravoNo {
    public static class SpriteRendererExtensions {
        public static Coroutine FadeOut(this MonoBehaviour self, SpriteRenderer spriteRenderer, float duration = 2, Action Completion = null) {
            return self.StartCoroutine(FadeOutCoroutine(new List<SpriteRenderer> { spriteRenderer }, duration, Completion));
        }

        public static Coroutine FadeOut(this MonoBehaviour self, IEnumerable<SpriteRenderer> spriteRenderers, float duration = 2, Action Completion = null) {
            return self.StartCoroutine(FadeOutCoroutine(spriteRenderers, duration, Completion));
        }

        public static IEnumerator<MonoBehaviour> FadeOutCoroutine(IEnumerable<SpriteRenderer> spriteRenderers, float duration = 2, Action Completion = null) {
            // Alpha is the remaining time over duration: duration 2 with 0.5 s frames writes 1,
            // 0.75, 0.5, 0.25 and 0, while 0.3 s frames end on a last write of 0.1.
            for (float ft = duration; ft >= 0; ft -= Time.deltaTime) {
                float alpha = ft / duration;
                foreach (SpriteRenderer spriteRenderer in spriteRenderers) {
                    // Renderers destroyed during the fade compare equal to null and are skipped.
                    if (spriteRenderer != null) {
                        spriteRenderer.color = spriteRenderer.color.With(alpha: alpha);
                    }
                }
                yield return null;
            }

            Completion?.Invoke();
        }
    }
}
