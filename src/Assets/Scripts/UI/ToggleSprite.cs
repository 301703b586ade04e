/*
 * Shows a Toggle's graphic when on and its targetGraphic when off, hiding the other one, in edit
 * mode too. Start subscribes to value changes and applies the initial state; the parameterless
 * overload re-reads isOn.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BravoNo.UI {
  [ExecuteInEditMode]
  public class ToggleSprite : MonoBehaviour {
    private Graphic _offGraphic;

    private Graphic _onGraphic;

    private void Awake() {
      Toggle me = GetComponent<Toggle>();

      _offGraphic = me.targetGraphic;
      _onGraphic = me.graphic;
    }

    private void Start() {
      Toggle me = GetComponent<Toggle>();

      me.onValueChanged.AddListener(UpdateDisplayedSprite);
      UpdateDisplayedSprite(me.isOn);
    }   

    public void UpdateDisplayedSprite() {
      Toggle me = GetComponent<Toggle>();

      UpdateDisplayedSprite(me.isOn);
    }

    public void UpdateDisplayedSprite(bool newValue) {
      _onGraphic.enabled = newValue;
      _offGraphic.enabled = !newValue;
    }

  }
}
