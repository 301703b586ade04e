// Stand-in for Unity's UnityEngine.UI.GraphicRaycaster: which raycast-target Graphics of its canvas lie under a screen point.
// The maths are kept simple (UIScreen): a screen point is a world point (z left out), taken through the canvas's event
// camera (ScreenToWorldPoint) when it has one, else as it is (an overlay canvas, one world unit a pixel). A RectTransform
// is hit when that point, in its local space, lies in its rect. The hits carry what the EventSystem ranks raycasters by.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(Canvas))]
	public class GraphicRaycaster : BaseRaycaster
	{
		// An overlay canvas ranks by its sorting order (Unity's default, 0, on every canvas here), then by the order
		// canvases draw in (here the order they were enabled in); camera and world space ones rank below, by their camera.
		internal override Camera eventCamera => UIScreen.EventCamera(GetComponent<Canvas>());
		internal override int sortOrderPriority => IsOverlay ? 0 : int.MinValue;
		internal override int renderOrderPriority => IsOverlay ? s_enabled.IndexOf(this) : int.MinValue;
		bool IsOverlay => GetComponent<Canvas>().renderMode == RenderMode.ScreenSpaceOverlay;

		// Appends the hits, topmost (last in hierarchy order) first.
		public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
		{
			var hits = new List<RaycastResult>();
			var camera = eventCamera;
			var hit = new RaycastResult { module = this, distance = camera != null ? transform.position.z - camera.transform.position.z : 0f };
			Collect(transform, eventData.position, hit, hits);
			hits.Reverse();
			resultAppendList.AddRange(hits);
		}

		static void Collect(Transform t, Vector2 screenPoint, RaycastResult hit, List<RaycastResult> hits)
		{
			if (!t.gameObject.activeInHierarchy)
				return;
			var g = t.GetComponent<Graphic>();
			if (g != null && g.raycastTarget && g.isActiveAndEnabled && UIScreen.Contains(t as RectTransform, screenPoint))
			{
				hit.gameObject = t.gameObject;
				hits.Add(hit);
			}
			foreach (Transform child in t)
				Collect(child, screenPoint, hit, hits);
		}
	}

	internal static class UIScreen
	{
		// As Unity's: none for an overlay canvas (or a camera one without its camera), else its camera or the main one.
		internal static Camera EventCamera(Canvas canvas)
		{
			if (canvas == null || canvas.renderMode == RenderMode.ScreenSpaceOverlay || canvas.renderMode == RenderMode.ScreenSpaceCamera && canvas.worldCamera == null)
				return null;
			return canvas.worldCamera != null ? canvas.worldCamera : Camera.main;
		}

		internal static Vector2 ToLocal(RectTransform rt, Vector2 screenPoint)
		{
			var camera = EventCamera(rt.GetComponentInParent<Canvas>());
			return rt.InverseTransformPoint(camera != null ? camera.ScreenToWorldPoint(screenPoint) : (Vector3)screenPoint);
		}

		internal static bool Contains(RectTransform rt, Vector2 screenPoint) => rt != null && rt.rect.Contains(ToLocal(rt, screenPoint));
	}
}
