/*
 * Colors a Text with onColor or offColor by the Toggle's state, applied at Start, on each value
 * change and whenever the parameterless overload is called.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BravoNo.UI {
  [ExecuteInEditMode]
  public class ToggleText : MonoBehaviour {
    public Text text;

    public Color offColor;

    public Color onColor;

    private void Start() {
      Toggle me = GetComponent<Toggle>();
      me.onValueChanged.AddListener(UpdateTextColor);
      UpdateTextColor(me.isOn);
    }

    public void UpdateTextColor() {
      Toggle me = GetComponent<Toggle>();

      UpdateTextColor(me.isOn);
    }

    public void UpdateTextColor(bool newValue) {
      text.color = newValue ? onColor : offColor;
    }
  }
}
