/*
 * Slides a UI panel between its startPosition and endPosition anchored positions. Display animates
 * toward endPosition and, when given a duration, starts a timer that calls Dismiss, which animates
 * back toward startPosition. Both positions are nullable, and when the needed one is null the
 * method warns and does nothing. _currentRoutine holds the single pending auto-dismiss timer.
 */
using System.Collections;
using System.Collections.Generic;
using BravoNo;
using UnityEngine;

/**
 * Slide in and/or out some UI panel
 */
namespace BravoNo.UI
{
    public partial class DisplayPanel : MonoBehaviour
    {
        private Coroutine _currentRoutine;
        
        /// <summary>
        /// The cast yields null if the transform is not a RectTransform.
        /// </summary>
        public RectTransform rectTransform => transform as RectTransform;

        /**
         * Slide in the panel
         */
        public void Display(float? displayDuration = null, float animationTickDuration=8)
        {
            if (endPosition == null)
            {
                this.LogWarning("Missing end position");
                return;
            }
            
            this.AnimateAnchoredPosition(rectTransform, animationTickDuration, rectTransform.anchoredPosition, endPosition.GetValueOrDefault());
            
            // Without a duration the panel stays shown until Dismiss is called.
            if (displayDuration != null)
            {
                // Stopping the earlier timer restarts the countdown. For example, Display(3) at
                // t=0 followed by Display(3) at t=2 dismisses once at t=5, not at t=3.
                if (_currentRoutine != null) StopCoroutine(_currentRoutine);
                
                _currentRoutine = StartCoroutine(DelayDismiss(displayDuration.GetValueOrDefault())); 
            }
        }

        private IEnumerator DelayDismiss(float duration)
        {
            yield return new WaitForSeconds(duration);
            Dismiss();
            _currentRoutine = null;
        }
        
        /**
         * Slide out the panel
         */
        public void Dismiss(float tickDuration = 8)
        {
            if (startPosition == null)
            {
                this.LogWarning("Missing start position");
                return;
            }
            this.AnimateAnchoredPosition(rectTransform, tickDuration, rectTransform.anchoredPosition, startPosition.GetValueOrDefault());
        }
    }
}
