/*
 * Pairs an error key with the component it concerns, as a small value type.
 */
using UnityEngine;

namespace BravoNo {
	internal struct ValidationError {
		public string errorKey;
		public MonoBehaviour errorComponent;

		public ValidationError(string errorKey, MonoBehaviour errorComponent) {
			this.errorKey = errorKey;
			this.errorComponent = errorComponent;
		}
	}
}
