/*
 * Shows a help modal with a tutorial tab and a hotkeys tab, and loads each tab's prefab into the
 * inner modal. It opens on the tutorial tab and tracks which tab is shown, so the action button
 * can act on it.
 */
using System;
using BravoNo;
using BravoNo.UI;
using UnityEngine;

public class BuilderHelpModal : Modal, IModalDelegate {
	public GameObject	tutorialPageContentPrefab;
	public GameObject	hotkeysPageContentPrefab;
	public Modal		modal;

	private bool	_tutorialDisplayed;

	private BuilderTutorialModalContent _tutorialContent;

	void Awake() {
		modal.Delegate	= this;
		OnTutorialTabToggle( true );
	}

	public void OnTutorialTabToggle( bool isOn ) {
		if( isOn ) {
			_tutorialDisplayed	= true;
			_tutorialContent	= modal.LoadContent( tutorialPageContentPrefab, headerTextKey: "TUTORIAL", actionButtonTextKey: "NEXT" ).GetComponent<BuilderTutorialModalContent>();
		}
	}
	public void OnHotkeysTabToggle( bool isOn ) {
		if( isOn ) {
			_tutorialDisplayed	= false;
			modal.LoadContent( hotkeysPageContentPrefab, headerTextKey: "HOTKEYS", actionButtonTextKey: "DONE" );
		}
	}

	void IModalDelegate.CloseButtonPressed( Modal modal ) {
		Delegate.CloseButtonPressed( this );
	}

	void IModalDelegate.ActionButtonPressed( Modal modal ) {
		// On the tutorial tab the action button moves to the next entry, and on the hotkeys tab it
		// closes the modal; either way the press is passed on.
		if( _tutorialDisplayed ) {
			_tutorialContent.LoadNextEntry();
		} else {
			Delegate.CloseButtonPressed( this );
		}
		Delegate.ActionButtonPressed( this );
	}
}
