public class TogglePositionalMovementOption : TileObjectOption
{
    public UnityEngine.Sprite onSprite;
    public UnityEngine.Sprite offSprite;
    public override void UpdateAppearance()
    {
        base.UpdateAppearance();
        PositionalMovement positionalMovement = builderManager.levelDefinition.PositionalMovement(entity.tileObject);
        UnityEngine.UI.Toggle componentInChildren = this.GetComponentInChildren<UnityEngine.UI.Toggle>();
        componentInChildren.isOn = !positionalMovement.StartsOff;
        UnityEngine.UI.Image component = componentInChildren.transform.Find("ButtonIcon").GetComponent<UnityEngine.UI.Image>();
        component.sprite = (componentInChildren.isOn ? onSprite : offSprite);
    }
    public override void OnClick(UnityEngine.EventSystems.BaseEventData data = null)
    {
        PositionalMovement positionalMovement = builderManager.levelDefinition.PositionalMovement(entity.tileObject).Clone();
        PositionalMovement positionalMovement2 = positionalMovement.Clone();
        if (positionalMovement2.StartsOff)
        {
            positionalMovement2.startsOff = null;
        }
        else
        {
            positionalMovement2.startsOff = true;
        }
        BuilderOperation op = builderManager.levelDefinition.SetPositionalMovementOperation(entity.tileObject, positionalMovement2, positionalMovement);
        builderManager.undoManager.DoOperation(op);
        tileObjectOptionDelegate.OnEntityUpdate(this);
        base.OnClick(data);
    }
}
