using System.Collections.Generic;
using UnityEngine;

namespace BravoNo.UI
{
    // Told by an EventBroadcaster of pointer events anywhere, unless they hit one of its ignored objects.
    public interface IEventListener
    {
        HashSet<GameObject> IgnoredGameObjects();

        void OnPointerDown();

        void OnPointerUp();

        void OnPointerClick();
    }
}
