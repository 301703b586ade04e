/// <summary>
/// Notifies the delegate of a play press on a PlayLevelCell.
/// </summary>
public interface IPlayLevelCellDelegate {
    void CellDidPressPlay(PlayLevelCell cell);
}
