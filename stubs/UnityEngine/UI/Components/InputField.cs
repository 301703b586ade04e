// Stand-in for Unity's UnityEngine.UI.InputField: the text (shown by its text component), onValueChanged when it
// changes, and focus as selection.
// Keyboard typing is not modelled: the host or a test sets text.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class InputField : Selectable, IPointerClickHandler
	{
		[Serializable]
		public class OnChangeEvent : UnityEvent<string> { }

		[SerializeField] string _text = "";
		[SerializeField] OnChangeEvent _onValueChanged = new OnChangeEvent();
		[SerializeField] Text _textComponent;

		public Text textComponent { get => _textComponent; set => _textComponent = value; }

		public OnChangeEvent onValueChanged { get => _onValueChanged; set => _onValueChanged = value; }

		public string text
		{
			get => _text;
			set
			{
				value = value ?? "";
				if (_text == value)
					return;
				_text = value;
				if (_textComponent != null)
					_textComponent.text = value;
				_onValueChanged.Invoke(_text);
			}
		}

		// Focuses the field: it becomes the EventSystem's selected object (Unity does this at its next LateUpdate).
		public void ActivateInputField()
		{
			if (IsActive() && interactable && EventSystem.current != null && EventSystem.current.currentSelectedGameObject != gameObject)
				EventSystem.current.SetSelectedGameObject(gameObject);
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Left)
				ActivateInputField();
		}
	}
}
