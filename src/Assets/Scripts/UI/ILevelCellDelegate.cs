namespace BravoNo.UI {
  /// <summary>
  /// Receives every action of a LevelCell. Each call passes the cell, whose level property holds
  /// the level.
  /// </summary>
  public interface ILevelCellDelegate {
    void CellDidToggle(LevelCell cell);
    void CellDidPressEdit(LevelCell cell);
    void CellDidPressPlay(LevelCell cell);
    void CellDidPressRename(LevelCell cell);
    void CellDidCancelRenaming(LevelCell cell);
    /// <summary>
    /// name is the untrimmed text of the field; after trimming it is never empty and differs from
    /// originalName.
    /// </summary>
    void CellDidEndRenaming(LevelCell cell, string originalName, string name);
    void CellDidPressPublish(LevelCell cell);
    void CellDidPressUnpublish(LevelCell cell);
    void CellDidPressDelete(LevelCell cell);
    void CellDidPressMoveUp(LevelCell cell);
    void CellDidPressMoveDown(LevelCell cell);
  }
}
