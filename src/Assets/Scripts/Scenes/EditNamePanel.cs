/*
 * Renames the current level. Setting level copies its name into the input field, and Display shows
 * the panel, focuses the field and adds a TouchListener that dismisses on any touch outside the
 * panel. Submit trims the text, ignores empty names, dismisses, and sends a remote rename only if
 * the name actually changed. On failure, the old name is restored and the panel reopens.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using BravoNo;
using BravoNo.UI;
using BravoNo.Networking;
using UnityEngine.Events;

public class EditNamePanel : MonoBehaviour
{
	public UnityEvent onDismiss = new UnityEvent();
	public NotificationPanel notificationPanel;

	private Level _level;
	public Level level
	{
		get
		{
			return _level;
		}
		// The value must be non-null, since its name is read immediately.
		set
		{
			_level = value;
			GetComponentInChildren<InputField>().text = _level.name;
		}
	}

	private RemoteLevelManager _levelManager;

	void Start()
	{
		_levelManager = GetComponent<RemoteLevelManager>();
	}

	private TouchListener _touchListener;

	public void OnEnterPressed(KeyCode keyCode)
	{
		Submit();
	}

	public void OnEscPressed(KeyCode keyCode)
	{
		Dismiss();
	}

	public void Display()
	{
		GetComponent<NotificationPanel>().Display();
		GetComponentInChildren<InputField>().ActivateInputField();

		_touchListener = gameObject.AddComponent<TouchListener>();
		_touchListener.onTouch.AddListener(OnTouch);
	}

	private void OnTouch(Vector2 screenPosition)
	{
		var raycaster = UICamera.canvas.GetComponent<GraphicRaycaster>();
		var hits = new PointerEventData(null) { position = screenPosition }.GameObjectHits(raycaster);
		if (!hits.Contains(gameObject))
		{
			Dismiss();
		}
	}

	public void Dismiss()
	{
		// Destroys the TouchListener that Display added, so each Display and Dismiss pair adds and
		// removes exactly one.
		GetComponent<NotificationPanel>().Dismiss(8f);
		Destroy(_touchListener);
		onDismiss.Invoke();
	}

	public void Submit()
	{
		var newProposedLevelName = GetComponent<NotificationPanel>().text.text.Trim();
		if (newProposedLevelName.Length > 0)
		{
			Dismiss();
			var originalName = level.name;
			// The name is changed locally before the request so UpdateLevelName sends the new one,
			// and it is reverted in the failure branch.
			level.name = newProposedLevelName;
			if (!originalName.Equals(level.name))
			{
				UICamera.DisplayActivityView();
				_levelManager.UpdateLevelName(level, this, (success, error, status) =>
				{
					UICamera.DismissActivityView();
					if (status == RequestStatus.Success)
					{
						notificationPanel.DisplaySuccess(I2.Loc.ScriptLocalization.LEVEL_NAME_SAVED, 2f);
					}
					else
					{
						level.name = originalName;
						notificationPanel.DisplayError(error.message, 1.5f);
						Display();
					}
				});
			}
		}
	}
}
