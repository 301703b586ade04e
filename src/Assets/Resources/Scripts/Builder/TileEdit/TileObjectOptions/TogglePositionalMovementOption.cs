/// <summary>
/// Switches whether the tile object's positional movement starts off. It reads and writes the
/// movement through the level definition with an undoable operation and shows the on sprite while
/// the movement starts on.
/// </summary>
public class TogglePositionalMovementOption : TileObjectOption
{
    public UnityEngine.Sprite onSprite;
    public UnityEngine.Sprite offSprite;
    public override void UpdateAppearance()
    {
        base.UpdateAppearance();
        PositionalMovement positionalMovement = builderManager.levelDefinition.PositionalMovement(entity.tileObject);
        UnityEngine.UI.Toggle toggle = this.GetComponentInChildren<UnityEngine.UI.Toggle>();
        toggle.isOn = !positionalMovement.StartsOff;
        UnityEngine.UI.Image icon = toggle.transform.Find("ButtonIcon").GetComponent<UnityEngine.UI.Image>();
        icon.sprite = (toggle.isOn ? onSprite : offSprite);
    }
    public override void OnClick(UnityEngine.EventSystems.BaseEventData data = null)
    {
        PositionalMovement positionalMovement = builderManager.levelDefinition.PositionalMovement(entity.tileObject).Clone();
        PositionalMovement updatedPositionalMovement = positionalMovement.Clone();
        // Turning movement back on sets startsOff to null rather than false, so this method writes
        // only null or true.
        if (updatedPositionalMovement.StartsOff)
        {
            updatedPositionalMovement.startsOff = null;
        }
        else
        {
            updatedPositionalMovement.startsOff = true;
        }
        // The untouched clone goes in as the original so that undo restores the previous startsOff
        // value.
        BuilderOperation op = builderManager.levelDefinition.SetPositionalMovementOperation(entity.tileObject, updatedPositionalMovement, positionalMovement);
        builderManager.undoManager.DoOperation(op);
        tileObjectOptionDelegate.OnEntityUpdate(this);
        base.OnClick(data);
    }
}
