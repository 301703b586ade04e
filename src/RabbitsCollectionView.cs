/*
 * Builds one toggle button per rabbit under this transform, all in one ToggleGroup. When a toggle
 * turns on, its rabbit is reported through OnRabbitSelected. Each rebuild destroys the old buttons
 * first.
 */
using System;
using System.Collections.Generic;
using System.Linq;



using BravoNo;
using BravoNo.UI;

using Spine;
using Spine.Unity;


using UnityEngine;
using UnityEngine.UI;

/// <summary>
///     Rabbits collection view
/// </summary>
public class RabbitsCollectionView : MonoBehaviour {
	public GameObject rabbitToggleButtonPrefab;
	public List<LightRabbit> rabbits;
	public LightRabbit selectedRabbit;
	public Action<LightRabbit> OnRabbitSelected;

	private ToggleGroup _toggleGroup;
	private AtlasSkinGenerator _atlasSkinGenerator;

	public ToggleGroup toggleGroup {
		get {
			if (_toggleGroup == null) {
				_toggleGroup = GetComponent<ToggleGroup>();
			}
			return _toggleGroup;
		}
	}

	public AtlasSkinGenerator atlasSkinGenerator {
		get {
			if (_atlasSkinGenerator == null) {
				_atlasSkinGenerator = GetComponent<AtlasSkinGenerator>();
			}
			return _atlasSkinGenerator;
		}
	}

	#region Public Methods

	public void Reload(LightRabbit rabbitToSelect = null) {
		transform.DestroyChildren();

		selectedRabbit = null;
		foreach (var rabbit in rabbits) {
			var rabbitButtonGO = Instantiate(rabbitToggleButtonPrefab, Vector3.zero, Quaternion.identity, transform);
			var toggle = rabbitButtonGO.GetComponent<Toggle>();
			toggle.group = toggleGroup;
			toggle.onValueChanged.AddListener(OnRabbitToggled);

			var skeletonGraphic = rabbitButtonGO.GetComponent<RabbitSkeletonGraphic>();
			skeletonGraphic.SetRabbit(rabbit, atlasSkinGenerator);

			if (rabbitToSelect != null) {
				// Matches on productId or id. Setting isOn fires OnRabbitToggled, so a
				// preselection also invokes OnRabbitSelected.
				if (rabbitToSelect.productId == rabbit.productId || rabbitToSelect.id == rabbit.id) {
					selectedRabbit = rabbit;
					toggle.isOn = true;
				}
			}
		}
	}

	#endregion

	#region Private Methods

	private void OnRabbitToggled(bool isOn) {
		if (isOn) {
			// The listener receives only a bool, so the rabbit is read from the group's first
			// active toggle.
			selectedRabbit = toggleGroup.ActiveToggles().First().GetComponent<RabbitSkeletonGraphic>().rabbit;
			if (OnRabbitSelected != null) {
				OnRabbitSelected(selectedRabbit);
			}
		}
	}

	#endregion
}
