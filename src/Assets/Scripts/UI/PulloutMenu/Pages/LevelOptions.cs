/*
 * Connects each named child button of a level options panel to the matching Delegate callback, and
 * keeps the publish button so other code can reach it.
 */
using UnityEngine;
using UnityEngine.UI;
using BravoNo.UI;

public class LevelOptions : MonoBehaviour
{
	public ILevelOptionsDelegate Delegate;
	public Button publishButton;

	void Awake()
	{
		// Each lambda reads Delegate at click time, not in Awake, so Delegate can be assigned
		// after Awake but must be set before any button is pressed.
		SetButtonClickAction("EditButton", () => Delegate.OptionsDidPressEdit());
		SetButtonClickAction("PlayButton", () => Delegate.OptionsDidPressPlay());
		SetButtonClickAction("RenameButton", () => Delegate.OptionsDidPressRename());
		publishButton = SetButtonClickAction("PublishButton", () => Delegate.OptionsDidPressPublish());
		SetButtonClickAction("UnpublishButton", () => Delegate.OptionsDidPressUnpublish());
		SetButtonClickAction("DeleteButton", () => Delegate.OptionsDidPressDelete());
	}

	/// <summary>
	/// Looks the child up by name and returns null without adding a listener when the child or its
	/// button is missing.
	/// </summary>
	private Button SetButtonClickAction(string buttonName, UnityEngine.Events.UnityAction action)
	{
		Transform button = transform.Find(buttonName);
		if (button != null)
		{
			Button buttonComponent = button.GetButton();
			if (buttonComponent != null)
			{
				buttonComponent.onClick.AddListener(action);
				return buttonComponent;
			}
		}
    return null;
	}
}
