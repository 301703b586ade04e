/*
 * Reports whether modifier keys are held, with the left or the right key of each pair counting.
 */
using UnityEngine;

namespace BravoNo {
    public static class InputExtensions {
        // Command on a Mac, Control elsewhere
        public static bool IsCommandPressed() {
            // Both key pairs are checked on every platform, so Control also counts on a Mac and
            // Command elsewhere.
            return Input.GetKey(KeyCode.LeftCommand) || Input.GetKey(KeyCode.RightCommand)
                || Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
        }

        public static bool IsShiftPressed() {
            return Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
        }

        public static bool IsAltPressed() {
            return Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt);
        }
    }
}
