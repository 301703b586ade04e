/// <summary>
/// Drives a sibling Piston from the toggle state, looking it up once and caching it. After each
/// toggle it pushes when on and not yet extended, and it retracts when off and not yet retracted.
/// In the builder, a piston that starts off can enable the feature only if its paddle-on coordinate
/// holds no paddle-layer entity, and any change to the start feature refreshes the paddle tile
/// object.
/// </summary>
public class PistonToggleComponent : ToggleComponent
{
    private Piston _piston;

    public Piston piston
    {
        get
        {
            if (_piston == null)
            {
                _piston = GetComponent<Piston>();
            }

            return _piston;
        }
    }

    protected override void DidToggleByEntity(LevelEntity otherEntity)
    {
        base.DidToggleByEntity(otherEntity);

        if (isOn)
        {
            if (!piston.IsExtended)
            {
                piston.Push();
            }
        }
        else if (!piston.IsRetracted)
        {
            piston.Retract();
        }
    }

    public override bool ShouldEnable(
        BuilderManager builderManager,
        TileObject.StartFeatureAttributes feature)
    {
        if (!entity.StartsOn)
        {
            var paddleOnCoordinate = piston.PaddleOnCoordinate();
            return !piston.CoordinateContainsPaddleLayerEntity(builderManager, paddleOnCoordinate);
        }

        return true;
    }

    public override void OnStartFeatureUpdated()
    {
        base.OnStartFeatureUpdated();

        piston.UpdatePaddleTileObject();
    }
}
