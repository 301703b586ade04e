// Stand-in for Unity's UnityEngine.UI.Dropdown: its options and the chosen index (the list it opens is not modelled).
using System.Collections.Generic;

namespace UnityEngine.UI
{
	public class Dropdown : Selectable
	{
		[SerializeField] List<string> _options = new List<string>();
		[SerializeField] int _value;

		// Clamped to the options; ignored while there are none, as in Unity.
		public int value
		{
			get => _value;
			set
			{
				if (_options.Count > 0)
					_value = Mathf.Clamp(value, 0, _options.Count - 1);
			}
		}

		public void AddOptions(List<string> options) => _options.AddRange(options);
	}
}
