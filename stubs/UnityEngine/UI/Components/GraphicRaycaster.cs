// Stand-in for Unity's UnityEngine.UI.GraphicRaycaster: which raycast-target Graphics of its canvas lie under a screen point.
// The maths are kept simple (UIScreen): a screen point is a world point (z left out), taken through the canvas's
// worldCamera.ScreenToWorldPoint when the canvas has one (Screen Space - Camera), else as it is (an overlay canvas,
// one world unit a pixel). A RectTransform is hit when that point, in its local space, lies in its rect.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(Canvas))]
	public class GraphicRaycaster : BaseRaycaster
	{
		// Appends the hits, topmost (last in hierarchy order) first.
		public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
		{
			var hits = new List<RaycastResult>();
			Collect(transform, eventData.position, hits);
			hits.Reverse();
			resultAppendList.AddRange(hits);
		}

		static void Collect(Transform t, Vector2 screenPoint, List<RaycastResult> hits)
		{
			if (!t.gameObject.activeInHierarchy)
				return;
			var g = t.GetComponent<Graphic>();
			if (g != null && g.raycastTarget && g.isActiveAndEnabled && UIScreen.Contains(t as RectTransform, screenPoint))
				hits.Add(new RaycastResult { gameObject = t.gameObject });
			foreach (Transform child in t)
				Collect(child, screenPoint, hits);
		}
	}

	internal static class UIScreen
	{
		internal static Vector2 ToLocal(RectTransform rt, Vector2 screenPoint)
		{
			var canvas = rt.GetComponentInParent<Canvas>();
			var camera = canvas != null ? canvas.worldCamera : null;
			return rt.InverseTransformPoint(camera != null ? camera.ScreenToWorldPoint(screenPoint) : (Vector3)screenPoint);
		}

		internal static bool Contains(RectTransform rt, Vector2 screenPoint) => rt != null && rt.rect.Contains(ToLocal(rt, screenPoint));
	}
}
