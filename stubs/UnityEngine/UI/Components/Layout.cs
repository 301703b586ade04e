// Stand-in for Unity's UnityEngine.UI layout (LayoutGroup, GridLayoutGroup, LayoutRebuilder): a grid lays out its
// children before each frame is drawn (Canvas.willRenderCanvases, where Unity rebuilds layouts), or when a rebuild is forced.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public abstract class LayoutGroup : UIBehaviour
	{
		[SerializeField] RectOffset _padding = new RectOffset();

		public RectOffset padding { get => _padding; set => _padding = value; }
	}

	// With Unity's defaults for what no asset sets: start corner and child alignment upper left, start axis horizontal.
	public class GridLayoutGroup : LayoutGroup
	{
		public enum Constraint
		{
			Flexible = 0,
			FixedColumnCount = 1,
			FixedRowCount = 2,
		}

		[SerializeField] Vector2 _cellSize = new Vector2(100f, 100f);
		[SerializeField] Vector2 _spacing;
		[SerializeField] Constraint _constraint;
		[SerializeField] int _constraintCount = 2;

		public Vector2 cellSize { get => _cellSize; set => _cellSize = value; }
		public Vector2 spacing { get => _spacing; set => _spacing = value; }
		public Constraint constraint { get => _constraint; set => _constraint = value; }
		public int constraintCount { get => _constraintCount; set => _constraintCount = value; }

		protected override void OnEnable()
		{
			base.OnEnable();
			Canvas.willRenderCanvases += SetCells;
		}

		protected override void OnDisable()
		{
			Canvas.willRenderCanvases -= SetCells;
			base.OnDisable();
		}

		// Each active child becomes a cell, row after row from the upper left corner inside the padding: as many columns
		// as fit the width (Flexible), or the constraint's columns, or as many as the constraint's rows need.
		internal void SetCells()
		{
			var rect = ((RectTransform)transform).rect;
			var cells = new List<RectTransform>();
			foreach (Transform child in transform)
				if (child.gameObject.activeInHierarchy && child is RectTransform cell)
					cells.Add(cell);
			int columns = _constraint == Constraint.FixedColumnCount ? _constraintCount
				: _constraint == Constraint.FixedRowCount ? Mathf.CeilToInt(cells.Count / (float)_constraintCount - 0.001f)
				: (int)Mathf.Floor((rect.width - padding.left - padding.right + _spacing.x + 0.001f) / (_cellSize.x + _spacing.x));
			columns = Mathf.Max(1, columns);
			for (int i = 0; i < cells.Count; i++)
			{
				var cell = cells[i];
				cell.anchorMin = cell.anchorMax = new Vector2(0f, 1f);
				cell.sizeDelta = _cellSize;
				float left = padding.left + (_cellSize.x + _spacing.x) * (i % columns), top = padding.top + (_cellSize.y + _spacing.y) * (i / columns);
				cell.localPosition = new Vector3(rect.xMin + left + _cellSize.x * cell.pivot.x, rect.yMax - top - _cellSize.y * (1f - cell.pivot.y), cell.localPosition.z);
			}
		}
	}

	public static class LayoutRebuilder
	{
		public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
		{
			foreach (var grid in layoutRoot.GetComponentsInChildren<GridLayoutGroup>())
				grid.SetCells();
		}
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
