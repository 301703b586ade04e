/*
 * Adds Tab navigation between UI selectables: when Tab is pressed while something is selected, it
 * moves the selection down, or up with Shift held. An input field also gets a synthetic pointer
 * click so its caret appears before the event system selects it.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BravoNo.UI
{
    public class UITabSelector : MonoBehaviour, IInputListener
    {
        private EventSystem _system;
        
        private void Start()
        {
            _system = EventSystem.current;
        }

        private void Update()
        {
            if (_system == null || _system.currentSelectedGameObject == null)
                return;

            if (!Input.GetKeyDown(KeyCode.Tab))
                return;

            var selector = _system.currentSelectedGameObject.GetComponent<Selectable>();
            if (selector == null)
                return;

            var shift = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);

            var next = shift
                ? selector.FindSelectableOnUp()
                : selector.FindSelectableOnDown();

            // With no neighbour in that direction, it walks the opposite way to the last
            // selectable, so Tab on the bottom element wraps to the top.
            if (next == null)
            {
                next = selector;
                Selectable newNext;
                if (shift)
                    while ((newNext = next.FindSelectableOnDown()) != null)
                        next = newNext;
                else
                    while ((newNext = next.FindSelectableOnUp()) != null)
                        next = newNext;
            }

            var inputField = next.GetComponent<InputField>();
            if (inputField != null)
                inputField.OnPointerClick(new PointerEventData(_system)); //if it's an input field, also set the text caret

            _system.SetSelectedGameObject(next.gameObject);
        }
    }
}
