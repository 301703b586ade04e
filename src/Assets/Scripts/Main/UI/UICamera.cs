/*
 * Gives static access to the tagged UI camera and its canvas, and blocks input while an activity
 * view is shown. Each frame it also matches its own camera to the main camera's position and zoom.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using System.Linq;
using BravoNo.UI;

public class UICamera : MonoBehaviour {

	public static Camera main {
		get {
			// The camera is looked up by tag on every access, with no caching.
			return GameObject.FindWithTag("UICamera")?.GetComponent<Camera>();
		}
	}

	public static Canvas canvas {
		get {
			return GameObject.FindWithTag("UICamera")?.GetComponentInChildren<Canvas>();
		}
	}

	public static void DisplayActivityView () {
		canvas.DisplayActivityView();
		SetInputsEnabled(false);
	}

	public static void DismissActivityView () {
		canvas.DismissActivityView();
		SetInputsEnabled(true);
	}

	static void SetInputsEnabled (bool enabled) {
		EventSystem eventSystem = main.GetComponentInChildren<EventSystem>();
		if (eventSystem != null) {
			eventSystem.enabled = enabled;
		}
		// Only active objects are returned, and each listener is toggled through its MonoBehaviour
		// enabled flag.
		IEnumerable<IInputListener> inputListeners = FindObjectsOfType<MonoBehaviour>().OfType<IInputListener>();
		foreach (MonoBehaviour element in inputListeners) {
			element.enabled = enabled;
		}
	}

	private Camera _camera;
	public Camera camera {
		get {
			if (_camera == null) {
				_camera = GetComponent<Camera>();
			}
			return _camera;
		}
	}

	void LateUpdate () {
		// Copying in LateUpdate picks up any moves the main camera made during this frame's
		// Update.
		if (Camera.main != null) {
			camera.orthographicSize = Camera.main.orthographicSize;
			transform.position = Camera.main.transform.position;
		}
	}

}
