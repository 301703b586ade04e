/*
 * Holds a closed and an open position for each of the screen's top and bottom parts.
 */
using UnityEngine;

public partial class TransitionScreen {
	private Vector2 _topClosedPosition;
	private Vector2 _topOpenPosition;
	private Vector2 _bottomClosedPosition;
	private Vector2 _bottomOpenPosition;
}
