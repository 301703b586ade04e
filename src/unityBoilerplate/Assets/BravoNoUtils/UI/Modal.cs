using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace BravoNo.UI
{
    public class Modal : MonoBehaviour
    {
        public IModalDelegate Delegate;

        public Text headerText;
        
        public RectTransform contentArea;
        public Text descriptionText;

        public Button closeButton;
        public Button actionButton;
        
        public UnityEvent onCloseButtonPressed = new UnityEvent();
        public UnityEvent onActionButtonPressed = new UnityEvent();

        /// <summary>
        /// The UnityEvent fires first, then the optional delegate.
        /// </summary>
        public virtual void CloseButtonPressed()
        {
            onCloseButtonPressed?.Invoke();
            if (Delegate == null) { return; }
            Delegate.CloseButtonPressed(this);
        }

        public virtual void ActionButtonPressed()
        {
            onActionButtonPressed?.Invoke();
            if (Delegate == null) { return; }
            Delegate.ActionButtonPressed(this);
        }

        /**
         * Convenience util function for instantiating a given game object prefab and stretching it as a child of the
         * content area. Also provides optionality for setting header and action button text, which we find is a fairly
         * common pattern.
         */
        public GameObject LoadContent(GameObject prefab, string headerTextKey=null, string actionButtonTextKey = null)
        {
            // Replaces any earlier content.
            contentArea.DestroyChildren();
            // Instantiated under contentArea at world origin, then stretched by FillParent.
            GameObject content = GameObject.Instantiate(prefab, Vector3.zero, Quaternion.identity, contentArea);
            content.transform.FillParent();

            // A null key leaves the existing header text untouched; the same applies to the action
            // button text.
            if (headerTextKey != null)
            {
                headerText.LocalizeComponent().SetTerm(headerTextKey);    
            }

            if (actionButtonTextKey != null)
            {
                // Uses the first Text under the action button.
                actionButton.GetComponentInChildren<Text>().LocalizeComponent().SetTerm(actionButtonTextKey);   
            }

            return content;
        }
    }
}
