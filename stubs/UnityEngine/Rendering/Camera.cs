// Stand-in for Unity's Camera, Light and Canvas (held state; orthographic screen/world maths on Screen's size).
namespace UnityEngine
{
	public class Camera : Behaviour
	{
		[SerializeField] float _orthographicSize = 5f;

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

	public sealed class Canvas : Behaviour
	{
		[SerializeField] float _referencePixelsPerUnit = 100f;
		[SerializeField] string _sortingLayerName = "Default";
		[SerializeField] Camera _worldCamera;

		public float referencePixelsPerUnit { get => _referencePixelsPerUnit; set => _referencePixelsPerUnit = value; }
		public string sortingLayerName { get => _sortingLayerName; set => _sortingLayerName = value; }
		public Camera worldCamera { get => _worldCamera; set => _worldCamera = value; }
	}
}
