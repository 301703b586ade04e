// Stand-in for Unity's UnityEngine.UI.Selectable, Navigation, SpriteState and Button.
// The transition (tint or sprite swap of targetGraphic on hover/press/select) only changes what is drawn: not modelled.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[Serializable]
	public struct Navigation
	{
		[Flags]
		public enum Mode
		{
			None = 0,
			Vertical = 2,
			Automatic = 3,
			Explicit = 4,
		}

		public Mode mode { get; set; }
		public Selectable selectOnUp { get; set; }
		public Selectable selectOnDown { get; set; }
		public Selectable selectOnLeft { get; set; }
		public Selectable selectOnRight { get; set; }

		public static Navigation defaultNavigation => new Navigation { mode = Mode.Automatic };
	}

	[Serializable]
	public struct SpriteState
	{
		public Sprite pressedSprite { get; set; }
		public Sprite disabledSprite { get; set; }
	}

	public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
	{
		static readonly List<Selectable> s_enabled = new List<Selectable>();

		[SerializeField] Navigation _navigation = Navigation.defaultNavigation;
		[SerializeField] SpriteState _spriteState;
		[SerializeField] bool _interactable = true;
		[SerializeField] Graphic _targetGraphic;

		public Navigation navigation { get => _navigation; set => _navigation = value; }
		public SpriteState spriteState { get => _spriteState; set => _spriteState = value; }
		public Graphic targetGraphic { get => _targetGraphic; set => _targetGraphic = value; }

		// Turning it off deselects it, as in Unity.
		public bool interactable
		{
			get => _interactable;
			set
			{
				if (_interactable == value)
					return;
				_interactable = value;
				if (!value && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
					EventSystem.current.SetSelectedGameObject(null);
			}
		}

		protected override void Awake()
		{
			if (_targetGraphic == null)
				_targetGraphic = GetComponent<Graphic>();
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			s_enabled.Add(this);
		}

		protected override void OnDisable()
		{
			s_enabled.Remove(this);
			base.OnDisable();
		}

		public virtual void Select()
		{
			if (EventSystem.current != null)
				EventSystem.current.SetSelectedGameObject(gameObject);
		}

		// A left press selects it (with the pointer's event data).
		public virtual void OnPointerDown(PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Left && interactable && _navigation.mode != Navigation.Mode.None && EventSystem.current != null)
				EventSystem.current.SetSelectedGameObject(gameObject, eventData);
		}

		public virtual void OnPointerUp(PointerEventData eventData) { }
		public virtual void OnPointerEnter(PointerEventData eventData) { }
		public virtual void OnPointerExit(PointerEventData eventData) { }
		public virtual void OnSelect(BaseEventData eventData) { }
		public virtual void OnDeselect(BaseEventData eventData) { }

		public virtual Selectable FindSelectableOnUp()
		{
			if (_navigation.mode == Navigation.Mode.Explicit)
				return _navigation.selectOnUp;
			return (_navigation.mode & Navigation.Mode.Vertical) != 0 ? FindSelectable(new Vector2(0f, 1f)) : null;
		}

		public virtual Selectable FindSelectableOnDown()
		{
			if (_navigation.mode == Navigation.Mode.Explicit)
				return _navigation.selectOnDown;
			return (_navigation.mode & Navigation.Mode.Vertical) != 0 ? FindSelectable(new Vector2(0f, -1f)) : null;
		}

		// Automatic navigation as Unity's: from the edge of this rect towards dir, the enabled, interactable selectable
		// whose centre v (relative to that point) has the best dot(dir, v) / |v|².
		Selectable FindSelectable(Vector2 dir)
		{
			var from = Point(this, dir);
			Selectable best = null;
			float bestScore = 0f;
			foreach (var s in s_enabled)
			{
				if (s == this || !s.interactable || s._navigation.mode == Navigation.Mode.None)
					continue;
				var v = Point(s, Vector2.zero) - from;
				float dot = dir.x * v.x + dir.y * v.y;
				float score = dot <= 0f ? 0f : dot / (v.x * v.x + v.y * v.y);
				if (score > bestScore)
				{
					bestScore = score;
					best = s;
				}
			}
			return best;
		}

		// In world space: the point of the rect at (0.5 + side / 2) of its size (side zero: the centre).
		static Vector2 Point(Selectable s, Vector2 side)
		{
			if (!(s.transform is RectTransform rt))
				return s.transform.position;
			var r = rt.rect;
			return rt.TransformPoint(new Vector2(r.center.x + side.x * r.width / 2f, r.center.y + side.y * r.height / 2f));
		}
	}

	public class Button : Selectable, IPointerClickHandler
	{
		[Serializable]
		public class ButtonClickedEvent : UnityEvent { }

		[SerializeField] ButtonClickedEvent _onClick = new ButtonClickedEvent();

		public ButtonClickedEvent onClick { get => _onClick; set => _onClick = value; }

		// A left click on an active, interactable button raises onClick.
		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Left && IsActive() && interactable)
				_onClick.Invoke();
		}
	}
}
