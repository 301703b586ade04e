/*
 * Pauses or resumes a particle system; resuming plays it only if paused, so stopped ones stay
 * stopped.
 */
using UnityEngine;

namespace BravoNo {
    public static class ParticleSystemExtensions {
        public static void SetPaused(this ParticleSystem self, bool isPaused) {
            if (isPaused) {
                self.Pause();
            } else if (self.isPaused) {
                self.Play();
            }
        }
    }
}
