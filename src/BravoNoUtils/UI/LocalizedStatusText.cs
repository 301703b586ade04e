/*
 * Shows a coloured status message, either as raw text or as a term through the required Localize
 * component, and hides it by deactivating the GameObject. Raw-text methods call
 * SetLocalizationEnabled(false) before writing the text. Key methods call
 * SetLocalizationEnabled(true) and then set the term.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

namespace BravoNo.UI
{
    [RequireComponent(typeof(Localize))]
    public class LocalizedStatusText : MonoBehaviour
    {
        public Text text;
        public Color errorColor;
        public Color successColor;

        public void DisplayErrorMessage(string errorMessage)
        {
            this.SetLocalizationEnabled(false);
            gameObject.SetActive(true);
            text.color = errorColor;
            text.text = errorMessage;
        }

        public void DisplayErrorMessageKey(string errorMessageKey)
        {
            this.SetLocalizationEnabled(true);
            gameObject.SetActive(true);
            text.color = errorColor;
            // Only the term is set here, so the visible string comes from the Localize component,
            // while the colour set above stays in place.
            this.LocalizeComponent().SetTerm(errorMessageKey);
        }

        public void DisplaySuccessMessage(string successMessage)
        {
            this.SetLocalizationEnabled(false);
            gameObject.SetActive(true);
            text.color = successColor;
            text.text = successMessage;
        }

        public void DisplaySuccessMessageKey(string successMessageKey)
        {
            this.SetLocalizationEnabled(true);
            gameObject.SetActive(true);
            text.color = successColor;
            this.LocalizeComponent().SetTerm(successMessageKey);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
