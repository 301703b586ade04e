// Stand-in for Unity's UnityEngine.UI.Slider (left to right): value clamped to its range, onValueChanged when it
// changes; a press or drag sets the value from the pointer's place across the slider's rect.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Slider : Selectable, IDragHandler
	{
		[Serializable]
		public class SliderEvent : UnityEvent<float> { }

		[SerializeField] float _minValue;
		[SerializeField] float _maxValue = 1f;
		[SerializeField] float _value;
		[SerializeField] SliderEvent _onValueChanged = new SliderEvent();

		public SliderEvent onValueChanged { get => _onValueChanged; set => _onValueChanged = value; }

		public virtual float value
		{
			get => _value;
			set
			{
				value = Mathf.Clamp(value, _minValue, _maxValue);
				if (_value == value)
					return;
				_value = value;
				_onValueChanged.Invoke(value);
			}
		}

		public override void OnPointerDown(PointerEventData eventData)
		{
			base.OnPointerDown(eventData);
			UpdateDrag(eventData);
		}

		public virtual void OnDrag(PointerEventData eventData) => UpdateDrag(eventData);

		void UpdateDrag(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || !interactable || !(transform is RectTransform rt))
				return;
			var r = rt.rect;
			float t = Mathf.Clamp01((UIScreen.ToLocal(rt, eventData.position).x - r.x) / r.width);
			value = _minValue + (_maxValue - _minValue) * t;
		}
	}
}
