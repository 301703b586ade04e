using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace BravoNo.UI
{
    /**
     * Shifts relatively positioned children underneath it whenever ApplyOn() or ApplyOff(). Useful for managing shiftable
     * buttons that sit "on top of" content like an attached rule/order of operations pullout.
     */
    public class ContentShifter : ButtonToggleListener
    {
        /**
         * Children that should not be shifted.
         */
        [Tooltip("Children that should not be shifted")]
        public List<GameObject> staticChildren;
    
        // Allow arbitrary other game objects. Useful if we're unable to nest the shiftable content in the shifter object
        // due to parenting/pooling/UI Panel constraints
        public List<GameObject> otherShiftingObjects;
    
        /// <summary>
        /// With the default, On lowers each shifted transform's local y by 2.
        /// </summary>
        public Vector3 relativeShift = new Vector3(0, 2, 0);
    
        /// <summary>
        /// On moves content by minus relativeShift and Off adds it back. Calls must alternate: two
        /// Ons in a row shift everything twice.
        /// </summary>
        protected override void DoApplyOn(BaseEventData data = null)
        {
            base.DoApplyOn(data);
            
            foreach (var child in IterateTransformsToShift())
            {
                child.localPosition -= relativeShift;
            }
        }

        protected override void DoApplyOff(BaseEventData data = null)
        {
            base.DoApplyOff(data);
            
            foreach (var child in IterateTransformsToShift())
            {
                child.localPosition += relativeShift;
            }
        }

        /// <summary>
        /// Yields only direct children, not deeper descendants. A null staticChildren list shifts
        /// every child, and null entries in otherShiftingObjects are skipped.
        /// </summary>
        private IEnumerable<Transform> IterateTransformsToShift()
        {
            foreach(Transform child in transform)
            {
                if (staticChildren == null || !staticChildren.Contains(child.gameObject))
                {
                    yield return child;
                }
            }
            
            if (otherShiftingObjects != null)
            {
                foreach (var go in otherShiftingObjects)
                {
                    if (go != null)
                    {
                        yield return go.transform;
                    }
                }
            }
        }
    }
}
