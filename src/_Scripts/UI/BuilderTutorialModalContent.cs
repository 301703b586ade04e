/*
 * Pages through tutorial entries, each pairing a looping skeleton animation with localized text,
 * and shows one toggle dot per entry in a group. Turning a dot on loads its entry. LoadNextEntry
 * moves forward by turning on the next dot, which keeps the dots and the loaded entry in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BravoNo;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;

public class BuilderTutorialModalContent : MonoBehaviour {
	[Serializable]
	public class BuilderTutorialEntry {
		public string	animationName;
		public string	localizationKey;
	}

	public SkeletonGraphic		skeleton;
	public Text					descriptionText;
	public RectTransform        pageDotsContainer;
	public GameObject			pageDotPrefab;
	public List<BuilderTutorialEntry>	tutorialEntries;

	public ToggleGroup toggleGroup {
		get {
			if( _toggleGroup == null ) {
				_toggleGroup	= GetComponent<ToggleGroup>();
			}
			return _toggleGroup;
		}
	}

	private ToggleGroup	_toggleGroup;

	private BuilderTutorialEntry	_loadedEntry;

	void Awake() { }

	void Start() {
		pageDotsContainer.DestroyChildren();
		foreach( var tutorialEntry in tutorialEntries ) {
			Toggle entryToggle = Instantiate( pageDotPrefab, Vector3.zero, Quaternion.identity, pageDotsContainer ).GetComponent<Toggle>();
			entryToggle.group	= toggleGroup;
			entryToggle.onValueChanged.AddListener( ( bool isOn ) => {
				// Skips reloading the entry that is already shown.
				if( isOn && _loadedEntry != tutorialEntry ) {
					LoadEntry( tutorialEntry );
				}
			});
			if( pageDotsContainer.childCount == 1 ) {
				// Only the first dot gets toggled on when it's created
				entryToggle.isOn	= true;
			}
		}

		// Forces a pose and redraw now, so the first animation shows without waiting a frame.
		skeleton.Update( 0.0f );	// Update skeleton animation
		skeleton.LateUpdate();		// Force visual representation to update
	}

	private void LoadEntry( BuilderTutorialEntry entry ) {
		_loadedEntry	= entry;
		skeleton.AnimationState.SetAnimation( 0, entry.animationName, true );
		descriptionText.LocalizeComponent().SetTerm( entry.localizationKey );
	}

	public void LoadNextEntry() {
		// Wraps around: with 3 entries and the last one loaded, 2 + 1 = 3 becomes 0. If nothing is
		// loaded, IndexOf gives -1, so the first dot is chosen.
		int nextIndex	= tutorialEntries.IndexOf( _loadedEntry ) + 1;
		if( nextIndex >= tutorialEntries.Count ) {
			nextIndex	= 0;
		}
		pageDotsContainer.GetChild( nextIndex ).GetComponent<Toggle>().isOn	= true;
	}
}
