// Stand-in for I2 Localization's I2.Loc.LocalizationManager (no term tables ship: a term reads as its key).
using System.Text.RegularExpressions;
using UnityEngine;

namespace I2.Loc
{
	public static class LocalizationManager
	{
		static readonly Regex _paramToken = new Regex(@"\{\[(.*?)\]\}");

		public static string CurrentLanguage { get; set; } = "English";

		public static string GetTranslation(string Term, bool FixForRTL = true, int maxLineLengthForRTL = 0, bool ignoreRTLnumbers = true, bool applyParameters = false, GameObject localParametersRoot = null, string overrideLanguage = null)
		{
			string translation = Term;
			if (applyParameters)
				ApplyLocalizationParams(ref translation, localParametersRoot);
			return translation;
		}

		// Replaces each {[NAME]} with the value that a params manager on the root object holds; unknown names stay.
		internal static void ApplyLocalizationParams(ref string translation, GameObject root)
		{
			if (string.IsNullOrEmpty(translation) || root == null)
				return;
			var managers = root.GetComponents<LocalizationParamsManager>();
			translation = _paramToken.Replace(translation, match =>
			{
				foreach (var manager in managers)
				{
					string value = manager.GetParameterValue(match.Groups[1].Value);
					if (value != null)
						return value;
				}
				return match.Value;
			});
		}
	}
}
