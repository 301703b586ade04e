// Stand-in for Unity's event data of UnityEngine.EventSystems: BaseEventData, PointerEventData and RaycastResult.
namespace UnityEngine.EventSystems
{
	public class BaseEventData
	{
		/// <summary>
		/// Ignores its argument in this stub, unlike Unity, which keeps the event system for
		/// currentInputModule and selectedObject.
		/// </summary>
		public BaseEventData(EventSystem eventSystem) { }
	}

	public class PointerEventData : BaseEventData
	{
		public enum InputButton
		{
			Left = 0,
			Right = 1,
			Middle = 2,
		}

		public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

		public Vector2 position { get; set; }
		public Vector2 delta { get; set; }
		public Vector2 pressPosition { get; set; }
		public InputButton button { get; set; }
		public bool eligibleForClick { get; set; }
		public bool dragging { get; set; }
		public GameObject pointerEnter { get; set; }
		public GameObject pointerPress { get; set; }
		public GameObject pointerDrag { get; set; }
	}

	public struct RaycastResult
	{
		public GameObject gameObject { get; set; }
		internal BaseRaycaster module { get; set; }
		internal float distance { get; set; }
	}
}
