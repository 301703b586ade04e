// Stand-in for Unity's UnityEngine.RectTransform: held layout state; anchoredPosition is the local position.
namespace UnityEngine
{
	/// <summary>
	/// Keeps anchors, pivot and sizeDelta as plain values with no layout pass; offsetMin, offsetMax
	/// and rect are recomputed on each read, and a changed sizeDelta notifies a live object.
	/// </summary>
	public sealed class RectTransform : Transform
	{
		Vector2 _sizeDelta = new Vector2(100f, 100f);

		internal RectTransform() { }

		public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);

		public Vector2 anchoredPosition
		{
			get => localPosition;
			set => localPosition = new Vector3(value.x, value.y, localPosition.z);
		}

		public Vector3 anchoredPosition3D { get => localPosition; set => localPosition = value; }

		public Vector2 sizeDelta
		{
			get => _sizeDelta;
			set
			{
				if (_sizeDelta == value)
					return;
				_sizeDelta = value;
				if (_gameObject.isLive)
					Runtime.SendToAll(_gameObject, "OnRectTransformDimensionsChange", null);
			}
		}

		public Vector2 offsetMin
		{
			get => anchoredPosition - Scale(sizeDelta, pivot);
			set
			{
				var delta = value - offsetMin;
				sizeDelta -= delta;
				anchoredPosition += Scale(delta, Vector2.one - pivot);
			}
		}

		public Vector2 offsetMax
		{
			get => anchoredPosition + Scale(sizeDelta, Vector2.one - pivot);
			set
			{
				var delta = value - offsetMax;
				sizeDelta += delta;
				anchoredPosition += Scale(delta, pivot);
			}
		}

		// The size is sizeDelta plus the anchors' share of the parent rect.
		public Rect rect
		{
			get
			{
				var size = sizeDelta;
				if (_parent is RectTransform p)
				{
					var ps = p.rect;
					size += Scale(anchorMax - anchorMin, new Vector2(ps.width, ps.height));
				}
				return new Rect(-Scale(size, pivot), size);
			}
		}

		static Vector2 Scale(Vector2 a, Vector2 b) => new Vector2(a.x * b.x, a.y * b.y);
	}
}
