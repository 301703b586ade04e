// Stand-in for EnhancedScroller's EnhancedUI.EnhancedScroller.EnhancedScrollerCellView.
using UnityEngine;

namespace EnhancedUI.EnhancedScroller
{
	/// <summary>
	/// Holds only the identifier. The plugin's cell view also keeps its data and cell index.
	/// </summary>
	public class EnhancedScrollerCellView : MonoBehaviour
	{
		public string cellIdentifier;
	}
}
