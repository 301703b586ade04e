using System;
using UnityEngine;
using UnityEngine.Events;

namespace BravoNo {
	[Serializable]
	public class TouchEvent : UnityEvent<Vector2> {
	}

	public partial class TouchListener {
		// Raised with the screen position of a mouse press
		public TouchEvent onTouch;
	}
}
