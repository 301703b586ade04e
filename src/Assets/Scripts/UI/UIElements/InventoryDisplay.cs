/*
 * Shows the current user's hint and gold counts in two text fields, refreshed on Start or through
 * UpdateAllDisplays.
 */
using UnityEngine;
using UnityEngine.UI;

public class InventoryDisplay : MonoBehaviour
{
	public Text hintCountText;
	public Text goldCountText;

	public static void UpdateAllDisplays()
	{
		InventoryDisplay[] inventoryDisplays = FindObjectsOfType<InventoryDisplay>();
		foreach (InventoryDisplay inventoryDisplay in inventoryDisplays)
		{
			inventoryDisplay.UpdateCounts();
		}
	}

	void Start()
	{
		UpdateCounts();
	}

	public void UpdateCounts()
	{
		UserData userData = User.Current.userData;
		// The hint text is set to null when the user has no inventory.
		hintCountText.text = userData.inventory?.hintsRemaining.ToString();
		goldCountText.text = userData.goldRemaining.ToString();
	}
}
