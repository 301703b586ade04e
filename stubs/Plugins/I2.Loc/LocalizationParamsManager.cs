// Stand-in for I2 Localization's I2.Loc.LocalizationParamsManager (the {[NAME]} values of a localized text).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace I2.Loc
{
	public class LocalizationParamsManager : MonoBehaviour
	{
		[Serializable]
		public struct ParamValue
		{
			public string Name, Value;
		}

		[SerializeField] List<ParamValue> _params = new List<ParamValue>();

		public string GetParameterValue(string ParamName)
		{
			foreach (var param in _params)
				if (param.Name == ParamName)
					return param.Value;
			return null;
		}

		public void SetParameterValue(string ParamName, string ParamValue, bool localize = true)
		{
			int index = _params.FindIndex(p => p.Name == ParamName);
			var entry = new LocalizationParamsManager.ParamValue { Name = ParamName, Value = ParamValue };
			if (index < 0)
				_params.Add(entry);
			else
				_params[index] = entry;
			if (localize)
			{
				var localizeComponent = GetComponent<Localize>();
				if (localizeComponent != null)
					localizeComponent.OnLocalize(true);
			}
		}
	}
}
