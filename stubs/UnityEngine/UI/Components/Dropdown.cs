// Stand-in for Unity's UnityEngine.UI.Dropdown: its options and the chosen index (the list it opens is not modelled).
using System;
using System.Collections.Generic;

namespace UnityEngine.UI
{
	public class Dropdown : Selectable
	{
		[Serializable]
		public class OptionData
		{
			public string text;
		}

		[SerializeField] List<OptionData> _options = new List<OptionData>();
		[SerializeField] int _value;

		public List<OptionData> options => _options;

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

		public void AddOptions(List<string> options) => _options.AddRange(options.ConvertAll(text => new OptionData { text = text }));
	}
}
