/*
 * Turns a pointer press and release on this object into one "on" and one "off" call that
 * subclasses override. The _isOn flag pairs them, so a second press before a release, or a release
 * with no press, calls nothing.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace BravoNo.UI
{
    // Applies "on" while its button is pressed and "off" when it is released.
    public class ButtonToggleListener : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        private bool _isOn;

        void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
        {
            if (!_isOn)
            {
                _isOn = true;
                DoApplyOn(eventData);
            }
        }

        void IPointerUpHandler.OnPointerUp(PointerEventData eventData)
        {
            if (_isOn)
            {
                _isOn = false;
                DoApplyOff(eventData);
            }
        }

        /// <summary>
        /// Empty here, so an unextended listener does nothing; the data passed is the pointer
        /// event.
        /// </summary>
        protected virtual void DoApplyOn(BaseEventData data = null)
        {
        }

        protected virtual void DoApplyOff(BaseEventData data = null)
        {
        }
    }
}
