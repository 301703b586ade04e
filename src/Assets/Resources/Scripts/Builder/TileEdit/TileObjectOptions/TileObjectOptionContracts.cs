using BravoNo;

// The contracts through which an entity's components offer the builder's tile-object options.

// The options (rotation, start feature, sound ...) the entity's tile menu shows for this component.
public interface ITileObjectOptionConfigProvider
{
    TileObjectOptionConfig[] TileObjectOptions();
}

// A component that takes the rotate option.
public interface IRotateOption
{
    void OnStartRotationUpdated(float rotation);
    Direction? NextPossibleRotationDirection(BuilderManager builderManager);
}

// A component that takes the start-feature option (starts off, starts reversed ...).
public interface IStartFeatureOption
{
    bool ShouldEnable(BuilderManager builderManager, TileObject.StartFeatureAttributes feature);
    void OnStartFeatureUpdated();
}
