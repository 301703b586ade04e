/*
 * While its own object is selected, Return or keypad Enter moves selection to the Selectable below
 * it, scheduled through OnEndOfFrame. The EventSystem is captured at Start; if none exists then,
 * nothing happens.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace BravoNo.UI {
  public class UIEnterNavigator : MonoBehaviour, IInputListener {
    EventSystem _system;
    Selectable _selectable;

    private void Start() {
      _selectable = GetComponent<Selectable>();
      _system = EventSystem.current;
    }

    private void Update() {
      if (_system == null || (_system.currentSelectedGameObject != gameObject))
        return;

      if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter)) {
        Selectable next = _selectable.FindSelectableOnDown();

        if (next)
          this.OnEndOfFrame(next.Select);
      }
    }
  }
}
