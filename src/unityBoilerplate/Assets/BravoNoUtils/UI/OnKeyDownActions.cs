/*
 * Runs inspector-configured UnityEvents when any of an entry's listed keys is pressed, checking
 * every entry each frame while the object is active. When the EventSystem's selected object has an
 * InputField, an entry is skipped unless ignoreInputField is set, so typed keys do not trigger it.
 * Each match passes a callback to OnEndOfFrame, and that callback invokes the entry's event with
 * the pressed KeyCode.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace BravoNo.UI
{
    public class OnKeyDownActions : MonoBehaviour, IInputListener
    {
        [Serializable]
        public class Entry
        {
            [Serializable]
            public class Event : UnityEvent<KeyCode> {}

            public KeyCode[] keyCodes;
            public Event onKeyDown;
            
            [Tooltip("Ignores the fact that an input field is selected. Useful for Enter/Tab key actions.")]
            public bool ignoreInputField = false;
        }

        public List<Entry> keyDownActionEntries;

        private EventSystem _system;

        private void Start()
        {
            // This is read only once, so if no EventSystem exists at Start, Update does nothing
            // for the life of this component.
            _system = EventSystem.current;
        }

        private void Update()
        {
            if (!gameObject.activeSelf || _system == null) return;
            
            bool inputFieldSelected = _system.currentSelectedGameObject != null && _system.currentSelectedGameObject.GetComponent<InputField>() != null;
            
            foreach (Entry entry in keyDownActionEntries)
            {
                if (inputFieldSelected && !entry.ignoreInputField) continue;
                
                foreach (var keyCode in entry.keyCodes)
                {
                    if (Input.GetKeyDown(keyCode))
                    {
                        // If two of an entry's keys go down in the same frame, a callback is
                        // queued for each key.
                        this.OnEndOfFrame(() =>
                        {
                            entry.onKeyDown.Invoke(keyCode);
                        });
                    }
                }
            }
        }
    }
}
