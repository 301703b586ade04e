/*
 * Tints an optional Image and Text with one of two colours, depending on whether the Selectable on
 * the same GameObject is interactable. That Selectable must exist when Start runs. The colour is
 * set once in Start, and then again in Update only on frames where the interactable state has
 * changed.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BravoNo.UI
{
    public class OnInteractableColor : MonoBehaviour
    {
        public Image image;
        public Text text;
        
        public Color interactableColor;
        public Color disabledColor;

        private Selectable _selectable;
        private bool _wasInteractable;

        private void Start()
        {
            _selectable = GetComponent<Selectable>();
            _wasInteractable = _selectable.interactable;
            UpdateColor();
        }

        private void UpdateColor()
        {
            if (image != null)
            {
                image.color = CurrentColor();
            }

            if (text != null)
            {
                text.color = CurrentColor();
            }
        }

        private Color CurrentColor() => _selectable.interactable ? interactableColor : disabledColor;

        void Update()
        {
            // The condition is true exactly when the state differs from last frame's, so the
            // colours are not rewritten every frame.
            if ((_wasInteractable && !_selectable.interactable) || (!_wasInteractable && _selectable.interactable))
            {
                UpdateColor();
            }

            _wasInteractable = _selectable.interactable;
        }
    }
}
