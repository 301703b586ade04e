// Stand-in for Unity's UnityEngine.UI layout (LayoutGroup, GridLayoutGroup, LayoutRebuilder): settings held, nothing laid out.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public abstract class LayoutGroup : UIBehaviour
	{
		[SerializeField] RectOffset _padding = new RectOffset();

		public RectOffset padding { get => _padding; set => _padding = value; }
	}

	public class GridLayoutGroup : LayoutGroup
	{
		[SerializeField] Vector2 _cellSize = new Vector2(100f, 100f);
		[SerializeField] Vector2 _spacing;

		public Vector2 cellSize { get => _cellSize; set => _cellSize = value; }
		public Vector2 spacing { get => _spacing; set => _spacing = value; }
	}

	public static class LayoutRebuilder
	{
		// Layout is not computed: RectTransforms keep the sizes set on them.
		public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
	}
}

namespace UnityEngine
{
	// Unity's UnityEngine.RectOffset belongs to the core; it is here because only LayoutGroup.padding uses it.
	[System.Serializable]
	public class RectOffset
	{
		public int left { get; set; }
		public int right { get; set; }
		public int top { get; set; }
		public int bottom { get; set; }
	}
}
