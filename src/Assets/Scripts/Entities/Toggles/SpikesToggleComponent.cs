/*
 * Makes spikes attack in place while toggled on and ends the attack when toggled off. It also
 * supplies builder behaviour: new tile objects default to the off start state, and every placement
 * is accepted. The layer is Foreground when the spikes start on and Middle otherwise, and starting
 * off is allowed only when no Middle-layer entity shares the start coordinate.
 */
using BravoNo;

public class SpikesToggleComponent : ToggleComponent, IBuilderCallbacks, IDynamicLayer
{
    protected override void DidToggleByEntity(LevelEntity otherEntity)
    {
        // The base hook is not called here, so no scripted movement toggle happens for spikes.
        if (isOn)
        {
            entity.attackComponent.AttackInDirection(Direction.None);
        }
        else
        {
            entity.attackComponent.EndAttack();
        }
    }

    void IBuilderCallbacks.ApplyTileObjectDefaults()
    {
        entity.tileObject.StartFeatureMask |= TileObject.StartFeatureAttributes.OffState;
    }

    void IBuilderCallbacks.EntityMoverUpdate(BuilderManager builderManager, Coordinate coordinate)
    { }

    bool IBuilderCallbacks.IsValidPlacement(BuilderManager builderManager, Coordinate coordinate)
    {
        return true;
    }

    Tile.Layer IDynamicLayer.DynamicLayer()
    {
        return entity.StartsOn ? Tile.Layer.Foreground : Tile.Layer.Middle;
    }

    public override bool ShouldEnable(
        BuilderManager builderManager,
        TileObject.StartFeatureAttributes feature)
    {
        if (entity.StartsOn)
        {
            return true;
        }

        var coordinate = entity.tileObject.startCoordinate;
        var entitiesWithStartCoordinate = builderManager.environment.EntitiesWithStartCoordinate(coordinate, Tile.Layer.Middle);
        return entitiesWithStartCoordinate.IsEmpty();
    }
}
