// Stand-in for Unity's Camera, Light and Canvas (held state; orthographic screen/world maths on Screen's size, the
// cameras looking along z).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		[SerializeField] float _orthographicSize = 5f;
		[SerializeField] float _depth;

		// The first enabled camera on an active object tagged "MainCamera", as in Unity (null if none).
		public static Camera main
		{
			get
			{
				foreach (var go in Runtime.LiveObjects())
					if (go.tag == "MainCamera" && go.activeInHierarchy)
						foreach (var c in go.GetComponents<Camera>())
							if (c.enabled)
								return c;
				return null;
			}
		}

		public float orthographicSize { get => _orthographicSize; set => _orthographicSize = value; }
		// The order in which cameras draw: a higher depth draws over a lower one (the EventSystem ranks their canvases so).
		public float depth { get => _depth; set => _depth = value; }

		// Orthographic: the screen's height spans 2 * orthographicSize world units around the camera's position.
		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			float unitsPerPixel = 2f * _orthographicSize / Screen.height;
			var p = transform.position;
			return new Vector3(p.x + (position.x - Screen.width / 2f) * unitsPerPixel, p.y + (position.y - Screen.height / 2f) * unitsPerPixel, p.z + position.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			float pixelsPerUnit = Screen.height / (2f * _orthographicSize);
			var p = transform.position;
			return new Vector3(Screen.width / 2f + (position.x - p.x) * pixelsPerUnit, Screen.height / 2f + (position.y - p.y) * pixelsPerUnit, position.z - p.z);
		}
	}

	public sealed class Light : Behaviour
	{
		[SerializeField] float _intensity = 1f;
		[SerializeField] Color _color = Color.white;

		public float intensity { get => _intensity; set => _intensity = value; }
		public Color color { get => _color; set => _color = value; }
	}

	public enum RenderMode
	{
		ScreenSpaceOverlay = 0,
		ScreenSpaceCamera = 1,
		WorldSpace = 2,
	}

	// Before each frame is drawn (after LateUpdate) a root canvas in screen space covers the screen, as Unity drives its
	// RectTransform: the screen's size in pixels; an overlay canvas (or a camera one without its camera) one world unit a
	// pixel with its lower left corner at the world's origin; a Screen Space - Camera canvas at planeDistance in front of
	// its camera, scaled to the camera's view, so that a world position shows at the same screen point through both. A
	// world space canvas keeps its transform. Then the UI lays out (willRenderCanvases).
	public sealed class Canvas : Behaviour
	{
		static readonly List<Canvas> s_canvases = new List<Canvas>();

		[SerializeField] RenderMode _renderMode;
		[SerializeField] float _planeDistance = 100f;
		[SerializeField] float _referencePixelsPerUnit = 100f;
		[SerializeField] string _sortingLayerName = "Default";
		[SerializeField] Camera _worldCamera;

		public Canvas() => s_canvases.Add(this);

		public RenderMode renderMode { get => _renderMode; set => _renderMode = value; }
		public float referencePixelsPerUnit { get => _referencePixelsPerUnit; set => _referencePixelsPerUnit = value; }
		public string sortingLayerName { get => _sortingLayerName; set => _sortingLayerName = value; }
		public Camera worldCamera { get => _worldCamera; set => _worldCamera = value; }

		internal static event Action willRenderCanvases;

		internal static void Render()
		{
			s_canvases.RemoveAll(c => c._destroyed);
			foreach (var canvas in s_canvases.ToArray())
				if (canvas._gameObject.isLive && canvas.isActiveAndEnabled && canvas.transform.parent?.GetComponentInParent<Canvas>() == null)
					canvas.Place();
			Runtime.Raise(willRenderCanvases);
		}

		void Place()
		{
			if (_renderMode == RenderMode.WorldSpace || !(transform is RectTransform rt))
				return;
			var camera = _renderMode == RenderMode.ScreenSpaceCamera ? _worldCamera : null;
			float scale = camera != null ? 2f * camera.orthographicSize / Screen.height : 1f;
			var parentScale = rt._parent != null ? rt._parent.lossyScale : Vector3.one;
			rt.sizeDelta = new Vector2(Screen.width, Screen.height);
			rt.position = camera != null ? camera.transform.position + new Vector3(0f, 0f, _planeDistance) : new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
			rt.rotation = Quaternion.identity;
			rt.localScale = new Vector3(scale / parentScale.x, scale / parentScale.y, scale / parentScale.z);
		}
	}
}
