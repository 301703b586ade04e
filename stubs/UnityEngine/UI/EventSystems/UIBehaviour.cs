// Stand-in for Unity's UnityEngine.EventSystems.UIBehaviour and BaseRaycaster: the bases of the UI components.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour
	{
		protected virtual void Awake() { }
		protected virtual void OnEnable() { }
		protected virtual void Start() { }
		protected virtual void OnDisable() { }

		public virtual bool IsActive() => isActiveAndEnabled;
	}

	public abstract class BaseRaycaster : UIBehaviour
	{
		internal static readonly List<BaseRaycaster> s_enabled = new List<BaseRaycaster>();

		public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);

		// What the EventSystem ranks the raycasters' hits by, as Unity's.
		internal virtual Camera eventCamera => null;
		internal virtual int sortOrderPriority => int.MinValue;
		internal virtual int renderOrderPriority => int.MinValue;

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
	}
}
