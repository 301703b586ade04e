/*
 * Schedules an action for later by starting a coroutine on the given behaviour and returning it,
 * so a caller can stop it or yield it to wait. After yields one instruction and
 * InFixedUpdatesRoutine yields one fixed-update wait per count; each then invokes the action
 * unless it is null. Destroying the behaviour or deactivating its GameObject stops the coroutine,
 * so the action never runs.
 */
using System;
using System.Collections;
using UnityEngine;

namespace BravoNo {
    // Run an action later, on this behaviour's coroutines.
    public static class MonoBehaviourExtensions {
        public static Coroutine OnEndOfFrame(this MonoBehaviour self, Action action) {
            return self.StartCoroutine(After(new WaitForEndOfFrame(), action));
        }

        // On the next frame's update
        public static Coroutine OnUpdate(this MonoBehaviour self, Action action) {
            return self.StartCoroutine(After(null, action));
        }

        public static Coroutine OnFixedUpdate(this MonoBehaviour self, Action action) {
            return self.InFixedUpdates(1, action);
        }

        // After a number of fixed updates (gameplay ticks); yield the result to wait for it.
        public static Coroutine InFixedUpdates(this MonoBehaviour self, int fixedUpdates, Action action = null) {
            return self.StartCoroutine(InFixedUpdatesRoutine(fixedUpdates, action));
        }

        public static Coroutine InSeconds(this MonoBehaviour self, float seconds, Action action = null) {
            return self.StartCoroutine(After(new WaitForSeconds(seconds), action));
        }

        static IEnumerator After(object yieldInstruction, Action action) {
            yield return yieldInstruction;
            action?.Invoke();
        }

        static IEnumerator InFixedUpdatesRoutine(int fixedUpdates, Action action) {
            // A count of zero or less yields nothing, so the action runs at once inside
            // StartCoroutine, before InFixedUpdates returns.
            for (int i = 0; i < fixedUpdates; i++) {
                yield return new WaitForFixedUpdate();
            }
            action?.Invoke();
        }
    }
}
