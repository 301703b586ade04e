/*
 * A notification panel that forwards its hint and close button presses to Delegate, passing itself
 * as the sender.
 */
using Newtonsoft.Json.Linq;
using BravoNo.Networking;
using BravoNo.UI;

public class NeedAHintNotificationPanel : NotificationPanel {

	public INeedAHintNotificationPanelDelegate Delegate;

	public NeedAHintNotificationPanel() {}

	public void HintButtonPressed() {
		Delegate.HintNotificationButtonPressed(this);
	}

	public void CloseButtonPressed() {
		Delegate.HintNotificationCancelPressed(this);
	}

}
