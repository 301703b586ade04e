/*
 * Builds modal dialogs from prefabs under Prefabs/Modal in Resources. Each public method passes a
 * fixed name; for example, WinLevelModal loads Prefabs/Modal/WinLevelModal. The prefab is
 * instantiated at the origin under the UI camera's canvas, and it is named after that id.
 */
using UnityEngine;
using BravoNo.UI;

public static class ModalFactory {

	static string MODAL_PREFAB_RESOURCE_PATH (string modalName) {
		return "Prefabs/Modal/" + modalName;
	}

	public static GameObject CreatePayPalConfirmModal () {
		return CreateModalResourceId("PayPalConfirmModal");
	}

	public static GameObject CreatePurchaseFailedModal () {
		return CreateModalResourceId("PurchaseFailedModal");
	}

	public static GameObject CreatePurchaseSuccessfulModal () {
		return CreateModalResourceId("PurchaseSuccessfulModal");
	}

	public static GameObject CreateUseHintModal () {
		return CreateModalResourceId("UseHintModal");
	}

	public static GameObject CreateWinLevelModal () {
		return CreateModalResourceId("WinLevelModal");
	}

	public static GameObject CreateBuilderTutorialModal () {
		return CreateModalResourceId("BuilderTutorialModal");
	}

	public static GameObject CreateSteamUnavailableModal () {
		return CreateModalResourceId("SteamUnavailableModal");
	}

	static GameObject CreateModalResourceId (string modalId) {
		GameObject modal = CreateModalResource(MODAL_PREFAB_RESOURCE_PATH(modalId));
		modal.gameObject.name = modalId;
		// GetComponentInChildren also checks the root, so when Modal sits on the root this renames
		// the same object again.
		modal.GetComponentInChildren<Modal>().gameObject.name = modalId;
		return modal;
	}

	static GameObject CreateModalResource (string prefabResourcePath) {
		GameObject prefab = Resources.Load<GameObject>(prefabResourcePath);
		return CreateModal(prefab);
	}

	static GameObject CreateModal (GameObject prefab) {
		// The canvas comes from the camera tagged UICamera, which is the same lookup that
		// UICamera.canvas uses.
		Canvas UICanvas = UICamera.main.GetComponentInChildren<Canvas>();
		return GameObject.Instantiate(prefab, Vector3.zero, Quaternion.identity, UICanvas.transform);
	}
}
