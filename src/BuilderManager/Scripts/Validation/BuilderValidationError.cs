/// <summary>
/// Pairs a validation message with the level entity it concerns, which stays null when the message
/// is not tied to one entity.
/// </summary>
public class BuilderValidationError
{
    public string errorMessage;
    public LevelEntity entity;

    public BuilderValidationError(string errorMessage, LevelEntity entity = null)
    {
        this.errorMessage = errorMessage;
        this.entity = entity;
    }
}
