/*
 * Colours an Image with selectedColor when it is selected through any event that is not exactly a
 * PointerEventData. It restores the colour captured in Awake on deselect, pointer release or
 * pointer exit.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BravoNo.UI
{
    public class OnSelectColor: MonoBehaviour, ISelectHandler, IDeselectHandler, IPointerUpHandler, IPointerExitHandler
    {
        public Image image;
        public Color selectedColor;

        private Color _startColor;

        private void Awake()
        {
            _startColor = image.color;
        }

        public void Color()
        {
            image.color = selectedColor;
        }

        public void Uncolor()
        {
            image.color = _startColor;
        }

        void ISelectHandler.OnSelect(BaseEventData eventData)
        {
            // The comparison checks the exact type, so an event whose type derives from
            // PointerEventData would still colour the image.
            if (eventData.GetType() != typeof(PointerEventData))
            {
                Color();    
            }
        }

        void IDeselectHandler.OnDeselect(BaseEventData eventData)
        {
            Uncolor();
        }

        void IPointerUpHandler.OnPointerUp(PointerEventData eventData)
        {
            Uncolor();
        }

        void IPointerExitHandler.OnPointerExit(PointerEventData eventData)
        {
            Uncolor();
        }
    }
}
