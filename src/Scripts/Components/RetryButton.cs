/*
 * In Awake, wires the child Button's click to the community play scene's retry handler.
 */
using BravoNo;
using BravoNo.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class RetryButton : CommunityPlayNavBarButton {

	void Awake() {
	    GetComponentInChildren<Button>().onClick.AddListener(communityPlayScene.OnRetryButtonPressed);	
	}
}
