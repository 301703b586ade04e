// Stand-in for EnhancedScroller's EnhancedUI.EnhancedScroller.EnhancedScroller (headless: every cell is visible).
using System.Collections.Generic;
using UnityEngine;

namespace EnhancedUI.EnhancedScroller
{
	public class EnhancedScroller : MonoBehaviour
	{
		IEnhancedScrollerDelegate _delegate;
		bool _reloadData;
		Transform _container;
		Transform _recycledContainer;
		readonly List<EnhancedScrollerCellView> _activeCellViews = new List<EnhancedScrollerCellView>();
		readonly List<EnhancedScrollerCellView> _recycledCellViews = new List<EnhancedScrollerCellView>();

		// Setting the delegate reloads the data on the next Update, as the plugin does.
		public IEnhancedScrollerDelegate Delegate
		{
			get => _delegate;
			set
			{
				_delegate = value;
				_reloadData = true;
			}
		}

		void Update()
		{
			if (_reloadData)
				ReloadData();
		}

		// Recycles the shown cells, then asks the delegate for the count, each size and each cell view.
		public void ReloadData()
		{
			_reloadData = false;
			EnsureContainers();
			foreach (var cellView in _activeCellViews)
				Recycle(cellView);
			_activeCellViews.Clear();
			if (_delegate == null)
				return;
			int count = _delegate.GetNumberOfCells(this);
			for (int dataIndex = 0; dataIndex < count; dataIndex++)
			{
				float size = _delegate.GetCellViewSize(this, dataIndex);
				var cellView = _delegate.GetCellView(this, dataIndex, dataIndex);
				cellView.transform.SetParent(_container, false);
				cellView.transform.SetAsLastSibling();
				if (cellView.transform is RectTransform rect)
					rect.sizeDelta = new Vector2(rect.sizeDelta.x, size);
				_activeCellViews.Add(cellView);
			}
		}

		// A recycled cell of the prefab's identifier (and, as prefabs built in code may leave it unset, its type),
		// or a new instance of the prefab under the scroller's container.
		public EnhancedScrollerCellView GetCellView(EnhancedScrollerCellView cellPrefab)
		{
			EnsureContainers();
			int index = _recycledCellViews.FindIndex(c => c.cellIdentifier == cellPrefab.cellIdentifier && c.GetType() == cellPrefab.GetType());
			if (index >= 0)
			{
				var recycled = _recycledCellViews[index];
				_recycledCellViews.RemoveAt(index);
				return recycled;
			}
			var cellView = Instantiate(cellPrefab.gameObject).GetComponent<EnhancedScrollerCellView>();
			cellView.transform.SetParent(_container, false);
			return cellView;
		}

		void Recycle(EnhancedScrollerCellView cellView)
		{
			if (cellView == null)
				return;
			cellView.transform.SetParent(_recycledContainer, false);
			_recycledCellViews.Add(cellView);
		}

		void EnsureContainers()
		{
			if (_container != null)
				return;
			_container = new GameObject("Container").transform;
			_container.SetParent(transform, false);
			var recycled = new GameObject("Recycled Cells");
			recycled.transform.SetParent(transform, false);
			recycled.SetActive(false);
			_recycledContainer = recycled.transform;
		}
	}
}
