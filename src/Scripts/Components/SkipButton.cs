/*
 * Routes the child Button's click to the first MonoBehaviour in the scene that implements
 * ISkippableGameplay; Awake throws if none exists.
 */
using System.Linq;
using UnityEngine;
using BravoNo.UI;
using UnityEngine.Events;

public class SkipButton : MonoBehaviour {

	void Awake () { 
		var skippable = GameObject.FindObjectsOfType<MonoBehaviour>().OfType<ISkippableGameplay>().First();
        GetComponentInChildren<UnityEngine.UI.Button>().onClick.AddListener(skippable.SkipButtonPressed);
	}
}
