// Stand-in for Unity's UnityEngine.EventSystems.EventSystem with the pointer part of its StandaloneInputModule.
// Each Update the current EventSystem (the first enabled one) reads the pointer that the host or a test sets
// (Engine.mousePosition, Engine.SetKey(KeyCode.Mouse0..Mouse2, down)) and, as Unity does, sends pointer enter/exit (left
// pointer), down/up/click and begin-drag/drag/end-drag (each button) to the object under the pointer: the first
// hit of RaycastAll (GraphicRaycasters, ranked as Unity ranks them). A press deselects unless it lands on the
// selected object; the handler of each event is the first object up the parent chain that implements it.
// To send an event straight to an object: ExecuteEvents.Execute(go, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.EventSystems
{
	public class EventSystem : UIBehaviour
	{
		const float DragThreshold = 10f;   // pixels, Unity's default pixelDragThreshold
		static readonly List<EventSystem> s_enabled = new List<EventSystem>();

		[NonSerialized] GameObject _selected;
		[NonSerialized] bool _selecting;
		readonly PointerEventData[] _pointers = new PointerEventData[3];
		readonly bool[] _held = new bool[3];
		readonly List<RaycastResult> _hits = new List<RaycastResult>();

		public static EventSystem current => s_enabled.Count > 0 ? s_enabled[0] : null;

		public GameObject currentSelectedGameObject => _selected;

		public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, new BaseEventData(this));

		// Sends OnDeselect to the old selection and OnSelect to the new one.
		public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
		{
			if (_selecting)
			{
				Debug.LogError("Attempting to select " + selected + " while already selecting an object.");
				return;
			}
			_selecting = true;
			if (selected != _selected)
			{
				ExecuteEvents.Execute(_selected, pointer, ExecuteEvents.deselectHandler);
				_selected = selected;
				ExecuteEvents.Execute(_selected, pointer, ExecuteEvents.selectHandler);
			}
			_selecting = false;
		}

		// The hits of every enabled raycaster at eventData.position, topmost first.
		public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
		{
			raycastResults.Clear();
			foreach (var raycaster in BaseRaycaster.s_enabled)
				raycaster.Raycast(eventData, raycastResults);
			var ranked = raycastResults.OrderBy(hit => hit, Comparer<RaycastResult>.Create(RaycastComparer)).ToList();
			raycastResults.Clear();
			raycastResults.AddRange(ranked);
		}

		// Unity's order of two raycasters' hits: first those of the camera that draws later (higher depth), then of the
		// higher sort order priority (an overlay canvas's sorting order, above camera and world space canvases), of the
		// overlay canvas drawn later, then the nearer to their camera. One raycaster's hits keep its order (the sort is
		// stable), and so do equal raycasters' (in the order they were enabled).
		static int RaycastComparer(RaycastResult lhs, RaycastResult rhs)
		{
			if (lhs.module == rhs.module)
				return 0;
			Camera lhsCamera = lhs.module.eventCamera, rhsCamera = rhs.module.eventCamera;
			if (lhsCamera != null && rhsCamera != null && lhsCamera.depth != rhsCamera.depth)
				return rhsCamera.depth.CompareTo(lhsCamera.depth);
			if (lhs.module.sortOrderPriority != rhs.module.sortOrderPriority)
				return rhs.module.sortOrderPriority.CompareTo(lhs.module.sortOrderPriority);
			if (lhs.module.renderOrderPriority != rhs.module.renderOrderPriority)
				return rhs.module.renderOrderPriority.CompareTo(lhs.module.renderOrderPriority);
			return lhs.distance.CompareTo(rhs.distance);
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

		protected virtual void Update()
		{
			if (current != this)
				return;
			Vector2 position = Input.mousePosition;
			for (int i = 0; i < _pointers.Length; i++)
			{
				var data = _pointers[i] ?? (_pointers[i] = new PointerEventData(this) { button = (PointerEventData.InputButton)i, position = position });
				data.delta = position - data.position;
				data.position = position;
			}
			RaycastAll(_pointers[0], _hits);
			var over = _hits.Count > 0 ? _hits[0].gameObject : null;
			for (int i = 0; i < _pointers.Length; i++)
			{
				bool held = Input.GetKey(KeyCode.Mouse0 + i), pressed = Input.GetMouseButtonDown(i);
				bool released = !held && (_held[i] || pressed);   // a press and release between two frames is a click
				_held[i] = held;
				Press(_pointers[i], over, pressed, released);
				if (i == 0)
					Hover(_pointers[0], over);
				Drag(_pointers[i]);
			}
		}

		void Press(PointerEventData data, GameObject over, bool pressed, bool released)
		{
			if (pressed)
			{
				data.eligibleForClick = true;
				data.dragging = false;
				data.pressPosition = data.position;
				if (ExecuteEvents.GetEventHandler<ISelectHandler>(over) != _selected)
					SetSelectedGameObject(null, data);
				data.pointerPress = ExecuteEvents.ExecuteHierarchy(over, data, ExecuteEvents.pointerDownHandler)
					?? ExecuteEvents.GetEventHandler<IPointerClickHandler>(over);
				data.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(over);
			}
			if (!released)
				return;
			ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
			if (data.eligibleForClick && data.pointerPress != null && data.pointerPress == ExecuteEvents.GetEventHandler<IPointerClickHandler>(over))
				ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerClickHandler);
			if (data.dragging)
				ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.endDragHandler);
			data.eligibleForClick = data.dragging = false;
			data.pointerPress = data.pointerDrag = null;
		}

		// Dragging starts once the pointer is DragThreshold pixels from where it was pressed; the pressed object
		// (if another) then gets its pointer-up and no click.
		void Drag(PointerEventData data)
		{
			if (data.pointerDrag == null || data.delta == Vector2.zero)
				return;
			if (!data.dragging && Length(data.position - data.pressPosition) >= DragThreshold)
			{
				ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.beginDragHandler);
				data.dragging = true;
			}
			if (!data.dragging)
				return;
			if (data.pointerPress != data.pointerDrag)
			{
				ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
				data.eligibleForClick = false;
				data.pointerPress = null;
			}
			ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.dragHandler);
		}

		// Exit goes to the object left and its parents, enter to the new one and its parents, up to the first shared parent.
		static void Hover(PointerEventData data, GameObject over)
		{
			var old = data.pointerEnter;
			if (old == over)
				return;
			Transform common = null;
			for (var a = old != null ? old.transform : null; a != null && common == null; a = a.parent)
				for (var b = over != null ? over.transform : null; b != null && common == null; b = b.parent)
					if (a == b)
						common = a;
			for (var t = old != null ? old.transform : null; t != null && t != common; t = t.parent)
				ExecuteEvents.Execute(t.gameObject, data, ExecuteEvents.pointerExitHandler);
			data.pointerEnter = over;
			for (var t = over != null ? over.transform : null; t != null && t != common; t = t.parent)
				ExecuteEvents.Execute(t.gameObject, data, ExecuteEvents.pointerEnterHandler);
		}

		static float Length(Vector2 v) => Mathf.Sqrt(v.x * v.x + v.y * v.y);
	}
}
