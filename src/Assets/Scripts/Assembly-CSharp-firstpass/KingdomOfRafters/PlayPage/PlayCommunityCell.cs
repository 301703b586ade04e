/*
 * Scroller cell for the community entry; pressing it notifies Delegate.
 */
using EnhancedUI.EnhancedScroller;

public class PlayCommunityCell : EnhancedScrollerCellView {
	public const int CELL_HEIGHT = 106;

	public IPlayCommunityCellDelegate Delegate;

	public void CellPressed() {
		Delegate.CellDidPressPlay(this);
	}
}
