/*
 * Receives the hint panel's button and cancel presses, each given the panel itself.
 */
namespace BravoNo.UI {
	public interface INeedAHintNotificationPanelDelegate {
		void HintNotificationButtonPressed(NeedAHintNotificationPanel panel);
		void HintNotificationCancelPressed(NeedAHintNotificationPanel panel);
	}
}
