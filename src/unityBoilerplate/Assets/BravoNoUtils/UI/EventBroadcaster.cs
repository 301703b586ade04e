/**
 * Enables an arbitrary number of objects to be notified of global events like clicks and pointer presses.
 * We use this across all canvases for handling e.g. when to hide inspectors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BravoNo;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BravoNo.UI
{
    public class EventBroadcaster : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler
    {
        private GraphicRaycaster _raycaster;
        private List<IEventListener> _listeners = new List<IEventListener>();

        public GraphicRaycaster raycaster
        {
            get
            {
                // Unity's null check means the lookup repeats while no GraphicRaycaster exists.
                if (_raycaster == null)
                {
                    _raycaster = GetComponent<GraphicRaycaster>();
                }

                return _raycaster;
            }
        }

        /// <summary>
        /// Adding a listener twice has no effect, so each listener gets an event once.
        /// </summary>
        public void Subscribe(IEventListener listener)
        {
            if (!_listeners.Contains(listener))
            {
                _listeners.Add(listener);
            }
        }

        public void Unsubscribe(IEventListener listener)
        {
            if (_listeners.Contains(listener))
            {
                _listeners.Remove(listener);
            }
        }

        void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
        {
            SendMessageIfNeeded(eventData, nameof(IPointerDownHandler.OnPointerDown));
        }

        void IPointerUpHandler.OnPointerUp(PointerEventData eventData)
        {
            SendMessageIfNeeded(eventData, nameof(IPointerUpHandler.OnPointerUp));
        }

        void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
        {
            SendMessageIfNeeded(eventData, nameof(IPointerClickHandler.OnPointerClick));
        }

        /**
         * If an event listener has set a useful value for ignoredGameObjects() then we know that we should only send
         * out a message if we didn't click/touch/etc one of those ignored game objects.
         */
        private void SendMessageIfNeeded(PointerEventData eventData, string message)
        {
            // Listeners must not Subscribe or Unsubscribe from inside a callback: the list is
            // being enumerated, and changing it throws.
            foreach (var listener in _listeners)
            {
                var ignoredGameObjects = listener.IgnoredGameObjects();
                if (ignoredGameObjects == null || ignoredGameObjects.IsEmpty())
                {
                    // Dispatch by reflection: message is the handler's method name, so
                    // IEventListener must declare parameterless methods with the same names. A
                    // rename on either side fails only at run time.
                    typeof(IEventListener).GetMethod(message).Invoke(listener, null);    
                }
                else
                {
                    // ToList snapshots the set because it is extended while iterated. This mutates
                    // the set the listener returned.
                    foreach (var go in ignoredGameObjects.ToList())
                    {
                        ignoredGameObjects.UnionWith(go.transform.Children());
                    }
                    // Raycasts only through this object's GraphicRaycaster. With none, hits are
                    // empty and every listener is notified.
                    var hitGameObjects = eventData.GameObjectHits(raycaster);
                    if (!ignoredGameObjects.Overlaps(hitGameObjects))
                    {
                        typeof(IEventListener).GetMethod(message).Invoke(listener, null);    
                    }
                }
            }
        }
    }
}
