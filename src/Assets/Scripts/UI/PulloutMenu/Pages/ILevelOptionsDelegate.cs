/*
 * Receives the level options page's button presses, one call per button: edit, play, rename,
 * publish, unpublish and delete.
 */
namespace BravoNo.UI {
	public interface ILevelOptionsDelegate {
		void OptionsDidPressEdit();
		void OptionsDidPressPlay();
		void OptionsDidPressRename();
		void OptionsDidPressPublish();
		void OptionsDidPressUnpublish();
		void OptionsDidPressDelete();
	}
}
