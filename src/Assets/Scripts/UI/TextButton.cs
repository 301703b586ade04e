/*
 * A Selectable that makes a Text act as a button: pointer down tints the text with highlightColor,
 * release or exit restores it, and a click fires onClick, with tint and click both gated by
 * interactable.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace BravoNo.UI {
  [RequireComponent(typeof(Text))]
  public class TextButton : Selectable, IPointerClickHandler, IPointerDownHandler, IPointerExitHandler, IPointerUpHandler {
    public Color highlightColor;
    public OnClickEvent onClick;

    [System.Serializable]
    public class OnClickEvent : UnityEvent { }

    private Text _text;

    private Color _normalColor;

    protected override void Awake() {
	      _text = GetComponent<Text>();
        // The color at Awake is what every release or exit restores, so later changes to the text
        // color are overwritten.
        _normalColor = _text.color;
    }
    void IPointerClickHandler.OnPointerClick(PointerEventData eventData) {
      if (interactable) {
        onClick.Invoke();
      }
    }
    void IPointerDownHandler.OnPointerDown(PointerEventData eventData) {
      if (interactable) {
        _text.color = highlightColor;
      }
    }
    void IPointerExitHandler.OnPointerExit(PointerEventData eventData) {
      _text.color = _normalColor;
    }
    void IPointerUpHandler.OnPointerUp(PointerEventData eventData) {
      _text.color = _normalColor;
    }
  }
}
