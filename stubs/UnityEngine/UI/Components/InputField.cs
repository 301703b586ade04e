// Stand-in for Unity's UnityEngine.UI.InputField: the text (shown by its text component), onValueChanged when it
// changes, and focus as selection; onEndEdit with the text when the focused field is deselected or disabled, or
// Return/Enter is pressed in it (the field stays selected, unfocused).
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
		[SerializeField] OnChangeEvent _onEndEdit = new OnChangeEvent();
		[NonSerialized] bool _focused;

		public Text textComponent { get => _textComponent; set => _textComponent = value; }

		public OnChangeEvent onValueChanged { get => _onValueChanged; set => _onValueChanged = value; }
		public OnChangeEvent onEndEdit { get => _onEndEdit; set => _onEndEdit = value; }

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
			if (!IsActive() || !interactable || EventSystem.current == null)
				return;
			_focused = true;
			if (EventSystem.current.currentSelectedGameObject != gameObject)
				EventSystem.current.SetSelectedGameObject(gameObject);
		}

		// Ends the focused field's edit.
		void DeactivateInputField()
		{
			if (!_focused)
				return;
			_focused = false;
			_onEndEdit.Invoke(_text);
		}

		public override void OnSelect(BaseEventData eventData) => ActivateInputField();
		public override void OnDeselect(BaseEventData eventData) => DeactivateInputField();

		protected override void OnDisable()
		{
			DeactivateInputField();
			base.OnDisable();
		}

		void Update()
		{
			if (_focused && (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter)))
				DeactivateInputField();
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Left)
				ActivateInputField();
		}
	}
}
