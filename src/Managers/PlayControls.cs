using UnityEngine;

namespace BravoNo {
    // The player's move input: the direction swiped (or arrow key pressed) for this frame, None otherwise.
    public class PlayControls : MonoBehaviour {
        public Direction swipeDirection;

        // Makes the next frame see a swipe in that direction.
        public void Swipe(Direction direction) {
            swipeDirection = direction;
        }

        // Input read at the end of a frame is seen by the next frame's updates, whatever their order.
        void LateUpdate() {
            swipeDirection = KeyDirection();
        }

        static Direction KeyDirection() {
            if (Input.GetKeyDown(KeyCode.UpArrow)) return Direction.North;
            if (Input.GetKeyDown(KeyCode.RightArrow)) return Direction.East;
            if (Input.GetKeyDown(KeyCode.DownArrow)) return Direction.South;
            if (Input.GetKeyDown(KeyCode.LeftArrow)) return Direction.West;
            return Direction.None;
        }
    }
}
