/*
 * Enables an Image while this object is selected in the EventSystem and disables it on deselect.
 * Show and Hide can also be called directly.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BravoNo.UI
{
    public class OnSelectImage : MonoBehaviour, ISelectHandler, IDeselectHandler
    {
        public Image image;
        
        public void Show()
        {
            image.enabled = true;
        }

        public void Hide()
        {
            image.enabled = false;
        }

        void ISelectHandler.OnSelect(BaseEventData eventData)
        {
            Show();
        }

        void IDeselectHandler.OnDeselect(BaseEventData eventData)
        {
            Hide();
        }
    }
}
