public class StartFeatureOption : TileObjectOption
{
    public TileObject.StartFeatureAttributes feature;
    public string startFeatureComponentName;
    public bool reverseToggle;
    public UnityEngine.Sprite onSprite;
    public UnityEngine.Sprite offSprite;
    public override bool ShouldEnable()
    {
        IStartFeatureOption val = entity.GetComponent(startFeatureComponentName) as IStartFeatureOption;
        return val.ShouldEnable(builderManager, feature) && base.ShouldEnable();
    }
    public override void UpdateAppearance()
    {
        base.UpdateAppearance();
        UnityEngine.UI.Toggle componentInChildren = this.GetComponentInChildren<UnityEngine.UI.Toggle>();
        UnityEngine.UI.Image component = componentInChildren.transform.Find("ButtonIcon").GetComponent<UnityEngine.UI.Image>();
        if (entity.tileObject.HasStartFeature(feature))
        {
            componentInChildren.isOn = !reverseToggle;
        }
        else
        {
            componentInChildren.isOn = reverseToggle;
        }
        component.sprite = (componentInChildren.isOn ? onSprite : offSprite);
    }
    public override void OnClick(UnityEngine.EventSystems.BaseEventData data = null)
    {
        TileObject.StartFeatureAttributes startFeatureMask = entity.tileObject.StartFeatureMask;
        TileObject.StartFeatureAttributes mask = startFeatureMask | feature;
        if ((startFeatureMask & feature) == feature)
        {
            mask &= ~feature;
        }
        builderManager.undoManager.DoOperation(new SetStartFeatureMaskOperation(entity.tileObject, mask, startFeatureMask));
        (entity.GetComponent(startFeatureComponentName) as IStartFeatureOption).OnStartFeatureUpdated();
        tileObjectOptionDelegate.OnEntityUpdate(this);
        base.OnClick(data);
    }
}
