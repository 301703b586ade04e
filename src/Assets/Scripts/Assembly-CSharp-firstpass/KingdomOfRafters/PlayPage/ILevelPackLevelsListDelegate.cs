/// <summary>
/// Notifies the delegate that a level cell's play button was pressed.
/// </summary>
public interface ILevelPackLevelsListDelegate {
    void CellDidPressPlay(PlayLevelCell cell);
}
