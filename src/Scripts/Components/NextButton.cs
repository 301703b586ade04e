/*
 * In Awake, wires the child Button's click to the community play scene's next-level handler.
 */
using BravoNo;
using BravoNo.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class NextButton : CommunityPlayNavBarButton {

	void Awake() {
	    GetComponentInChildren<Button>().onClick.AddListener(communityPlayScene.OnNextButtonPressed);
	}
}
