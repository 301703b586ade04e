// Stand-in for I2 Localization's I2.Loc.Localize component (writes its term's translation into the Text beside it).
using UnityEngine;
using UnityEngine.UI;

namespace I2.Loc
{
	public class Localize : MonoBehaviour
	{
		public string mTerm = string.Empty;

		void OnEnable()
		{
			OnLocalize();
		}

		public void SetTerm(string primary)
		{
			if (!string.IsNullOrEmpty(primary))
				mTerm = primary;
			OnLocalize(true);
		}

		public void OnLocalize(bool Force = false)
		{
			if (!Force && (!enabled || !gameObject.activeInHierarchy))
				return;
			if (string.IsNullOrEmpty(mTerm))
				return;
			string translation = LocalizationManager.GetTranslation(mTerm);
			LocalizationManager.ApplyLocalizationParams(ref translation, gameObject);
			// In this stub only a UI Text beside the component gets the translation. The plugin's
			// Localize also drives other targets, such as TextMeshPro texts.
			var text = GetComponent<Text>();
			if (text != null)
				text.text = translation;
		}
	}
}
