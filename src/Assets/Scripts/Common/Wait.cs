/*
 * Coroutine that waits the given number of fixed updates, then calls Callback; zero or negative
 * ticks call it on the first step.
 */
using System;
using System.Collections;
using UnityEngine;

namespace BravoNo {
	public class Wait {
		public static IEnumerator ForFixedUpdates(int ticks, Action Callback) {
			for (int i = 0; i < ticks; ++i) {
				yield return new WaitForFixedUpdate();
			}

			Callback?.Invoke();
		}
	}
}
