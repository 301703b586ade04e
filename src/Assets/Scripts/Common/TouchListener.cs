/*
 * Fires onTouch with the mouse's screen position on each frame the left or right button goes down.
 */
using UnityEngine;

namespace BravoNo {
	public partial class TouchListener: MonoBehaviour {
		public TouchListener() {
			onTouch = new TouchEvent();
		}

		void Update() {
			if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1)) {
				Vector3 input = Input.mousePosition;
				onTouch.Invoke(input);
			}
		}
	}
}
