/*
 * Sets interactable on every Selectable of the object and its children, inactive ones included, in
 * one call.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BravoNo {
    public static class GameObjectExtensions {
        public static void SetInteractable(this GameObject self, bool interactable) {
            foreach (Selectable selectable in self.GetComponentsInChildren<Selectable>(true)) {
                selectable.interactable = interactable;
            }
        }
    }
}
