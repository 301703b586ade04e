/// <summary>
/// Toggles one start feature flag on the tile object through an undoable mask change. The
/// IStartFeatureOption component found on the entity by startFeatureComponentName decides whether
/// the option is available and is told after each change.
/// </summary>
public class StartFeatureOption : TileObjectOption
{
    public TileObject.StartFeatureAttributes feature;
    public string startFeatureComponentName;
    public bool reverseToggle;
    public UnityEngine.Sprite onSprite;
    public UnityEngine.Sprite offSprite;
    public override bool ShouldEnable()
    {
        IStartFeatureOption startFeatureOption = entity.GetComponent(startFeatureComponentName) as IStartFeatureOption;
        return startFeatureOption.ShouldEnable(builderManager, feature) && base.ShouldEnable();
    }
    public override void UpdateAppearance()
    {
        base.UpdateAppearance();
        UnityEngine.UI.Toggle toggle = this.GetComponentInChildren<UnityEngine.UI.Toggle>();
        UnityEngine.UI.Image icon = toggle.transform.Find("ButtonIcon").GetComponent<UnityEngine.UI.Image>();
        if (entity.tileObject.HasStartFeature(feature))
        {
            // reverseToggle inverts the mapping, so the toggle shows on when the feature is
            // absent; the icon follows the toggle state rather than the flag.
            toggle.isOn = !reverseToggle;
        }
        else
        {
            toggle.isOn = reverseToggle;
        }
        icon.sprite = (toggle.isOn ? onSprite : offSprite);
    }
    public override void OnClick(UnityEngine.EventSystems.BaseEventData data = null)
    {
        TileObject.StartFeatureAttributes startFeatureMask = entity.tileObject.StartFeatureMask;
        TileObject.StartFeatureAttributes mask = startFeatureMask | feature;
        // The feature bits are cleared only when all of them are already set. With mask 0b101 and
        // feature 0b100 the result is 0b001, while feature 0b010 gives 0b111.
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
