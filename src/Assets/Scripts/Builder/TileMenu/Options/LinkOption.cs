using UnityEngine.EventSystems;
using BravoNo;

/// <summary>
/// Represents a single tile menu button that performs allows the user to mark one or more
/// other entities as visually linked with a given entity. When any entity with an attached
/// LinkableLevelEntityConfig component is dragged, all entities within the group will
/// follow the drag path.
/// </summary>
public class LinkOption : TileObjectOption
{
    public override void OnClick(BaseEventData data = null)
    {
        // Editing begins through OnEndOfFrame rather than inside this click. base.OnClick still
        // runs now.
        this.OnEndOfFrame(() => {
            builderManager.linkedObjectsEditor.BeginEditing (entity.tileObject);
        });
        base.OnClick(data);
    }
}
