/// <summary>
/// Notifies of a PlayLevelPackCell's toggle, and of a play press on its level cells.
/// </summary>
public interface IPlayLevelPackCellDelegate {
    void CellDidToggle(PlayLevelPackCell cell);
    void CellDidPressPlay(PlayLevelPackCell levelPackCell, PlayLevelCell levelCell);
}
