// Stand-in for Unity's UnityEngine.UI.Toggle and ToggleGroup: isOn raises onValueChanged when it changes; a group
// that does not allow switching off keeps one toggle on (turning one on turns the others off).
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Toggle : Selectable, IPointerClickHandler
	{
		[Serializable]
		public class ToggleEvent : UnityEvent<bool> { }

		public Graphic graphic;
		[SerializeField] ToggleGroup _group;
		[SerializeField] bool _isOn;
		public ToggleEvent onValueChanged = new ToggleEvent();

		public ToggleGroup group { get => _group; set => SetToggleGroup(value, true); }

		public bool isOn
		{
			get => _isOn;
			set
			{
				if (_isOn == value)
					return;
				_isOn = value;
				if (_group != null && _group.IsActive() && IsActive() && (_isOn || !_group.AnyTogglesOn() && !_group.allowSwitchOff))
				{
					_isOn = true;
					_group.NotifyToggleOn(this);
				}
				onValueChanged.Invoke(_isOn);
			}
		}

		// The group knows the toggle while the toggle is enabled; joining it on turns the others off.
		void SetToggleGroup(ToggleGroup newGroup, bool setMember)
		{
			if (_group != null)
				_group.UnregisterToggle(this);
			if (setMember)
				_group = newGroup;
			if (newGroup != null && IsActive())
			{
				newGroup.RegisterToggle(this);
				if (_isOn)
					newGroup.NotifyToggleOn(this);
			}
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			SetToggleGroup(_group, false);
		}

		protected override void OnDisable()
		{
			SetToggleGroup(null, false);
			base.OnDisable();
		}

		// A left click on an active, interactable toggle flips it.
		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Left && IsActive() && interactable)
				isOn = !isOn;
		}
	}

	public class ToggleGroup : UIBehaviour
	{
		[SerializeField] bool _allowSwitchOff;
		readonly List<Toggle> _toggles = new List<Toggle>();

		public bool allowSwitchOff { get => _allowSwitchOff; set => _allowSwitchOff = value; }

		internal void RegisterToggle(Toggle toggle)
		{
			if (!_toggles.Contains(toggle))
				_toggles.Add(toggle);
		}

		internal void UnregisterToggle(Toggle toggle) => _toggles.Remove(toggle);

		internal void NotifyToggleOn(Toggle toggle)
		{
			foreach (var t in _toggles.ToArray())
				if (t != toggle)
					t.isOn = false;
		}

		internal bool AnyTogglesOn() => _toggles.Exists(t => t.isOn);

		public IEnumerable<Toggle> ActiveToggles() => _toggles.FindAll(t => t.isOn);

		public void SetAllTogglesOff()
		{
			bool allow = _allowSwitchOff;
			_allowSwitchOff = true;
			foreach (var t in _toggles.ToArray())
				t.isOn = false;
			_allowSwitchOff = allow;
		}

		// As Unity's: when switching off is not allowed, the first toggle goes on if none is, and only one stays on.
		protected override void Start()
		{
			base.Start();
			var on = _toggles.Find(t => t.isOn);
			if (on != null)
				NotifyToggleOn(on);
			else if (!_allowSwitchOff && _toggles.Count > 0)
				_toggles[0].isOn = true;
		}
	}
}
