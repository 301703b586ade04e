/*
 * In Awake, wires the child Button's click to the GameplayScene's restart handler, looking the
 * scene up again on every click.
 */
using BravoNo;
using BravoNo.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class RestartButton : MonoBehaviour {

	void Awake() {
	    GetComponentInChildren<Button>().onClick.AddListener(() => {
        	FindObjectOfType<GameplayScene>().RestartButtonPressed();
	    });
	}
}
