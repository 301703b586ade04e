using UnityEngine;

/// <summary>
/// Component placed on a UI editor instance that is presented when a user
/// selects a tile object that has movement (rotor, saw_rotating, spring, etc).
///
/// This component handles the positioning of the speed marker (a colored circle
/// with a speed value indicator), as well as updating the game speed of the
/// underlying positional movement.
/// </summary>
public class SpeedEditor : MonoBehaviour
{
    public PositionalMovement movement;

    public delegate void SpeedEditorEvent(int speed);
    /// <summary>
    /// Starts with an empty handler, so raising the event needs no null check even when nothing has
    /// subscribed.
    /// </summary>
    public event SpeedEditorEvent OnSpeedButtonPressed = (speed) => { };

    /// <summary>
    /// Performed when a speed button is pressed, emitting an event to the PositionalMovementUI
    /// parent component. This event includes information about the game speed button pressed, and
    /// is used by the parent component to update the underlying positional movement.
    /// </summary>
    /// <param name="speed">
    /// The new value game speed to apply.
    /// </param>
    public void SpeedButtonPressed(int speed)
    {
        // This only raises the event; the parent applies the speed to the movement.
        OnSpeedButtonPressed(speed);
    }
}
