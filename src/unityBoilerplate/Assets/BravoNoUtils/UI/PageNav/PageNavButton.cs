/*
 * Hooks the Button on the same GameObject so a click passes this button to Delegate when one is
 * set. The owner can also recolour the icon, and isEnabled is set to true in Awake.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BravoNo.UI
{
    public class PageNavButton : MonoBehaviour
    {
        public IPageNavButtonDelegate Delegate;
        public PulloutPageData pageData;
        public Image icon;
        public bool isActive;
        public bool isEnabled;

        private void Awake()
        {
            isEnabled = true;
            var button = GetComponent<Button>();
            button.onClick.AddListener(OnClick);
            button.targetGraphic = GetComponent<Graphic>();
        }

        public void OnClick()
        {
            if (Delegate != null)
            {
                Delegate.OnPageNavButtonClick(this);
            }
        }

        public void UpdateIconColor(Color color)
        {
            icon.color = color;
        }
    }
}
