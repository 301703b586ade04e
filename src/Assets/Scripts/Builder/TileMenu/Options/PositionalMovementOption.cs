using UnityEngine;
using UnityEngine.EventSystems;
using BravoNo;

/// <summary>
/// Represents a single tile menu button that performs allows the user to edit
/// the path a particular entity takes in the game environment. This configuration
/// accepts both a painted path that can be "drawn", as well as a three point path.
/// </summary>
public class PositionalMovementOption : TileObjectOption
{
    public override void OnClick(BaseEventData data = null)
    {
        // Editing begins through OnEndOfFrame rather than inside this click. base.OnClick still
        // runs now.
        this.OnEndOfFrame(() => {
            builderManager.positionalMovementEditor.BeginEditing(entity.tileObject);
        });
        base.OnClick(data);
    }
}
