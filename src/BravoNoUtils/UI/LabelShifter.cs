/*
 * Moves its transform between two local positions fixed once in Start from where it begins. If
 * startOn is set, the current spot is the on position and off is on + relativeShift; otherwise the
 * current spot is off and on is off − relativeShift.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BravoNo.UI
{
    public class LabelShifter : MonoBehaviour
    {
        public bool startOn;
        public Vector3 relativeShift = new Vector3(0, 3, 0);

        private Vector3 _offPosition;
        private Vector3 _onPosition;

        private void Start()
        {
            if (startOn)
            {
                _onPosition = transform.localPosition;
                _offPosition = _onPosition + relativeShift;
            }
            else
            {
                _offPosition = transform.localPosition;
                // Starting at (0,10,0) with the default shift of (0,3,0), off stays (0,10,0) and
                // on becomes (0,7,0).
                _onPosition = _offPosition - relativeShift;
            }
        }

        public void ShiftOn()
        {
            transform.localPosition = _onPosition;
        }

        public void ShiftOff()
        {
            transform.localPosition = _offPosition;
        }

        public void ShiftToggle(Toggle toggle)
        {
            if (toggle.isOn)
            {
                ShiftOn();
            }
            else
            {
                ShiftOff();
            }
        }
    }
}
