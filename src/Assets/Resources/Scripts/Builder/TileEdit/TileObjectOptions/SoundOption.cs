/// <summary>
/// Option button that is always enabled and whose click runs only the base behavior.
/// </summary>
public class SoundOption : TileObjectOption
{
    public override bool ShouldEnable()
    {
        return true;
    }
    public override void OnClick(UnityEngine.EventSystems.BaseEventData data = null)
    {
        base.OnClick(data);
    }
}
