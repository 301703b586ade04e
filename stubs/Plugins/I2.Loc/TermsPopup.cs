// Stand-in for I2 Localization's I2.Loc.TermsPopup inspector attribute.
using UnityEngine;

namespace I2.Loc
{
	public class TermsPopup : PropertyAttribute
	{
		public TermsPopup(string filter = "") { }
	}
}
