/// <summary>
/// Notifies the delegate of a play press on a PlayCommunityCell.
/// </summary>
public interface IPlayCommunityCellDelegate {
    void CellDidPressPlay(PlayCommunityCell cell);
}
