using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

// The builder's pointer: where it is on the screen and in the level, and which UI objects are under a point.
public class BuilderControls
{
	public Vector3 TouchPosition()
	{
		return Input.mousePosition;
	}

	public Vector3 TouchWorldPosition()
	{
		return Camera.main.ScreenToWorldPoint(TouchPosition());
	}

	// The UI objects under the screen position, topmost first.
	public List<GameObject> UIHits(Vector2 screenPosition)
	{
		var hits = new List<GameObject>();
		var eventSystem = EventSystem.current;
		if (eventSystem == null)
		{
			return hits;
		}
		var results = new List<RaycastResult>();
		eventSystem.RaycastAll(new PointerEventData(eventSystem) { position = screenPosition }, results);
		foreach (var result in results)
		{
			hits.Add(result.gameObject);
		}
		return hits;
	}
}
